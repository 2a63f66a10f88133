/*
 * Checks that linking on the second map and then reading a record fills the status line and the
 * history chart from the same 300-sample ramp.
 */
using Xunit;

namespace nModbusPC.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Link_then_Read_puts_the_record_in_the_history_chart()
        {
            MainForm form = new MainForm("COM1");
            form.Link_Master(Device.Connect(Device.Ramp(300), v2: true));
            Assert.Equal(2, form.link);
            form.Read_Record();
            Assert.Equal("26-12-14 08:00:00 -> 26-12-14 08:05:00", form.status.Text);
            Assert.Equal(2, form.curve.L_CVs.chanals);
            Assert.Equal(300, form.curve.L_CVs.Point_s);
            Assert.Equal(-598, form.curve.L_CVs.CV_shu[1, 299]);
            // Range_H matches the channel maxima of 299 and 0, and CS_Time_End carries 299, the
            // last sample index.
            Assert.Equal(new[] { 299, 0 }, form.curve.L_CVs.Range_H);
            Assert.Equal(299u, form.curve.L_CVs.CS_Time_End.date_L);
            Assert.Equal("2026-12-14 08:00:00", form.curve.Start_time_chars);
            Assert.Equal("2026-12-14 08:05:00", form.curve.End_time_chars);
        }
    }
}
