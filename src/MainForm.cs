/*
 * Drives a two-channel recorder over Modbus RTU on one serial port: Link finds which of two
 * register maps answers, Read downloads the record into the history chart, and a one-second timer
 * feeds live readings into a second chart. The shared state is link, which only Link_Master sets;
 * Read_Click and Live_Tick check it, and Live_Tick also uses it to choose its read calls. The
 * other shared state is curve, whose L_CVs and A_CVs every handler edits in place. The history
 * mouse handlers only set the cursor column and Cur_Mode. History_Paint lets Curve draw first and
 * then applies the selection end and any pan, because both depend on values the drawing computes.
 * The scroll bar state bar is a value copied into Curve's methods, so each result has to be
 * assigned back, and Scroll_Window turns its positions into the window's first and last point
 * index.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Channal_List;
using Modbus.Device;
using Mr.Signal;

namespace nModbusPC
{
    /// <summary>
    /// 主窗口：联机、读取记录与历史数据、历史曲线（光标、选择、拖动、缩放滚动条）、实时曲线。
    /// </summary>
    class MainForm : Form
    {
        internal MR9270S mr = new MR9270S();
        internal Curve curve = new Curve();
        internal Curve.hScroll_scr bar;
        /// <summary>
        /// Opened on the first Link click and kept open, so later clicks reuse it.
        /// </summary>
        SerialPort port;
        readonly string port_name;
        ModbusSerialMaster master;
        /// <summary>0 未联机，1 第一寄存器表（Link_9270S），2 第二寄存器表（Link_9270SV2）。</summary>
        internal int link;

        internal Label status = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        Label readout = new Label { Dock = DockStyle.Top, Height = 64 };
        Label live_text = new Label { Dock = DockStyle.Bottom, Height = 20 };
        PictureBox history = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.White };
        PictureBox scroll = new PictureBox { Dock = DockStyle.Bottom, Height = 24, BackColor = Color.White };
        PictureBox live = new PictureBox { Dock = DockStyle.Bottom, Height = 220, BackColor = Color.White };
        CheckBox zoom = new CheckBox { Text = "Zoom", Checked = true, AutoSize = true };
        CheckBox ch1 = new CheckBox { Text = "CH1", Checked = true, AutoSize = true };
        CheckBox ch2 = new CheckBox { Text = "CH2", Checked = true, AutoSize = true };
        CheckBox live_on = new CheckBox { Text = "Live", AutoSize = true };
        /// <summary>
        /// Fires every second, but only while the Live box is ticked (see the CheckedChanged
        /// handler).
        /// </summary>
        Timer timer = new Timer { Interval = 1000 };
        /// <summary>
        /// X of the last press on the history panel; MouseUp compares against it to tell a left
        /// click from a left drag.
        /// </summary>
        int down_x;

        public MainForm(string port_name)
        {
            this.port_name = port_name;
            Text = "nModbusPC - " + port_name;
            ClientSize = new Size(1000, 700);
            MinimumSize = new Size(640, 480);
            Button link_button = new Button { Text = "Link", AutoSize = true };
            Button read_button = new Button { Text = "Read", AutoSize = true };
            FlowLayoutPanel tools = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            tools.Controls.AddRange(new Control[] { link_button, read_button, zoom, ch1, ch2, live_on, status });
            Controls.AddRange(new Control[] { history, readout, scroll, live, live_text, tools });

            // Both live buffers get one column per pixel of the whole virtual desktop width, so
            // their size does not depend on the panel's current width.
            int screen = SystemInformation.VirtualScreen.Width;
            // The live chart starts empty: Point_s and CV_RUN_JI are zero, and Live_Tick raises
            // them as values arrive.
            curve.A_CVs = new Curve.CV_str
            {
                chanals = 2, CV_shu = new int[2, screen], CV_shu_dis = new int[2, screen],
                MAX_H = new int[2], MIN_L = new int[2], Range_H = new[] { 32767, 32767 }, Range_L = new[] { -32768, -32768 },
                dip = new byte[2], name = new[] { "CH1", "CH2" }, GIV_AX = 80
            };
            // L_CVs holds no record yet; Read_Record builds a new one and applies Set_View to it
            // again.
            Set_View(ref curve.A_CVs);
            Set_View(ref curve.L_CVs);
            Live_Time();
            // The scroll handle width; Scroll_Window and History_Paint map over the track length
            // bar.W - H_w. Because bar is a value-type field, this write needs no instance.
            bar.H_w = 20;

            link_button.Click += (s, e) => Link_Click();
            read_button.Click += (s, e) => Read_Click();
            // Set_View reads the three check boxes, so any toggle reapplies them to both charts
            // and repaints both.
            EventHandler view = (s, e) => { Set_View(ref curve.L_CVs); Set_View(ref curve.A_CVs); history.Invalidate(); live.Invalidate(); };
            zoom.CheckedChanged += view;
            ch1.CheckedChanged += view;
            ch2.CheckedChanged += view;
            live_on.CheckedChanged += (s, e) => timer.Enabled = live_on.Checked;
            timer.Tick += (s, e) => Live_Tick();
            history.Paint += History_Paint;
            history.MouseMove += History_MouseMove;
            history.MouseDown += History_MouseDown;
            history.MouseUp += History_MouseUp;
            // The scroll bar is drawn only after Read_Record has loaded at least one point.
            scroll.Paint += (s, e) => { if (curve.L_CVs.Point_s > 0) curve.Paint_hScroll(e.Graphics, bar); };
            scroll.MouseDown += Scroll_MouseDown;
            // A left-button drag moves whatever part SRT_HC_X hit on MouseDown (X_CS), then the
            // history window follows the bar.
            scroll.MouseMove += (s, e) => { if (e.Button == MouseButtons.Left) { bar.X_IN = e.X; bar = curve.SRT_HC(bar); Scroll_Window(); } };
            // Clearing X_CS leaves no part selected once the button is released.
            scroll.MouseUp += (s, e) => bar.X_CS = 0;
            // SRTSizeChanged is given the full panel width and rescales the handle positions to
            // it. The track length is then recomputed from the same width less the offsets, and
            // the history window is updated to match.
            scroll.Resize += (s, e) => { bar = curve.SRTSizeChanged(bar, scroll.Width); bar.W = scroll.Width - (bar.Loffset + bar.Roffset); Scroll_Window(); };
            // Size is taken from the panel on every paint because the live panel docks and resizes
            // with the window.
            live.Paint += (s, e) => { curve.A_CVs.W = live.Width; curve.A_CVs.H = live.Height; curve.Paint_GIV(e.Graphics, 0, 0, 0, curve.A_CVs); };
        }

        /// <summary>
        /// 两个曲线共用的显示设置：边距、网格、颜色、缩放与通道开关。
        /// </summary>
        void Set_View(ref Curve.CV_str cv)
        {
            // These margins also position the scroll track: Read_Record copies Left_offset and
            // Right_offset into bar so the track lines up with the plot. For example, a 1000 px
            // panel leaves 900 plot columns starting at x 50.
            cv.Left_offset = 50;
            cv.Right_offset = 50;
            cv.Top_offset = 20;
            cv.Down_offset = 40;
            cv.WV = 10;
            cv.HV = 8;
            cv.GIV_clr = Pens.Gray;
            cv.Font_clr = Brushes.Black;
            // With Zoom ticked the vertical scale follows the shown window, otherwise the whole
            // record (see the zoom test).
            cv.config = zoom.Checked ? Curve.Zoor_EN : 0;
            // A new two-entry array each time, so only channels one and two are switched by the
            // boxes.
            cv.En = new[] { ch1.Checked, ch2.Checked };
        }

        void Link_Click()
        {
            try
            {
                if (port == null || !port.IsOpen)
                {
                    // 9600 baud, 8 data bits, no parity, one stop bit; a reply slower than 1 s
                    // makes the read throw and ends up in the status text.
                    port = new SerialPort(port_name, 9600, Parity.None, 8, StopBits.One) { ReadTimeout = 1000 };
                    port.Open();
                }
                // A new RTU master is built on each click, even when the port was already open.
                Link_Master(ModbusSerialMaster.CreateRtu(port));
            }
            catch (Exception ex)
            {
                status.Text = ex.Message;
            }
        }

        /// <summary>
        /// 先试 Link_9270S，不成功或出错时再试 Link_9270SV2。
        /// </summary>
        internal void Link_Master(ModbusSerialMaster x)
        {
            master = x;
            // Reset first, so a failed relink leaves no stale register map behind.
            link = 0;
            // An exception from the first probe is swallowed so the second map is still tried.
            try { if (mr.Link_9270S(master)) link = 1; } catch { }
            if (link == 0)
                try { if (mr.Link_9270SV2(master)) link = 2; } catch { }
            status.Text = link == 0 ? "No link" : "Linked (register map " + link + ")";
        }

        void Read_Click()
        {
            if (link == 0)
            {
                status.Text = "Link first";
                return;
            }
            try { Read_Record(); }
            catch (Exception ex) { status.Text = ex.Message; }
        }

        /// <summary>
        /// 读取记录信息与历史数据，整个记录作为历史曲线的窗口。
        /// </summary>
        internal void Read_Record()
        {
            // Fills mr.MR9270S_STR, whose Rec_nuw of zero means there is nothing to download.
            mr.READ_REC_info();
            if (mr.MR9270S_STR.Rec_nuw == 0)
            {
                status.Text = "The recorder holds no record";
                return;
            }
            status.Text = mr.Rec_msg[0];
            mr.value_进度条 = new 进度条();
            mr.value_进度条.Show(this);
            // Forces the progress window to paint before READ_History blocks the UI thread.
            mr.value_进度条.Refresh();
            int[,] data = mr.READ_History();
            // A null result is taken as a failed download, and the chart keeps its previous
            // record.
            if (data == null)
            {
                status.Text = "Download failed";
                return;
            }
            // The channel count comes from the first dimension of the downloaded array, one row
            // per channel.
            byte chanals = (byte)data.GetLength(0);
            Curve.CV_str cv = new Curve.CV_str
            {
                chanals = chanals, CV_shu = data, Point_s = data.GetLength(1),
                CV_shu_dis = new int[chanals, SystemInformation.VirtualScreen.Width],
                time_interval = mr.tep_ime2.time_interval, MS_bei = mr.tep_ime2.MS_bei,
                dip = (byte[])mr.DIP.Clone(), name = new[] { "CH1", "CH2" },
                Range_H = new int[] { mr.MR9270S_STR.Ch1_max, mr.MR9270S_STR.Ch2_max },
                Range_L = new int[] { mr.MR9270S_STR.Ch1_min, mr.MR9270S_STR.Ch2_min },
                MAX_H = new int[chanals], MIN_L = new int[chanals]
            };
            cv.Time_Start.date_L = mr.tep_ime2.time_start;
            // Time_End is the record start plus the saved length in seconds.
            cv.Time_End.date_L = mr.tep_ime2.time_start + mr.MR9270S_STR.time_Len_save;
            // The window limits CS_Time_Start and CS_Time_End hold point indices, not seconds.
            // Start stays 0, so the first view is the whole record, for example 0 to 299 for 300
            // points.
            cv.CS_Time_End.date_L = (uint)(cv.Point_s - 1);
            Set_View(ref cv);
            curve.L_CVs = cv;
            // These per-channel arrays must be sized before painting, and Cur_val being non-null
            // is what lets History_Paint draw at all.
            curve.Screen_MAX = new int[chanals];
            curve.Screen_MIN = new int[chanals];
            curve.Average = new int[chanals];
            curve.Cur_val = new int[chanals];
            curve.Cur_Mode = 0;
            curve.Time_to_chars();
            bar.Loffset = cv.Left_offset;
            bar.Roffset = cv.Right_offset;
            bar.W = scroll.Width - (bar.Loffset + bar.Roffset);
            // Puts the thumb over the full track, for example L_x 0 and R_x 880 for a 900 px track
            // with a 20 px handle (see the scroll bar test).
            bar = curve.ini_shcorll(bar);
            history.Invalidate();
            scroll.Invalidate();
        }

        void History_Paint(object sender, PaintEventArgs e)
        {
            // Nothing is drawn until Read_Record has set up a record.
            if (curve.Cur_val == null)
                return;
            curve.L_CVs.W = history.Width;
            curve.L_CVs.H = history.Height;
            curve.Paint_LGIV(e.Graphics, 0, 0, 0);
            // 选择时终点跟随光标；光标列在绘制时才算出，所以再画一次。
            if (curve.Cur_Mode == 1 && curve.Cur_End != curve.Cur_CS)
            {
                curve.Cur_End = curve.Cur_CS;
                curve.Cur_End2 = curve.Cur_CS2;
                history.Invalidate();
            }
            // 拖动：窗口移动 Cur_Move_X_CA 列，每列 L_CVW_Point 个点。
            if (curve.Cur_Mode == 3 && curve.Cur_Move_X_CA != 0)
            {
                // Example of the clamping below: with window 100..199 of 300 points and a move of
                // 150, the move is cut to 299 - 199 = 100, giving 200..299. A move of -150 is cut
                // to -100, giving 0..99. Either way the window keeps its width.
                int start = (int)curve.L_CVs.CS_Time_Start.date_L;
                int end = (int)curve.L_CVs.CS_Time_End.date_L;
                int move = curve.Cur_Move_X_CA * curve.L_CVW_Point;
                move = Math.Max(move, -start);
                move = Math.Min(move, curve.L_CVs.Point_s - 1 - end);
                curve.L_CVs.CS_Time_Start.date_L = (uint)(start + move);
                curve.L_CVs.CS_Time_End.date_L = (uint)(end + move);
                // Cleared so the repaint requested below does not apply the same drag again.
                curve.Cur_Move_X_CA = 0;
                // The inverse of Scroll_Window's mapping, with the two ranges swapped, so the
                // scroll thumb follows the panned window.
                bar.L_x = curve.moxin(bar.W - bar.H_w, 0, curve.L_CVs.Point_s - 1, 0, start + move);
                bar.R_x = curve.moxin(bar.W - bar.H_w, 0, curve.L_CVs.Point_s - 1, 0, end + move);
                history.Invalidate();
                scroll.Invalidate();
            }
            Function function1 = new Function();
            string text = "Start " + curve.Start_time_chars + "   End " + curve.End_time_chars + "   Length " + curve.log_len + curve.Point_len;
            // Format 111 is 0x6F, which sets every field bit, so the cursor shows the full date
            // and time with a four-digit year.
            string cursor = "Cursor " + curve.tep_ime2.date_to_char2(curve.tep_ime2.long_to_data(curve.Cur_data), 111);
            for (int tep = 0; tep < curve.L_CVs.chanals; tep++)
            {
                int dip = curve.L_CVs.dip[tep];
                // The cap of 99999 is in raw units, so with dip 1 a value shows at most as 9999.9.
                text += "\n" + curve.L_CVs.name[tep] + "  max " + function1.shu_to_asc(curve.Screen_MAX[tep], 99999, dip)
                      + "  min " + function1.shu_to_asc(curve.Screen_MIN[tep], 99999, dip)
                      + "  average " + function1.shu_to_asc(curve.Average[tep], 99999, dip);
                cursor += "   " + curve.L_CVs.name[tep] + " " + function1.shu_to_asc(curve.Cur_val[tep], 99999, dip);
            }
            readout.Text = text + "\n" + cursor;
        }

        void History_MouseMove(object sender, MouseEventArgs e)
        {
            curve.L_CVs.Cur = e.X;
            // Refresh paints at once rather than queuing, so Cur_CS and the cursor values are
            // current before the next mouse event.
            history.Refresh();
        }

        void History_MouseDown(object sender, MouseEventArgs e)
        {
            down_x = e.X;
            if (e.Button == MouseButtons.Left)
            {
                // The selection starts and ends at the cursor column found by the last paint;
                // History_Paint then moves the end with the cursor.
                curve.Cur_Mode = 1;
                curve.Cur_Start = curve.Cur_End = curve.Cur_CS;
                curve.Cur_Start2 = curve.Cur_End2 = curve.Cur_CS2;
            }
            if (e.Button == MouseButtons.Right)
                curve.Cur_Mode = 3;
            history.Invalidate();
        }

        void History_MouseUp(object sender, MouseEventArgs e)
        {
            // Mode 2 keeps a finished selection only when the left button moved between press and
            // release. A plain click, or any right release, returns to mode 0, which also ends a
            // pan.
            curve.Cur_Mode = e.Button == MouseButtons.Left && e.X != down_x ? 2 : 0;
            history.Invalidate();
        }

        void Scroll_MouseDown(object sender, MouseEventArgs e)
        {
            bar.X_IN = e.X;
            // Hit test; per the tests X_CS becomes 1 for the right handle, 2 the left, 3 the
            // thumb, 4 and 5 the track left or right of it, 0 elsewhere.
            bar = curve.SRT_HC_X(bar);
            int page = bar.R_x - bar.L_x;
            // A track click pages by one thumb width: thumb 300..600 clicked on its left moves to
            // 0..300. The new positions then go through SRT_HC again.
            if (bar.X_CS == 4 || bar.X_CS == 5)
            {
                if (bar.X_CS == 4)
                    page = -page;
                bar.L_x += page;
                bar.R_x += page;
                bar = curve.SRT_HC(bar);
            }
            Scroll_Window();
        }

        /// <summary>
        /// 滚动条位置换算为历史曲线的显示窗口（点序号）。
        /// </summary>
        void Scroll_Window()
        {
            int last = curve.L_CVs.Point_s - 1;
            // Point_s is zero before a record is loaded, so last is -1 and the window is left
            // alone.
            if (last < 0)
                return;
            // Linear map from track position to point index: with a 900 px track, a 20 px handle
            // and 300 points, L_x 0 and R_x 880 give points 0 and 299.
            curve.L_CVs.CS_Time_Start.date_L = (uint)curve.moxin(last, 0, bar.W - bar.H_w, 0, bar.L_x);
            curve.L_CVs.CS_Time_End.date_L = (uint)curve.moxin(last, 0, bar.W - bar.H_w, 0, bar.R_x);
            history.Invalidate();
            scroll.Invalidate();
        }

        void Live_Tick()
        {
            if (link == 0)
                return;
            // Map 1 reads the signal values and their integer form; map 2 reads only the integer
            // form.
            if (link == 1)
            {
                mr.READ_signal();
                mr.READ_signal_int();
            }
            else
                mr.READ_signal_intV2();
            // The newest pair goes into column 0 and older values move right (see the live chart
            // test).
            curve.A_CVs = curve.left_move_val(curve.A_CVs, new[] { mr.input_int1, mr.input_int2 });
            // The filled count grows by one per tick until it reaches the buffer width, then stays
            // there.
            if (curve.A_CVs.CV_RUN_JI < curve.A_CVs.CV_shu.GetLength(1))
            {
                curve.A_CVs.CV_RUN_JI++;
                curve.A_CVs.Point_s++;
            }
            // Decimal places are refreshed every tick because the device reports them with the
            // readings.
            curve.A_CVs.dip = new[] { mr.in_dip1, mr.in_dip2 };
            // The live chart's time base is restamped to the current PC time on every tick.
            Live_Time();
            Function function1 = new Function();
            // Map 1 shows the device's own channel values as they are; map 2 formats the integers
            // with int.MaxValue, so nothing is clipped.
            live_text.Text = link == 1
                ? "CH1 " + mr.input_ch1 + "   CH2 " + mr.input_ch2
                : "CH1 " + function1.shu_to_asc(mr.input_int1, int.MaxValue, mr.in_dip1) + "   CH2 " + function1.shu_to_asc(mr.input_int2, int.MaxValue, mr.in_dip2);
            live.Invalidate();
        }

        /// <summary>
        /// 实时曲线的时间基准取 PC 时钟。
        /// </summary>
        void Live_Time()
        {
            DateTime now = DateTime.Now;
            // The year is stored as an offset from 2000, the same base list_view uses.
            curve.A_CVs.Time_Start = curve.tep_ime2.date_to_long(new list_view.date_time_str
            {
                year = (byte)(now.Year - 2000), month = (byte)now.Month, day = (byte)now.Day,
                hour = (byte)now.Hour, minute = (byte)now.Minute, second = (byte)now.Second
            });
        }
    }
}
