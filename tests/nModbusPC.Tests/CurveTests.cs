/*
 * Checks the charts and the scroll bar by drawing into bitmaps the size of the window's panels,
 * then reading Curve's computed statistics, pixel colours and bar positions. Most tests start from
 * a fresh Curve loaded through the Device helpers; the live chart test builds a MainForm, which
 * opens no port until Link is clicked.
 */
using System;
using System.Drawing;
using Mr.Signal;
using Xunit;

namespace nModbusPC.Tests
{
    /// <summary>The charts and the scroll bar, on the record as the main window loads it.</summary>
    public class CurveTests
    {
        /// <summary>Draws the history chart as the window's panel does, 1000 x 400 on white.</summary>
        static Bitmap Paint_History(Curve curve)
        {
            // At 1000 px wide the 50 px margins leave 900 plot columns from x 50, which the column
            // arithmetic in the tests depends on.
            Bitmap bitmap = new Bitmap(1000, 400);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                curve.L_CVs.W = bitmap.Width;
                curve.L_CVs.H = bitmap.Height;
                curve.Paint_LGIV(g, 0, 0, 0);
            }
            return bitmap;
        }

        /// <summary>Draws the live chart as the window's panel does, 1000 x 300.</summary>
        static void Paint_Live(Curve curve, Curve.CV_str cv)
        {
            using (Bitmap bitmap = new Bitmap(1000, 300))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                cv.W = bitmap.Width;
                cv.H = bitmap.Height;
                curve.Paint_GIV(g, 0, 0, 0, cv);
            }
        }

        /// <summary>The chart with the given number of channels, all at zero and shown.</summary>
        static Curve.CV_str Channels(Curve.CV_str cv, int chanals)
        {
            // Every per-channel array is rebuilt at the new count, while the buffers keep their
            // column width.
            cv.chanals = (byte)chanals;
            cv.CV_shu = new int[chanals, cv.CV_shu.GetLength(1)];
            cv.CV_shu_dis = new int[chanals, cv.CV_shu_dis.GetLength(1)];
            cv.MAX_H = new int[chanals];
            cv.MIN_L = new int[chanals];
            cv.Range_H = new int[chanals];
            cv.Range_L = new int[chanals];
            cv.dip = new byte[chanals];
            cv.En = new bool[chanals];
            cv.name = new string[chanals];
            for (int tep = 0; tep < chanals; tep++)
            {
                cv.En[tep] = true;
                cv.name[tep] = "CH" + (tep + 1);
            }
            return cv;
        }

        static int Count(Bitmap bitmap, Color color)
        {
            int count = 0;
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        count++;
            return count;
        }

        [Fact]
        public void History_chart_gives_window_statistics_and_cursor_readout()
        {
            // Going by the assertions, channel one rises 0 to 299 and channel two is minus twice
            // channel one.
            Curve curve = Device.Loaded(Device.Ramp(300)).curve;
            // The plot is 900 columns wide from x 50; column 450 stands at sample 299 * 450 / 899.
            curve.L_CVs.Cur = 50 + 450;
            Paint_History(curve);
            Assert.Equal(new[] { 299, 0 }, curve.Screen_MAX);
            Assert.Equal(new[] { 0, -598 }, curve.Screen_MIN);
            // Integer averages: (0 + 299) / 2 gives 149, and channel two gives -299.
            Assert.Equal(new[] { 149, -299 }, curve.Average);
            Assert.Equal("00:05:00.0  ", curve.log_len);
            Assert.StartsWith("300", curve.Point_len);
            // 299 * 450 / 899 is 149.7, cut to 149, so the cursor reads 149 and -298; the time
            // assert implies one second per sample.
            Assert.Equal(new[] { 149, -298 }, curve.Cur_val);
            Assert.Equal(curve.L_CVs.Time_Start.date_L + 149, curve.Cur_data.date_L);

            // A narrower window: samples 100 to 199.
            curve.L_CVs.CS_Time_Start.date_L = 100;
            curve.L_CVs.CS_Time_End.date_L = 199;
            Paint_History(curve);
            Assert.Equal(new[] { 199, -200 }, curve.Screen_MAX);
            Assert.Equal(new[] { 100, -398 }, curve.Screen_MIN);
            // The window 100..199 counts 100 points inclusive, so at one second each the length is
            // 100 s.
            Assert.Equal("00:01:40.0  ", curve.log_len);

            // A window end at the point count stops at the last sample.
            curve.L_CVs.CS_Time_Start.date_L = 0;
            // An end past the last index, 299, gives the same statistics as the full record.
            curve.L_CVs.CS_Time_End.date_L = 300;
            Paint_History(curve);
            Assert.Equal(new[] { 299, 0 }, curve.Screen_MAX);
        }

        [Fact]
        public void Legend_has_a_colour_for_a_fifth_channel()
        {
            Curve curve = Device.Loaded(Device.Ramp(300)).curve;
            curve.L_CVs = Channels(curve.L_CVs, 5);
            // Resized to five so the readout arrays can be indexed for every channel.
            curve.Screen_MAX = new int[5];
            curve.Screen_MIN = new int[5];
            curve.Average = new int[5];
            curve.Cur_val = new int[5];
            // Entries are 80 px apart from x 50, each a name then a swatch 30 px on, at y 10.
            Assert.Equal(Color.Aqua.ToArgb(), Paint_History(curve).GetPixel(50 + 4 * 80 + 45, 10).ToArgb());
        }

        [Fact]
        public void Selection_band_covers_the_selected_columns()
        {
            Curve curve = Device.Loaded(Device.Ramp(300)).curve;
            // Both channels hidden, so only the selection band colours the plot.
            curve.L_CVs.En = new[] { false, false };
            curve.Cur_Mode = 2;
            // Start and end are given right to left; the band still covers columns 200 to 600. The
            // sample indices match: 600 * 299 / 899 is 199 and 200 * 299 / 899 is 66.
            curve.Cur_Start = 600;
            curve.Cur_End = 200;
            curve.Cur_Start2 = 199;
            curve.Cur_End2 = 66;
            Bitmap bitmap = Paint_History(curve);
            Color inside = bitmap.GetPixel(50 + 400, 200);
            Assert.True(inside.B > inside.R + 50, "band inside the selection");
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(50 + 100, 200).ToArgb());
            Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(50 + 700, 200).ToArgb());
        }

        [Fact]
        public void Dragging_in_pan_mode_reports_the_columns_moved()
        {
            // 3000 samples over 900 columns gives 3 points per column, as L_CVW_Point asserts.
            Curve curve = Device.Loaded(Device.Ramp(3000)).curve;
            curve.Cur_Mode = 3;
            curve.L_CVs.Cur = 50 + 400;
            Paint_History(curve);
            // The cursor moves 20 columns left and is reported as +20; MainForm multiplies this by
            // 3, so the window moves 60 points later.
            curve.L_CVs.Cur = 50 + 380;
            Paint_History(curve);
            Assert.Equal(20, curve.Cur_Move_X_CA);
            Assert.Equal(3, curve.L_CVW_Point);
        }

        [Fact]
        public void Zoom_scales_to_the_window_or_to_the_record_and_hidden_channels_are_not_drawn()
        {
            Curve curve = Device.Loaded(Device.Ramp(300)).curve;
            curve.L_CVs.CS_Time_Start.date_L = 0;
            curve.L_CVs.CS_Time_End.date_L = 99;
            // Zoom off: per the assertions MAX_H stays zero and the last column sits near a third
            // of the height, scaled to the whole record's 0..299.
            curve.L_CVs.config = 0;
            Paint_History(curve);
            Assert.Equal(new[] { 0, 0 }, curve.L_CVs.MAX_H);
            // Without zoom sample 99 stands at 99 / 299 of the height less 3.
            Assert.Equal((curve.L_CVs.CVH - 3) * 98 / 299, curve.L_CVs.CV_shu_dis[0, 899]);

            curve.L_CVs.config = Curve.Zoor_EN;
            Bitmap shown = Paint_History(curve);
            // Zoom on: the scale follows the window 0..99, so the same column reaches near the
            // top.
            Assert.Equal(new[] { 99, 0 }, curve.L_CVs.MAX_H);
            Assert.Equal((curve.L_CVs.CVH - 3) * 98 / 99, curve.L_CVs.CV_shu_dis[0, 899]);
            Assert.NotEqual(0, Count(shown, Color.Blue));

            // Hiding channel two removes every blue pixel, so per these asserts channel two is
            // drawn in blue.
            curve.L_CVs.En = new[] { true, false };
            Assert.Equal(0, Count(Paint_History(curve), Color.Blue));
        }

        [Fact]
        public void Scroll_bar_hit_tests_drags_with_clamps_and_resize()
        {
            Curve curve = new Curve();
            // A 900 px track between 50 px offsets, with 20 px handles.
            Curve.hScroll_scr bar = new Curve.hScroll_scr { W = 900, H_w = 20, Loffset = 50, Roffset = 50 };
            bar = curve.ini_shcorll(bar);
            Assert.Equal(0, bar.L_x);
            Assert.Equal(880, bar.R_x);

            // X_IN includes the left offset. Track x 890 falls on the right handle at 880..900, x
            // 10 on the left handle at 0..20, and x 400 on the thumb.
            bar.X_IN = 50 + 890;
            Assert.Equal(1, curve.SRT_HC_X(bar).X_CS);
            bar.X_IN = 50 + 10;
            Assert.Equal(2, curve.SRT_HC_X(bar).X_CS);
            bar.X_IN = 50 + 400;
            bar = curve.SRT_HC_X(bar);
            Assert.Equal(3, bar.X_CS);

            // The right handle dragged to 500, then the left one past it: it stops two handle
            // widths short. Then the thumb dragged left past the start keeps its width.
            Curve.hScroll_scr Drag(int mode, int x)
            {
                // The local function sets the captured bar's mode and position; each call's result
                // is assigned back to bar.
                bar.X_CS = mode;
                bar.X_IN = 50 + x;
                return curve.SRT_HC(bar);
            }
            bar = Drag(1, 500);
            Assert.Equal(new[] { 0, 500 }, new[] { bar.L_x, bar.R_x });
            bar = Drag(2, 700);
            // The left handle dragged to 700 stops at 460, which is 500 less two 20 px handles.
            Assert.Equal(new[] { 460, 500 }, new[] { bar.L_x, bar.R_x });
            bar = Drag(3, 100);
            Assert.Equal(new[] { 100, 140 }, new[] { bar.L_x, bar.R_x });
            bar = Drag(3, -100);
            // Dragged past the start, the thumb is clamped at 0 and keeps its 40 px width.
            Assert.Equal(new[] { 0, 40 }, new[] { bar.L_x, bar.R_x });

            // Track clicks: left of the thumb only when it can move left, right of it likewise.
            bar.X_CS = 0;
            bar.X_IN = 50 + 700;
            Assert.Equal(5, curve.SRT_HC_X(bar).X_CS);
            bar.L_x = 300;
            bar.R_x = 600;
            bar.X_IN = 50 + 100;
            Assert.Equal(4, curve.SRT_HC_X(bar).X_CS);
            bar.L_x = 0;
            bar.X_IN = 50 - 10;
            // Track x -10 lies before the track, so nothing is hit even though it is left of the
            // thumb.
            Assert.Equal(0, curve.SRT_HC_X(bar).X_CS);

            // Resizing to 1900 (1800 less the offsets) keeps the handles in proportion.
            bar = curve.SRTSizeChanged(bar, 1900);
            // Track clicks and hit tests leave L_x 0 and R_x 600 before the resize.
            Assert.Equal(new[] { 0, 1199 }, new[] { bar.L_x, bar.R_x });
        }

        [Fact]
        public void Live_chart_shifts_in_new_values_and_scales_to_them()
        {
            MainForm form = new MainForm("COM1");
            // Three columns are marked filled, so the three shifted values are the whole chart.
            form.curve.A_CVs.CV_RUN_JI = 3;
            form.curve.A_CVs.Point_s = 3;
            foreach (int value in new[] { 1000, 5000, 3000 })
                form.curve.A_CVs = form.curve.left_move_val(form.curve.A_CVs, new[] { value, -value });
            // The newest value, 3000, ends up in column 0.
            Assert.Equal(new[] { 3000, 5000, 1000 }, new[] { form.curve.A_CVs.CV_shu[0, 0], form.curve.A_CVs.CV_shu[0, 1], form.curve.A_CVs.CV_shu[0, 2] });

            Paint_Live(form.curve, form.curve.A_CVs);
            // After painting, the per-channel extremes cover the three columns: 1000 to 5000 for
            // channel one, and -5000 to -1000 for channel two.
            Assert.Equal(new[] { 5000, -1000 }, form.curve.A_CVs.MAX_H);
            Assert.Equal(new[] { 1000, -5000 }, form.curve.A_CVs.MIN_L);

            // Three channels shift as two do; one channel has labels on the left only.
            Curve.CV_str three = Channels(form.curve.A_CVs, 3);
            three = form.curve.left_move_val(three, new[] { 1, 2, 3 });
            three = form.curve.left_move_val(three, new[] { 4, 5, 6 });
            // Channel three's newest value, 6, is in column 0 and the earlier 3 in column 1.
            Assert.Equal(new[] { 6, 3 }, new[] { three.CV_shu[2, 0], three.CV_shu[2, 1] });
            Curve.CV_str one = Channels(form.curve.A_CVs, 1);
            one.CV_RUN_JI = 1;
            // No assertion follows: the test passes if drawing a single channel raises no
            // exception.
            Paint_Live(form.curve, one);
        }
    }
}
