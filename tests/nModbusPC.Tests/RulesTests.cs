/*
 * Pins the helper rules the recorder jobs rest on: second-count date conversion and printing, time
 * addition with a sub-second carry, tick counts printed as hours, fixed-point value printing with
 * clipping, and the link checksum. Each test calls the helpers directly, on a shared list_view or
 * a fresh helper object.
 */
using System;
using Mr.Signal;
using Xunit;
using static nModbusPC.listView_member;

namespace nModbusPC.Tests
{
    /// <summary>The time, number and checksum rules that the jobs rest on.</summary>
    public class RulesTests
    {
        readonly list_view time = new list_view();

        [Fact]
        public void Dates_convert_both_ways_and_print_the_asked_fields()
        {
            uint seconds = (uint)(new DateTime(2026, 12, 14, 8, 0, 5) - new DateTime(2000, 1, 1)).TotalSeconds;
            list_view.date_time_str date = time.long_to_data(new list_view.long_time_scr { date_L = seconds, ms = 3 });
            // The round trip keeps the seconds but drops the ms value of 3, so date_to_long
            // returns ms 0.
            Assert.Equal(seconds, time.date_to_long(date).date_L);
            Assert.Equal(0u, time.date_to_long(date).ms);
            Assert.Equal("26-12-14 08:00:05", time.date_to_char(date, 111));
            Assert.Equal("14 08:00:05", time.date_to_char(date, 15));
            Assert.Equal("26-12", time.date_to_char(date, 96));
            Assert.Equal("2026-12-14 08:00:05", time.date_to_char2(date, 111));
        }

        [Fact]
        public void Times_add_with_carry_and_lengths_print_as_hours()
        {
            list_view.long_time_scr sum = time.longtime_add(new list_view.long_time_scr { date_L = 10, ms = 7 },
                                                            new list_view.long_time_scr { date_L = 5, ms = 8 }, 10, 10);
            // 7 plus 8 ms is 15, which passes the base of 10, so ms becomes 5 and one carries into
            // 10 plus 5 seconds, giving 16.
            Assert.Equal(16u, sum.date_L);
            Assert.Equal(5u, sum.ms);
            Assert.Equal("00:05:00.0", time.long_to_time(300, 10, 10));
            // The count times the second argument over the third gives seconds: 300 × 10 / 10 is
            // 300, or five minutes, and 12005 × 3 / 10 is 3601.5.
            Assert.Equal("01:00:01.5", time.long_to_time(12005, 3, 10));
        }

        [Fact]
        public void Values_print_with_their_decimals_and_clip_at_max()
        {
            Function function1 = new Function();
            Assert.Equal("123.4", function1.shu_to_asc(1234, 99999, 1));
            Assert.Equal("-0.05", function1.shu_to_asc(-5, 99999, 2));
            Assert.Equal("7", function1.shu_to_asc(7, 99999, 0));
            // Values beyond max are clipped to ±99999 before the decimal point is placed, so
            // 123456 with one decimal prints as 9999.9.
            Assert.Equal("9999.9", function1.shu_to_asc(123456, 99999, 1));
            Assert.Equal("-99999", function1.shu_to_asc(-123456, 99999, 0));
        }

        [Fact]
        public void Link_answer_is_the_crc_of_challenge_and_input()
        {
            Assert.Equal(0x37DDu, new mod_crc().CRCFUN(0x31323334, 0x35363738));
        }
    }
}
