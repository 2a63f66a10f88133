/*
 * Converts recorder timestamps (whole seconds since the 2000 epoch plus a remainder in 1/MS_bei
 * seconds) to and from calendar fields, and formats dates and durations as text. It also carries a
 * record's start, interval and scale, and a download buffer that is allocated only when first
 * used.
 */
using System;

namespace Mr.Signal
{
    /// <summary>
    /// 记录仪时间基准与时间换算：秒从 2000-01-01 00:00:00 起计。
    /// </summary>
    public class list_view
    {
        public struct long_time_scr
        {
            public uint date_L;     //2000-01-01 起的整秒
            public uint ms;         //不足一秒的部分，单位 1/MS_bei 秒
        }

        public struct date_time_str
        {
            public byte year;       //2000 年起
            public byte month;
            public byte day;
            public byte hour;
            public byte minute;
            public byte second;
        }

        public uint time_start;
        public uint time_interval;
        public uint DATA_max;
        public ushort MS_bei;
        public byte data_type;
        public byte chanal_s;
        //READ_History 收下的最大记录容量，加最后一块（100 个寄存器）的余量；用到时才分配，曲线每次绘制新建的 list_view 不带它
        public byte[] data_sbuf { get { return sbuf ?? (sbuf = new byte[0x10000 * 2 + 200]); } }
        byte[] sbuf;

        static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        public date_time_str long_to_data(long_time_scr time)
        {
            // DateTime handles month lengths and leap years; a uint of seconds reaches only about
            // 136 years, so the year offset fits a byte.
            DateTime t = Epoch.AddSeconds(time.date_L);
            date_time_str d;
            d.year = (byte)(t.Year - 2000);
            d.month = (byte)t.Month;
            d.day = (byte)t.Day;
            d.hour = (byte)t.Hour;
            d.minute = (byte)t.Minute;
            d.second = (byte)t.Second;
            return d;
        }

        public long_time_scr date_to_long(date_time_str date)
        {
            // The DateTime constructor throws on impossible fields such as month 0 or day 31 in
            // April.
            DateTime t = new DateTime(2000 + date.year, date.month, date.day, date.hour, date.minute, date.second);
            long_time_scr time;
            // Sub-second parts cannot occur here, since the fields hold whole seconds; ms is
            // always 0.
            time.date_L = (uint)(t - Epoch).TotalSeconds;
            time.ms = 0;
            return time;
        }

        /// <summary>
        /// fields: 0x40 年, 0x20 月, 0x08 日, 0x04 时, 0x02 分, 0x01 秒。
        /// </summary>
        public string date_to_char(date_time_str date, int fields)
        {
            // Same layout as date_to_char2 but with a two-digit year.
            return date_chars(date, fields, date.year.ToString("D2"));
        }

        public string date_to_char2(date_time_str date, int fields)
        {
            return date_chars(date, fields, (2000 + date.year).ToString());
        }

        string date_chars(date_time_str date, int fields, string year)
        {
            string day = "", time = "";
            // Each present field is joined with its separator; the 0x10 bit is not read. For
            // example, fields 0x22 with month 5 and minute 7 give "05 07".
            if ((fields & 0x40) != 0) day = year;
            if ((fields & 0x20) != 0) day += (day.Length > 0 ? "-" : "") + date.month.ToString("D2");
            if ((fields & 0x08) != 0) day += (day.Length > 0 ? "-" : "") + date.day.ToString("D2");
            if ((fields & 0x04) != 0) time = date.hour.ToString("D2");
            if ((fields & 0x02) != 0) time += (time.Length > 0 ? ":" : "") + date.minute.ToString("D2");
            if ((fields & 0x01) != 0) time += (time.Length > 0 ? ":" : "") + date.second.ToString("D2");
            return day.Length > 0 && time.Length > 0 ? day + " " + time : day + time;
        }

        public long_time_scr longtime_add(long_time_scr a, long_time_scr b, uint time_interval, ushort MS_bei)
        {
            long_time_scr sum;
            // The remainder carries into seconds: with MS_bei 10, a.ms 7 plus b.ms 5 gives 12, so
            // one second is added and ms becomes 2. MS_bei must not be zero.
            sum.ms = a.ms + b.ms;
            sum.date_L = a.date_L + b.date_L + sum.ms / MS_bei;
            sum.ms %= MS_bei;
            return sum;
        }

        /// <summary>
        /// points 个间隔（每个 time_interval / MS_bei 秒）的时长，时:分:秒.小数。
        /// </summary>
        public string long_to_time(uint points, uint time_interval, ushort MS_bei)
        {
            // The 64-bit product cannot overflow. Example: 300 points at interval 10 with MS_bei
            // 10 is 3000 steps, 300 seconds, giving "00:05:00.0". Hours do not wrap at 24.
            ulong steps = (ulong)points * time_interval;
            ulong seconds = steps / MS_bei;
            string text = string.Format("{0:D2}:{1:D2}:{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
            // The fraction is as wide as the largest remainder, MS_bei - 1, so MS_bei 100 gives
            // two digits; MS_bei 1 gives no fraction.
            int digits = (MS_bei - 1).ToString().Length;
            if (MS_bei > 1)
                text += "." + (steps % MS_bei).ToString().PadLeft(digits, '0');
            return text;
        }
    }
}
