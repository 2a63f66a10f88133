/*
 * Formats a raw integer reading as signed decimal text with dip fraction digits, after clipping it
 * to the range from -max to max.
 */
using System;

namespace Mr.Signal
{
    public class Function
    {
        /// <summary>
        /// 整数按 dip 位小数转为文字，超出 ±max 时显示 ±max。
        /// </summary>
        public string shu_to_asc(int value, int max, int dip)
        {
            if (value > max) value = max;
            if (value < -max) value = -max;
            // The digits are padded to dip+1 so at least one digit stays before the point: value
            // -5 with dip 2 gives "005", then "0.05", then "-0.05".
            string text = Math.Abs((long)value).ToString().PadLeft(dip + 1, '0');
            if (dip > 0)
                text = text.Insert(text.Length - dip, ".");
            return value < 0 ? "-" + text : text;
        }
    }
}
