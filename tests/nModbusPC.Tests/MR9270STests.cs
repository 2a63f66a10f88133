/*
 * Tests the MR9270S recorder jobs against a stub master that Device.Connect builds over a
 * generated sample ramp. The tests cover linking, the record summary, history read in blocks, and
 * live values. History tests call READ_REC_info first, because READ_History uses the channel count
 * it stores. The v2 flag selects the second register map, which only the V2 methods accept.
 */
using System;
using Mr.Signal;
using Xunit;

namespace nModbusPC.Tests
{
    /// <summary>Each MR9270S job over the stub master to the stand-in recorder.</summary>
    public class MR9270STests
    {
        [Fact]
        public void Link_holds_on_the_first_map()
        {
            Assert.True(new MR9270S().Link_9270S(Device.Connect(Device.Ramp(10))));
        }

        [Fact]
        public void Second_map_links_only_through_Link_9270SV2()
        {
            MR9270S mr = new MR9270S();
            var master = Device.Connect(Device.Ramp(10), v2: true);
            // The same master fails the first-map link and passes the V2 one, so each link method
            // accepts only its own map.
            Assert.False(mr.Link_9270S(master));
            Assert.True(mr.Link_9270SV2(master));
        }

        [Fact]
        public void Record_information_fills_the_struct_text_and_time_base()
        {
            MR9270S mr = new MR9270S();
            mr.Set_Master(Device.Connect(Device.Ramp(300)));
            mr.READ_REC_info();
            Assert.Equal(2, mr.MR9270S_STR.ch_s);
            Assert.Equal(new byte[] { 1, 2 }, mr.DIP);
            // With 300 samples the last index is 299, which is the expected channel 1 maximum;
            // doubled and negated, it gives the channel 2 minimum of -598.
            Assert.Equal(299, mr.MR9270S_STR.Ch1_max);
            Assert.Equal(0, mr.MR9270S_STR.Ch1_min);
            Assert.Equal(0, mr.MR9270S_STR.Ch2_max);
            Assert.Equal(-598, mr.MR9270S_STR.Ch2_min);
            Assert.Equal("26-12-14 08:00:00 -> 26-12-14 08:05:00", mr.Rec_msg[0]);
            Assert.Equal((uint)(Device.Start - new DateTime(2000, 1, 1)).TotalSeconds, mr.tep_ime2.time_start);
            // An interval of 10 over a multiplier of 10 is one second per sample, so the 300
            // samples in DATA_max span the five minutes shown in Rec_msg.
            Assert.Equal(10u, mr.tep_ime2.time_interval);
            Assert.Equal(10, mr.tep_ime2.MS_bei);
            Assert.Equal(300u, mr.tep_ime2.DATA_max);
        }

        [Fact]
        public void History_comes_back_over_several_blocks_with_a_partial_last_one()
        {
            // 130 samples of 2 channels are 520 bytes: blocks of 200, 200 and 120.
            short[,] samples = Device.Ramp(130);
            MR9270S mr = new MR9270S();
            mr.Set_Master(Device.Connect(samples));
            mr.READ_REC_info();
            int[,] data = mr.READ_History();
            Assert.Equal(130, data.GetLength(1));
            for (int i = 0; i < 130; i++)
            {
                Assert.Equal(samples[i, 0], data[0, i]);
                Assert.Equal(samples[i, 1], data[1, i]);
            }
        }

        [Fact]
        public void History_past_64_KiB_keeps_each_block_at_its_own_offset_in_the_buffer()
        {
            // 16500 samples of 2 channels are 66000 bytes; data_sbuf holds each sample's bytes low first.
            short[,] samples = Device.Ramp(16500);
            MR9270S mr = new MR9270S();
            mr.Set_Master(Device.Connect(samples));
            mr.READ_REC_info();
            Assert.NotNull(mr.READ_History());
            // Sample 16383 ends at byte 65535, the last sample wholly below 64 KiB, and sample
            // 16499 starts at byte 65996, so these checks cover both sides of the 65536 boundary.
            foreach (int i in new[] { 0, 16383, 16499 })
            {
                Assert.Equal(samples[i, 0], BitConverter.ToInt16(mr.tep_ime2.data_sbuf, 4 * i));
                Assert.Equal(samples[i, 1], BitConverter.ToInt16(mr.tep_ime2.data_sbuf, 4 * i + 2));
            }
        }

        [Fact]
        public void History_is_null_without_channels_or_when_the_recorder_does_not_answer()
        {
            MR9270S mr = new MR9270S();
            Assert.Null(mr.READ_History());

            mr.Set_Master(Device.Connect(Device.Ramp(10)));
            // READ_REC_info sets the channel count here, so the second null comes from the master
            // over an empty stream getting no answer.
            mr.READ_REC_info();
            mr.Set_Master(new Modbus.Device.ModbusSerialMaster(new System.IO.MemoryStream()));
            Assert.Null(mr.READ_History());
        }

        [Fact]
        public void Live_values_and_switches_on_both_maps()
        {
            short[,] line = { { 1234, -567 } };
            MR9270S mr = new MR9270S();
            mr.Set_Master(Device.Connect(line));
            mr.READ_signal();
            mr.READ_signal_int();
            // The same raw words read as floats take one decimal on channel 1 and two on channel
            // 2, so 1234 becomes 123.4 and -567 becomes -5.67.
            Assert.Equal(123.4f, mr.input_ch1);
            Assert.Equal(-5.67f, mr.input_ch2);
            Assert.Equal(1234, mr.input_int1);
            Assert.Equal(-567, mr.input_int2);
            Assert.Equal(1, mr.in_dip1);
            Assert.Equal(2, mr.in_dip2);

            MR9270S v2 = new MR9270S();
            v2.Set_Master(Device.Connect(line, v2: true));
            // On the second map only the integer read is tested, and it gives the same integers
            // and switch values as the first map.
            v2.READ_signal_intV2();
            Assert.Equal(1234, v2.input_int1);
            Assert.Equal(-567, v2.input_int2);
            Assert.Equal(1, v2.in_dip1);
            Assert.Equal(2, v2.in_dip2);
        }
    }
}
