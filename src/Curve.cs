/*
 * Draws signal charts with GDI+. It scales raw integer samples for each channel into pixel
 * heights, then paints a bordered grid, value labels at the sides, time labels along the bottom,
 * the traces, a cursor and a selection band. Paint_GIV shows a rolling buffer: left_move_val
 * pushes in the newest sample, which is drawn at the right edge. The Paint_LGIV overloads instead
 * resample a chosen window of stored samples across the plot width. All scaling goes through
 * moxin, with the value range taken from Max_Min or, for the L_CVs overload, from Max_Min_S over
 * the visible window. The painters leave cursor, selection and statistics results in public fields
 * for the caller, and a separate hScroll_scr helper hit-tests, drags and draws a two-handle scroll
 * bar.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.Runtime.InteropServices;

namespace Mr.Signal
{
    /// <summary>
    /// One instance holds the chart descriptions, the cursor and selection state, and scratch
    /// fields such as MAX_HK and MIN_LK that Max_Min and Max_Min_S both write, so calls on one
    /// instance affect each other.
    /// </summary>
    public class Curve
    {
        /// <summary>
        /// Bit in CV_str.config. When set, each channel is scaled between its computed MAX_H and
        /// MIN_L; when clear, between its fixed Range_H and Range_L.
        /// </summary>
        public const uint Zoor_EN = 0x1;
        public const uint A_CV = 0x1;
        public const uint L_CV = 0x2;
        public const uint EN_MAX_MIN = 0x4;
        public const Int32 L_CV_MAX = 2000000;

        public int[,] L_CV_shu;
        public int[,] L_CV_shu_dis;
        public int[,] A_CV_shu;
        public int[,] A_CV_shu_dis;
       
        /// <summary>
        /// Describes one chart: pixel layout, grid division counts, time base, per-channel settings
        /// and sample buffers. Being a struct, it is copied when passed to or returned from a
        /// method, but its array fields still refer to the same arrays, so writes into CV_shu_dis,
        /// MAX_H or MIN_L are seen through every copy.
        /// </summary>
        public struct CV_str
        {
           /// <summary>
           /// Option bits; the painters here test only Zoor_EN.
           /// </summary>
           public uint config;
           /// <summary>
           /// Outer size of the control in pixels; the plot area is this size minus the four
           /// offsets.
           /// </summary>
           public Int32 W;
           public Int32 H;
           /// <summary>
           /// Filled in by the painters: the plot height and width, rounded down to a whole
           /// multiple of HV and WV so every grid division has the same pixel size.
           /// </summary>
           public Int32 CVH;
           public Int32 CVW;
           /// <summary>
           /// HV is the number of horizontal divisions on the value axis and WV the number of
           /// vertical divisions on the time axis. Both are used as divisors in the layout, so
           /// neither may be zero.
           /// </summary>
           public Int32 HV;
           public Int32 WV;
           /// <summary>
           /// Margins between the outer edge and the plot border; labels, the legend and the
           /// selection length text are drawn inside them.
           /// </summary>
           public Int32 Left_offset;
           public Int32 Right_offset;
           public Int32 Top_offset;
           public Int32 Down_offset;
           /// <summary>
           /// Paint_GIV sets GIV_W to 80 and uses it as the pixel spacing of its vertical grid
           /// lines; GIV_WJ moves the first of those lines left from the right plot edge.
           /// </summary>
           public Int32 GIV_W;
           public Int32 GIV_WJ;
           /// <summary>
           /// Amount Paint_GIV subtracts from Time_Start.date_L for each vertical grid line when
           /// labelling the rolling view.
           /// </summary>
           public uint GIV_AX;
           /// <summary>
           /// Sample period in 1/MS_bei parts of a date_L unit. Sample n lies
           /// n*time_interval/MS_bei whole units after Time_Start, and the remainder goes into ms.
           /// For example, with time_interval 10 and MS_bei 1000, sample 250 gives 2500, which is 2
           /// units and 500 ms.
           /// </summary>
           public uint time_interval;
           public ushort MS_bei;
           public ushort time_interval_CP;
           /// <summary>
           /// Time of sample 0; the history axis labels and the cursor time are offsets from it.
           /// </summary>
           public list_view.long_time_scr Time_Start;
           public list_view.long_time_scr Time_End;
           /// <summary>
           /// Visible window of the history view. The painters read the date_L fields as sample
           /// indices, not times, and clamp them to Point_s - 1.
           /// </summary>
           public list_view.long_time_scr CS_Time_Start;
           public list_view.long_time_scr CS_Time_End;
           public Int32 Time_Offset;
           public Int32 point_time;
           /// <summary>
           /// Number of stored samples. In Max_Min a value below 2 makes the previous MAX_H and
           /// MIN_L the starting point of the scan.
           /// </summary>
           public Int32 Point_s;
           public Int32 Point_s_Max;
		   /// <summary>
		   /// Number of channels drawn. The per-channel arrays below, together with Cur_val,
		   /// Screen_MAX, Screen_MIN, Average, CV_color and C_color, need at least this many
		   /// entries.
		   /// </summary>
		   public byte chanals;
           public byte vent_len;
           /// <summary>
           /// Fixed value range per channel, used when Zoor_EN is clear.
           /// </summary>
           public Int32[] Range_H;
           public Int32[] Range_L;
           /// <summary>
           /// Computed value range per channel, written by Max_Min or Max_Min_S and used when
           /// Zoor_EN is set.
           /// </summary>
           public Int32[] MAX_H;
           public Int32[] MIN_L;
           public Int32[] input_VAL;
           public Int32[] Colr;
		   [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
           public string[] name;
		   [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
           public string[] Units;
           /// <summary>
           /// Per channel; Paint_GIV and the L_CVs overload pass it as the last argument of
           /// shu_to_asc when formatting axis values.
           /// </summary>
           public byte[] dip;
           /// <summary>
           /// Per-channel switch. A disabled channel gets no trace, and in the L_CVs overload it
           /// also gets no axis labels and no legend entry.
           /// </summary>
           public bool[] En;
           /// <summary>
           /// Raw samples indexed [channel, sample]. Paint_GIV treats index 0 as the newest sample;
           /// the history painters treat indices as sample positions counted from Time_Start.
           /// </summary>
           public Int32[,] CV_shu;
           /// <summary>
           /// Trace heights in pixels above the plot bottom, indexed [channel, pixel column],
           /// filled by the painters just before the traces are drawn.
           /// </summary>
           public Int32[,] CV_shu_dis;
           /// <summary>
           /// Count of valid samples in the rolling buffer; Max_Min and Paint_GIV scan no more
           /// columns than this.
           /// </summary>
           public uint CV_RUN_JI;
           public uint CV_GIV_JI;
           /// <summary>
           /// Mouse X in the same coordinates as Left_offset; the history painters subtract
           /// Left_offset from it to get the cursor column.
           /// </summary>
           public Int32 Cur;
           /// <summary>
           /// Pen for the border and grid lines, and brush for all text.
           /// </summary>
           public Pen GIV_clr;
           public Brush Font_clr;
           public byte Cur_mode;
        }

        /// <summary>
        /// Per-channel maximum, minimum and integer mean over the last Max_Min_S window. The caller
        /// allocates these arrays; nothing here creates them.
        /// </summary>
        public Int32[] Screen_MAX;
        public Int32[] Screen_MIN;
        public Int32[] Average;

        /// <summary>
        /// Cur_CS is the cursor's pixel column within the plot; Cur_CS2 is the sample index under
        /// it as worked out by the history painters.
        /// </summary>
        public Int32 Cur_CS;
        public Int32 Cur_CS2;
        /// <summary>
        /// Pixel columns of the selection ends and, in the ...2 fields, their sample indices. The
        /// caller sets them, and the L_CVs overload uses the index difference for the selection
        /// length label.
        /// </summary>
        public Int32 Cur_Start;
        public Int32 Cur_End;
        public Int32 Cur_Start2;
        public Int32 Cur_End2;
        /// <summary>
        /// Cursor mode: 0 draws the cursor line, 1 and 2 draw the selection band, and 3 records
        /// drag movement in Cur_Move_X_CA.
        /// </summary>
        public Int32 Cur_Mode;
        public Int32 Cur_Move_X;
        /// <summary>
        /// Cur_Move_X_M holds the cursor column from the previous paint. In mode 3, Cur_Move_X_CA
        /// is the previous column minus the current one, so a drag to the right gives a negative
        /// value.
        /// </summary>
        public Int32 Cur_Move_X_M;
        public Int32 Cur_Move_X_CA;
        /// <summary>
        /// Plot width of the last history paint, and the number of samples per pixel column in the
        /// visible window, which is never less than 1.
        /// </summary>
        public Int32 L_CVW;
        public Int32 L_CVW_Point;
        /// <summary>
        /// Per-channel sample value under the cursor, written by the history painters.
        /// </summary>
        public Int32[] Cur_val;  

        /// <summary>
        /// Sample count of the last Max_Min_S window, end - Sta + 1, or 0 if the window was empty.
        /// </summary>
        public int PS;
        /// <summary>
        /// Time under the cursor and the times of the visible window's first and last samples,
        /// written by the history painters.
        /// </summary>
        public list_view.long_time_scr Cur_data;
        public list_view.long_time_scr Cur_data_Start;
        public list_view.long_time_scr Cur_data_End;

        /// <summary>
        /// Start and end time text of L_CVs, filled by Time_to_chars.
        /// </summary>
        public string Start_time_chars;
        public string End_time_chars;
        public string CS_Start_time_chars;
        public string CS_End_time_chars;
        /// <summary>
        /// Length of the last Max_Min_S window, once as a duration text and once as a point count
        /// with its unit word; both are built at the end of the L_CVs overload.
        /// </summary>
        public string log_len;
        public string Point_len;
        /// <summary>
        /// Thick legend pen, replaced by a new Pen for each legend entry.
        /// </summary>
        public Pen CV_color_s;
        /// <summary>
        /// Shared time helper that converts and formats times.
        /// </summary>
        public list_view tep_ime2 = new list_view();
        /// <summary>
        /// Running max and min while a channel is scanned. Scans start at -99999999 and 99999999,
        /// so a channel whose samples all lie beyond that span keeps the start value.
        /// </summary>
        private Int32 MAX_HK;
        private Int32 MIN_LK;
        /// <summary>
        /// The parameterless Paint_LGIV overload and Max_Min_S work on this chart in place.
        /// </summary>
        public CV_str L_CVs;
        public CV_str A_CVs;
        /// <summary>
        /// Converts L_CVs.Time_Start and Time_End to text with date_to_char2 format code 111 and
        /// stores the results in Start_time_chars and End_time_chars.
        /// </summary>
        public void Time_to_chars()
        {
            list_view.date_time_str tep_ime3;
            list_view.date_time_str tep_ime4;
			
			tep_ime3 = tep_ime2.long_to_data(L_CVs.Time_Start);
            tep_ime4 = tep_ime2.long_to_data(L_CVs.Time_End);
            Start_time_chars = tep_ime2.date_to_char2(tep_ime3, 111);
            End_time_chars = tep_ime2.date_to_char2(tep_ime4, 111);
        }
        /*  Line segmentation system     */
        public Int32 moxin(Int32 ouh, Int32 oul,
                           Int32 inh, Int32 inl,
                           Int32 x)
        {
            // Maps x linearly from the input span [inl, inh] onto the output span [oul, ouh]. The
            // product is formed in 64 bits so it cannot overflow before the division, and the
            // quotient is truncated toward zero. For example, moxin(237, 0, 1000, 0, 250) gives
            // 237*250/1000 = 59.25, returned as 59. An x outside the input span extrapolates, and
            // callers clamp afterwards where they need to. An empty input span returns 0, not oul.
            if (inh == inl)
                return (0);
            Int32 ouco;
            Int64 tep_int64;
            Int64 tep_int64_2;
            Int64 tep_int64_3;
            Int64 tep_int64_4;
            Int64 tep_int64_5;
            tep_int64 = ouh - oul;
            tep_int64_2 = x - inl;
            tep_int64_3 = inh - inl;
            tep_int64_4 = tep_int64 * tep_int64_2;
            tep_int64_5 = tep_int64_4 / tep_int64_3;
            ouco = (Int32)tep_int64_5;
            ouco += oul;
            return ouco;
        }

        /// <summary>
        /// Finds each channel's value range over the first CVW samples, capped at CV_RUN_JI, and
        /// stores it in MAX_H and MIN_L; the returned copy shares those arrays with the argument. A
        /// span narrower than CVH is widened by CVH on each side, so a flat signal does not fall
        /// into moxin's empty-span case. For example, with CVH 240 and samples between 500 and 600,
        /// the stored range becomes 260 to 840.
        /// </summary>
        public CV_str Max_Min(CV_str CVPR)
        {
            Int32 H;
            Int32 cvw;
            Int32 tep;

            cvw = CVPR.CVW;
            if (cvw > CVPR.CV_RUN_JI)
                cvw = (Int32)CVPR.CV_RUN_JI;

            for (tep = 0; tep < CVPR.MAX_H.Length; tep++)
            {
                MAX_HK = -99999999;
                MIN_LK = 99999999;
                // With fewer than two stored points the scan starts from the previous range rather
                // than the extreme seeds, so the range can only grow.
                if (CVPR.Point_s < 2)
                {
                    MAX_HK = CVPR.MAX_H[tep];
                    MIN_LK = CVPR.MIN_L[tep];
                }

                for (H = 0; H < cvw; H++)
                {
                    if (CVPR.CV_shu[tep, H] > MAX_HK)
                        MAX_HK = CVPR.CV_shu[tep, H];
                    if (CVPR.CV_shu[tep, H] < MIN_LK)
                        MIN_LK = CVPR.CV_shu[tep, H];
                }
                if ((MAX_HK - MIN_LK) < CVPR.CVH)
                {
                    MAX_HK += CVPR.CVH;
                    MIN_LK -= CVPR.CVH;
                }
                CVPR.MAX_H[tep] = MAX_HK;
                CVPR.MIN_L[tep] = MIN_LK;
            }
            return CVPR;
        }
        /// <summary>
        /// Scans L_CVs.CV_shu from Sta to end inclusive for every channel, writing the extremes to
        /// Screen_MAX and Screen_MIN and the integer mean to Average. When fun is nonzero the
        /// extremes also become the channel's MAX_H and MIN_L. The sum is kept in 64 bits so long
        /// windows do not overflow. This method does not widen a narrow span, so for a constant
        /// channel MAX_H equals MIN_L and moxin maps every sample to 0. For example, Sta 10 and end
        /// 19 give K = 10.
        /// </summary>
        public void Max_Min_S(uint Sta, uint end, byte fun)
        {
            uint H;
            Int32 tep;
            Int32 K;

            Int64[] Average_Long = new Int64[L_CVs.chanals];

            for (tep = 0; tep < L_CVs.chanals; tep++)
            {
                MAX_HK = -99999999;
                MIN_LK = 99999999;
                Average_Long[tep] = 0;
                K = 0;
                for (H = Sta; H < (end + 1); H++)
                {
                    Average_Long[tep] += L_CVs.CV_shu[tep, H];
                    K++;
                    if (L_CVs.CV_shu[tep, H] > MAX_HK)
                        MAX_HK = L_CVs.CV_shu[tep, H];
                    if (L_CVs.CV_shu[tep, H] < MIN_LK)
                        MIN_LK = L_CVs.CV_shu[tep, H];
                }
                Screen_MAX[tep] = MAX_HK;
                Screen_MIN[tep] = MIN_LK;
                if (fun > 0) {
                    L_CVs.MAX_H[tep] = MAX_HK;
                    L_CVs.MIN_L[tep] = MIN_LK;
                }
                // If Sta is past end nothing is summed. Average then keeps its old value, while
                // Screen_MAX and Screen_MIN receive the seed values.
                if (K > 0)
                {
                    Average_Long[tep] /= K;
                    Average[tep] = (Int32)Average_Long[tep];
                }
                // K does not depend on the channel, so PS ends up as the window length.
                PS = K;
            }
            
        }

        /* Move left  */
        public CV_str left_move_val(CV_str CVPR, Int32[] val)
        {
            // Pushes one new sample per channel into column 0 of CV_shu, moving every older sample
            // one column up and dropping the last column. For example, a row [a, b, c] with new
            // value v becomes [v, a, b]. Paint_GIV draws column 0 at the right edge, so the trace
            // scrolls left. Rows beyond val.Length are left untouched.
            Int32 tep;
            Int32 H;
            tep = 0;
            while (tep < val.Length)
            {
                // GetLength(1) is the column count, whatever the number of rows. val must have no
                // more entries than there are rows.
                H = CVPR.CV_shu.GetLength(1) - 1;
                // Copies from the high end downward so each value is read before it is
                // overwritten.
                for (Int32 Ka = 0; Ka < (CVPR.CV_shu.GetLength(1) - 1); Ka++)
                {
                    CVPR.CV_shu[tep, H] = CVPR.CV_shu[tep, H - 1];
                    H--;
                }
                CVPR.CV_shu[tep, 0] = val[tep];
                tep++;
            }
            return CVPR;

        }

        /* Paint border     */
        public Graphics Paint_Kuan(Graphics g, Int32 x, Int32 y,
                                   Int32 W, Int32 H,
                                   Pen color)
        {
            // Draws the outline of a W by H box whose top-left pixel is (x, y) as four one-pixel
            // lines. The far edges sit at x + W - 1 and y + H - 1, so the outline covers exactly W
            // by H pixels; for example, x 40 and W 420 put the right edge at column 459.
            Point p;
            Point p2;
            p = new Point(x, y);
            p2 = new Point(W + x - 1, y);
            g.DrawLine(color, p, p2);
            p.Y = y;
            p.X = W - 1 + x;
            p2.Y = H - 1 + y;
            p2.X = W - 1 + x;
            g.DrawLine(color, p, p2);
            p.Y = H - 1 + y;
            p.X = x;
            p2.Y = H - 1 + y;
            p2.X = W - 1 + x;
            g.DrawLine(color, p, p2);
            p.Y = y;
            p.X = x;
            p2.Y = H - 1 + y;
            p2.X = x;
            g.DrawLine(color, p, p2);
            return g;
        }

        /*   Picture rule line */
        public Graphics Paint_GIV(Graphics g,
                                  Int32 x, Int32 y,
                                  byte fun,
                                  CV_str CVPR)
        {
            // Paints the rolling view: border, horizontal grid with value labels for the first two
            // channels, vertical grid with time labels, then each enabled channel's trace drawn
            // from the right edge leftwards. It works on a copy of CVPR, so the CVW and CVH it
            // computes are not returned. The scaled heights still land in the shared CV_shu_dis
            // array, and Max_Min updates the shared MAX_H and MIN_L.
            string tep_STR;
            Int32 cvw;
            Int32 h;
            Int32 ch;
            Int32 t;
            Int32 w;
            Int32 tep;
            Int32[] MAX_CH = new Int32[CVPR.MAX_H.Length];
            Int32[] MAX_CH_VL = new Int32[CVPR.MAX_H.Length];  

            // ch and cvw become the pixel size of one division, and the plot is cut to a whole
            // number of divisions. For example, W 500 with margins 40 and 40 and WV 10 gives cvw
            // 42 and CVW 420; H 300 with margins 20 and 40 and HV 8 gives ch 30 and CVH 240.
            ch = CVPR.H - (CVPR.Down_offset + CVPR.Top_offset);
            cvw = CVPR.W - (CVPR.Left_offset + CVPR.Right_offset);
            cvw /= CVPR.WV;
            CVPR.CVW = cvw * CVPR.WV;
            ch /= CVPR.HV;
            CVPR.CVH = ch * CVPR.HV;

            g = Paint_Kuan(g, CVPR.Left_offset + x,
                              CVPR.Top_offset + y,
                              CVPR.CVW, CVPR.CVH,
                              CVPR.GIV_clr);

            Int32 Wcvw;
            Int32 Sx;
            list_view.date_time_str time_str;
            Point p;
            Point p2;
            p = new Point(CVPR.Left_offset + x, CVPR.Top_offset + y);
            p2 = new Point(CVPR.Left_offset + CVPR.CVW + x - 1, CVPR.Top_offset + y);
            // Max_Min must run after CVW and CVH are set, because it reads both.
            CVPR = Max_Min(CVPR);
            tep = 0;
            while (tep < CVPR.MAX_H.Length)
            {
                Wcvw = CVPR.CVW;
                // Only the filled part of the buffer is scaled.
                if (Wcvw > CVPR.CV_RUN_JI)
                {
                    Wcvw = (Int32)CVPR.CV_RUN_JI;
                }
                for (Sx = 0; Sx < Wcvw; Sx++)
                {
                    if ((CVPR.config & Zoor_EN) != 0)
                    {
                        // Heights run from 0 to CVH - 3 so the trace stays inside the border. With
                        // CVH 240, a sample at MIN_L maps to 0 and one at MAX_H maps to 237.
                        CVPR.CV_shu_dis[tep, Sx] = moxin(CVPR.CVH - 3, 0,
                                             CVPR.MAX_H[tep], CVPR.MIN_L[tep],
                                             CVPR.CV_shu[tep, Sx]);
                    }
                    else
                    {
                        CVPR.CV_shu_dis[tep, Sx] = moxin(CVPR.CVH - 3, 0,
                                             CVPR.Range_H[tep], CVPR.Range_L[tep],
                                             CVPR.CV_shu[tep, Sx]);
                    }
                }
                if ((CVPR.config & Zoor_EN) != 0)
                {
                    // MAX_CH starts at the top-of-scale value and drops by MAX_CH_VL per division.
                    // For example, MAX_H 840, MIN_L 260 and HV 8 give a step of 72, so the labels
                    // run 840, 768 and so on down to 264 at the bottom.
                    MAX_CH[tep] = CVPR.MAX_H[tep];
                    MAX_CH_VL[tep] = (CVPR.MAX_H[tep] - CVPR.MIN_L[tep]) / CVPR.HV;
                }
                else
                {
                    MAX_CH[tep] = CVPR.Range_H[tep];
                    MAX_CH_VL[tep] = (CVPR.Range_H[tep] - CVPR.Range_L[tep]) / CVPR.HV;
                }
                tep++;
            }
            
            // 水平
            Function function1 = new Function();
            // Each pass first moves p down to p2's row and draws one grid line, so the first line
            // drawn is the top row. Channel 0 is labelled on the left and channel 1 at 48 pixels
            // in from the right edge of the control.
            for (h = 0; h < CVPR.HV; h++)
            {
                p.Y = p2.Y;                
                g.DrawLine(CVPR.GIV_clr, p, p2);
                if (CVPR.chanals > 0)
                {
                    tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, CVPR.dip[0]);
                    g.DrawString(tep_STR, 
                                        new Font("宋体", 9), 
                                        CVPR.Font_clr,
                                        x + 5,
                                        p.Y - 10);
                    MAX_CH[0] -= MAX_CH_VL[0];
                }
                if (CVPR.chanals > 1)
                {
                    tep_STR = function1.shu_to_asc(MAX_CH[1], 99999, CVPR.dip[1]);
                    g.DrawString(tep_STR,
                                        new Font("宋体", 9),
                                        CVPR.Font_clr,
                                        x + CVPR.W - 48,
                                        p.Y - 10);

                    MAX_CH[1] -= MAX_CH_VL[1];
                }                
                p2.Y += ch;                
            }
            // The loop labels only HV rows, so the bottom row's value is written here.
            if (CVPR.chanals > 0)
            {
                tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, CVPR.dip[0]);
                g.DrawString(tep_STR,
                                    new Font("宋体", 9),
                                    CVPR.Font_clr,
                                    x + 5,
                                    p2.Y - 10);
            }
            if (CVPR.chanals > 1)
            {
                tep_STR = function1.shu_to_asc(MAX_CH[1], 99999, CVPR.dip[1]);
                g.DrawString(tep_STR,
                                    new Font("宋体", 9),
                                    CVPR.Font_clr,
                                    x + CVPR.W - 48,
                                    p2.Y - 10);
            }

            // Vertical
            p.X = CVPR.Left_offset + x + CVPR.CVW - 1;
            p.Y = CVPR.Top_offset + y;
            p2.X = CVPR.Left_offset + x + CVPR.CVW - 1;
            p2.Y = CVPR.Top_offset + y + CVPR.CVH - 1;
            
            // Vertical lines start at the right plot edge moved left by GIV_WJ and repeat every
            // GIV_W (80) pixels leftwards; w is the matching label position 30 pixels left of each
            // line.
            w = x + CVPR.Left_offset + CVPR.CVW - 30;
            CVPR.GIV_W = 80;
            cvw = CVPR.GIV_W;
            p2.X -= CVPR.GIV_WJ;
            w -= CVPR.GIV_WJ;
            // The label one spacing right of the first line shows Time_Start plus GIV_AX. The
            // date_L change is undone at once so the loop below starts from Time_Start.
            if (CVPR.chanals > 0)
            {
                CVPR.Time_Start.date_L += CVPR.GIV_AX;
                time_str = tep_ime2.long_to_data(CVPR.Time_Start);
                CVPR.Time_Start.date_L -= CVPR.GIV_AX;
                g.DrawString(tep_ime2.date_to_char(time_str, 15), 
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr, 
                                                        w + cvw, 
                                                        p2.Y + 6);
                g.DrawString(tep_ime2.date_to_char(time_str, 96), 
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr,
                                                        w + cvw, 
                                                        p2.Y + 19);
            }
            // Each line further left is labelled one GIV_AX earlier. Lines at or left of the
            // plot's left edge are not drawn, but their labels still are while the position stays
            // above 0.
            while (p2.X > 0)
            {
                p.X = p2.X;
                if (p2.X > (CVPR.Left_offset + x))
                {
                    g.DrawLine(CVPR.GIV_clr, p, p2);
                }
                if (CVPR.chanals > 0)
                {
                    time_str = tep_ime2.long_to_data(CVPR.Time_Start);
					
                    g.DrawString(tep_ime2.date_to_char(time_str, 15),
                                                            new Font("宋体", 9), 
                                                            CVPR.Font_clr,
                                                            w, 
                                                            p2.Y + 6);
                    g.DrawString(tep_ime2.date_to_char(time_str, 96), 
                                                            new Font("宋体", 9), 
                                                            CVPR.Font_clr,
                                                            w, 
                                                            p2.Y + 19);
                    CVPR.Time_Start.date_L -= CVPR.GIV_AX;
                }
                p2.X -= cvw;
                w -= cvw;
            }
            // One more step back gives the final label, drawn at the last position w reached.
            if (CVPR.chanals > 0)
            {
                CVPR.Time_Start.date_L -= CVPR.GIV_AX;
                time_str = tep_ime2.long_to_data(CVPR.Time_Start);
                g.DrawString(tep_ime2.date_to_char(time_str, 96), 
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr,
                                                        w, 
                                                        p2.Y + 19);
            }

            // Traces start at the right edge, two pixels above the bottom border, and step one
            // pixel left per sample, so column h of CV_shu_dis lands h pixels from the right. The
            // number of samples drawn is capped by CVW - 1 and by CV_RUN_JI, and the pen comes
            // from CV_color by channel index.
            for (tep = 0; tep < CVPR.chanals; tep++)
            {
                ch = y + CVPR.Top_offset + CVPR.CVH - 2;
                p.X = x + CVPR.Left_offset + CVPR.CVW - 1;
                p2.X = x + CVPR.Left_offset + CVPR.CVW - 1;
                p.Y = ch;
                p2.Y = ch;
                t = 1;
                cvw = CVPR.CVW - 1;
                if (CVPR.En[tep])
                {
                    if (cvw > (Int32)CVPR.CV_RUN_JI)
                    {
                        cvw = (Int32)CVPR.CV_RUN_JI;
                    }
                    p.Y = ch - CVPR.CV_shu_dis[tep, 0];
                    for (h = 0; h < cvw; h += t)
                    {
                        p2.X -= t;
                        p2.Y = ch - CVPR.CV_shu_dis[tep, h];
                        g.DrawLine(CV_color[tep], p, p2);
                        p.X -= t;
                        p.Y = p2.Y;
                    }
                }
            }

            return g;
        }
        /*   Picture rule line */
        public Graphics Paint_LGIV(Graphics g, 
                                   Int32 x, Int32 y, 
                                   byte fun, 
                                   CV_str CVPR)
        {
            // Paints the history view of the chart passed in. Samples from index
            // CS_Time_Start.date_L to CS_Time_End.date_L are spread across the plot width, and the
            // cursor and selection band are drawn. The cursor's sample index, value and time are
            // left in Cur_CS2, Cur_val and Cur_data. Only channel 0 gets axis labels, formatted
            // with 1 in place of the per-channel dip value.
            string tep_STR;
            Int32 cvw;
            Int32 h;
            Int32 ch;
            Int32 t;
            Int32 w;
            Int32 tep;
            Int32[] MAX_CH = new Int32[CVPR.MAX_H.Length];
            Int32[] MAX_CH_VL = new Int32[CVPR.MAX_H.Length];
            Int32 h_ab_point, h_ac_point;

            ch = CVPR.H - (CVPR.Down_offset + CVPR.Top_offset);
            cvw = CVPR.W - (CVPR.Left_offset + CVPR.Right_offset);  
            cvw /= CVPR.WV;
            CVPR.CVW = cvw * CVPR.WV;
            // L_CVW is stored because the samples-per-pixel division below reads it.
            L_CVW = CVPR.CVW;
            ch /= CVPR.HV;
            CVPR.CVH = ch * CVPR.HV;

            g = Paint_Kuan(g, CVPR.Left_offset + x, 
                              CVPR.Top_offset + y, 
                              CVPR.CVW, CVPR.CVH, 
                              CVPR.GIV_clr);

            //Cur Cursor horizontal coordinates of each mouse move

            Int32 pp;
            // Cursor column relative to the plot; left of the plot it snaps to 0 and right of it
            // to CVW - 1. The cursor line is drawn only in mode 0 and only while the mouse is
            // inside.
            tep = CVPR.Cur-CVPR.Left_offset;
            if (tep >= 0)  
            {
                if (tep < CVPR.CVW)  
                {
                    Cur_CS = tep;//Cursor（0 - (CVW-1)）
                    Point p;
                    p = new Point(CVPR.Left_offset + x + tep, CVPR.Top_offset + y);
                    Point p2;
                    p2 = new Point(CVPR.Left_offset + x + tep, CVPR.Top_offset + y + CVPR.CVH - 1);
                    if (Cur_Mode == 0)
                    {
                        g.DrawLine(CV_color[1], p, p2);
                    }
                    // In mode 3 the drag distance since the previous paint is recorded before the
                    // stored column is overwritten.
                    if (Cur_Mode == 3)
                        Cur_Move_X_CA = Cur_Move_X_M - Cur_CS;
                    Cur_Move_X_M = Cur_CS;
                }
                else {
                    Cur_CS = CVPR.CVW - 1;
                    Cur_CS2 = CVPR.CVW - 1;
                }
            }
            else 
            {
                Cur_CS = 0;
                Cur_CS2 = 0;
            }

            Int32 Wcvw;
            Int32 Sx;
            list_view.date_time_str time_str;
            Point p1;
            Point p2k;


            p1 = new Point(CVPR.Left_offset + x, CVPR.Top_offset + y);
            p2k = new Point(CVPR.Left_offset + CVPR.CVW + x - 1, CVPR.Top_offset + y);

            CVPR = Max_Min(CVPR);
            if (CVPR.chanals > 0)
            {
                MAX_CH_VL[0] = 1000 / CVPR.HV;
                MAX_CH[0] = 1000;
            }
            // The window ends are sample indices held in date_L, and both are clamped to the last
            // stored sample.
            h_ab_point = (Int32)CVPR.CS_Time_Start.date_L;
            h_ac_point = (Int32)CVPR.CS_Time_End.date_L;  

            //There How much data point
            if (h_ab_point >= CVPR.Point_s)
                h_ab_point = CVPR.Point_s - 1;
            if (h_ac_point >= CVPR.Point_s)
                h_ac_point = CVPR.Point_s - 1;

            //Calculate the number of data points on the screen
            L_CVW_Point = (h_ac_point - h_ab_point)/L_CVW;
            if (L_CVW_Point == 0)
                L_CVW_Point = 1;
            for (tep = 0; tep < CVPR.chanals; tep++)
            {
                Wcvw = CVPR.CVW;

                if (Cur_CS >= 0)  //Cursor inside       
                {
                    // Maps the cursor column onto the window's sample range, with column CVW - 1
                    // landing on the last sample. For example, window 1000 to 5200, CVW 420 and
                    // cursor column 209 give 1000 + 4200*209/419 = 3094.
                    pp = moxin(h_ac_point, h_ab_point, Wcvw - 1, 0, Cur_CS);
                    Cur_CS2 =  pp;
                    if (pp < 0) pp = 0;
                    Cur_val[tep] = CVPR.CV_shu[tep, pp];
                }
                    
                // Each pixel column shows the single sample that moxin maps it to, so when several
                // samples share a column only that one is drawn. Heights below 0 are raised to 0.
                for (Sx = 0; Sx < Wcvw; Sx++)
                {
                    if ((CVPR.config & Zoor_EN) != 0)
                    {
                        pp = moxin(h_ac_point, h_ab_point, Wcvw, 0, Sx);
                        if (pp < 0) pp = 0;
                        CVPR.CV_shu_dis[tep, Sx] = moxin(CVPR.CVH - 3, 0,
                                                   CVPR.MAX_H[tep], CVPR.MIN_L[tep],
                                                   CVPR.CV_shu[tep, pp]);
                        if (CVPR.CV_shu_dis[tep, Sx] < 0) CVPR.CV_shu_dis[tep, Sx] = 0;
                    }
                    else
                    {
                        pp = moxin(h_ac_point, h_ab_point, Wcvw, 0, Sx);
                        if (pp < 0) pp = 0;
                        CVPR.CV_shu_dis[tep, Sx] = moxin(CVPR.CVH - 3, 0,
                                                   CVPR.Range_H[tep], CVPR.Range_L[tep],
                                                   CVPR.CV_shu[tep, pp]);
                        if (CVPR.CV_shu_dis[tep, Sx] < 0) CVPR.CV_shu_dis[tep, Sx] = 0;
                    }
                }

                if (CVPR.chanals > 0)
                {
                    if ((CVPR.config & Zoor_EN) != 0)
                    {
                        MAX_CH[tep] = CVPR.MAX_H[tep];
                        MAX_CH_VL[tep] = (CVPR.MAX_H[tep] - CVPR.MIN_L[tep]) / CVPR.HV;
                    }
                    else
                    {
                        MAX_CH[tep] = CVPR.Range_H[tep];
                        MAX_CH_VL[tep] = 1000 / CVPR.HV;
                    }
                }
            }
            // 水平
            Function function1 = new Function();
            // Same horizontal grid as the rolling view, with labels for channel 0 only.
            for (h = 0; h < CVPR.HV; h++)
            {
                p1.Y = p2k.Y;
                g.DrawLine(CVPR.GIV_clr, p1, p2k);
                if (CVPR.chanals > 0)
                {
                    tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, 1);
                    g.DrawString(tep_STR, 
                                        new Font("宋体", 9), 
                                        CVPR.Font_clr,
                                        x + 5,
                                        p1.Y - 10);
                    MAX_CH[0] -= MAX_CH_VL[0];
                }
                p2k.Y += ch;
            }
            if (CVPR.chanals > 0)
            {
                tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, 1);
                g.DrawString(tep_STR,
                                    new Font("宋体", 9),
                                    CVPR.Font_clr,
                                    x + 5,
                                    p2k.Y - 10);
            }

            // Vertical
            p1.X = CVPR.Left_offset + x;
            p1.Y = CVPR.Top_offset + y;
            p2k.X = p1.X;
            p2k.Y = CVPR.Top_offset + y + CVPR.CVH - 1;
            
            list_view tep_ime3 = new list_view();

            // Vertical lines here start at the left plot edge and step right by one division,
            // since cvw still holds the per-division width. Each label sits 30 pixels left of its
            // line.
            w = p2k.X - 30;
            list_view.long_time_scr time_scr;
            list_view.long_time_scr time_scr2;
            list_view.long_time_scr time_step = new list_view.long_time_scr();
            time_scr = CVPR.CS_Time_Start;
            time_scr2 = CVPR.CS_Time_End;
            // Turns the window's first and last sample indices into times. The index is multiplied
            // by time_interval, split by MS_bei into whole date_L units and a remainder in ms,
            // then added to Time_Start.
            time_scr.date_L *= CVPR.time_interval;
            time_scr.ms = time_scr.date_L % CVPR.MS_bei;
            time_scr.date_L /= CVPR.MS_bei;

            time_scr2.date_L *= CVPR.time_interval;
            time_scr2.ms = time_scr2.date_L % CVPR.MS_bei; 
            time_scr2.date_L /= CVPR.MS_bei;

            time_scr = tep_ime3.longtime_add(time_scr, CVPR.Time_Start, CVPR.time_interval, CVPR.MS_bei);
            time_scr2 = tep_ime3.longtime_add(time_scr2, CVPR.Time_Start, CVPR.time_interval, CVPR.MS_bei);


            // Cursor time is Time_Start advanced by Cur_CS2 samples: the whole units are added to
            // date_L and the remainder is written to ms.
            if (Cur_CS2 >= 0) //Cursor inside     
            {
                Cur_data = CVPR.Time_Start;
                Int32 ab_time;
                ab_time = (Int32)(Cur_CS2 * CVPR.time_interval);
                Cur_data.date_L += (uint)(ab_time / CVPR.MS_bei);
                Cur_data.ms = (uint)(ab_time % CVPR.MS_bei);
            }    
            time_str = tep_ime3.long_to_data(time_scr);
            // The first label, under the left plot edge, is the window start time.
            if (CVPR.chanals > 0)
            {
                g.DrawString(tep_ime3.date_to_char(time_str, 15),
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr, 
                                                        w, 
                                                        p2k.Y + 6);
                g.DrawString(tep_ime3.date_to_char(time_str, 96), 
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr,
                                                        w, 
                                                        p2k.Y + 19);
            }

            // A and B are the window ends counted in 1/MS_bei units, and C is one division's share
            // of the difference. For example, a 12-unit window with MS_bei 1000 and WV 10 gives C
            // = 1200, a step of 1 unit and 200 ms. time_scr is then advanced one step so the
            // loop's first label is the time at the first interior line.
            UInt64 A;
            UInt64 B;
            UInt64 C;
            A = time_scr.date_L;
            A *= CVPR.MS_bei;
            A += time_scr.ms;

            B = time_scr2.date_L;
            B *= CVPR.MS_bei;
            B += time_scr2.ms;
            C = B - A;
            C /= (UInt64)CVPR.WV;
            time_step.date_L = (uint)(C / CVPR.MS_bei);
            time_step.ms = (uint)(C % CVPR.MS_bei);
            time_scr = tep_ime3.longtime_add(time_scr, time_step, CVPR.time_interval, CVPR.MS_bei);  

  
            // The last division's label is skipped inside the loop because the exact window end
            // time is drawn after it.
            for (h = 0; h < CVPR.WV; h++)
            {
                p1.X = p2k.X;
                if (p2k.X > (CVPR.Left_offset + x))
                {
                    g.DrawLine(CVPR.GIV_clr, p1, p2k);
                }                   
                p2k.X += cvw;
                w += cvw;
                time_str = tep_ime3.long_to_data(time_scr);
                if (CVPR.chanals > 0)
                {
                    if(!(h == CVPR.WV - 1)) { 
					    g.DrawString(tep_ime3.date_to_char(time_str, 15),
                                                            new Font("宋体", 9), 
                                                            CVPR.Font_clr, 
                                                            w, 
                                                            p2k.Y + 6);
                        g.DrawString(tep_ime3.date_to_char(time_str, 96), 
                                                            new Font("宋体", 9), 
                                                            CVPR.Font_clr,
                                                            w, 
                                                            p2k.Y + 19);
					
					    time_scr = tep_ime3.longtime_add(time_scr, time_step, CVPR.time_interval, CVPR.MS_bei);
					}
                }
            }
            if (CVPR.chanals > 0)
            {
                time_str = tep_ime3.long_to_data(time_scr2);
                g.DrawString(tep_ime3.date_to_char(time_str, 15),
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr, 
                                                        w, 
                                                        p2k.Y + 6);
                g.DrawString(tep_ime3.date_to_char(time_str, 96), 
                                                        new Font("宋体", 9), 
                                                        CVPR.Font_clr,
                                                        w, 
                                                        p2k.Y + 19);
            }


            // Traces run left to right as steps: first a vertical segment to the new height at the
            // current column, then a one-pixel horizontal segment at that height.
            for (tep = 0; tep < CVPR.chanals; tep++)
            {
                ch = y + CVPR.Top_offset + CVPR.CVH - 2;
                p1.X = x + CVPR.Left_offset;
                p2k.X = x + CVPR.Left_offset;
                p1.Y = ch;
                p2k.Y = ch;
                t = 1;
                cvw = CVPR.CVW - 1;

                p1.Y = ch - CVPR.CV_shu_dis[tep, 0];
                if (CVPR.En[tep])
                {
                    for (h = 0; h < cvw; h += t)
                    {
                        p2k.Y = ch - CVPR.CV_shu_dis[tep, h];
                        g.DrawLine(CV_color[tep], p1, p2k);
                        p2k.X += t;
                        p1.Y = p2k.Y;
                        g.DrawLine(CV_color[tep], p1, p2k);
                        p1.X += t;
                    }
                }
            }
            // Selection band between Cur_Start and Cur_End in blue at alpha 100 of 255, drawn with
            // a positive width whichever end is larger.
            if (Cur_Mode == 1 || Cur_Mode == 2)
            {
                p1.X = x + CVPR.Left_offset;
                p2k.X = x + CVPR.Left_offset;
                p1.Y = y + CVPR.Top_offset + CVPR.CVH - 2;
                p2k.Y = y + CVPR.Top_offset;
                if (Cur_End > Cur_Start)
                {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(100, Color.Blue)),
                                            p1.X + Cur_Start, p2k.Y, Cur_End - Cur_Start, CVPR.CVH);
                }
                else
                {
                    g.FillRectangle(new SolidBrush(Color.FromArgb(100, Color.Blue)),
                                            p1.X + Cur_End, p2k.Y, Cur_Start - Cur_End, CVPR.CVH);
                }
            }
    
            return g;
        }

        /*   Picture rule line */
        public Graphics Paint_LGIV(Graphics g,
                                   Int32 x, Int32 y,
                                   byte fun)
        {
            // Paints the history view of L_CVs in place, so CVW, CVH, CV_shu_dis and, with Zoor_EN
            // set, MAX_H and MIN_L persist after the call. On top of the other overload's steps it
            // draws a frame round the whole control and scales to the visible window's extremes
            // through Max_Min_S. It also labels the first two channels only when enabled, adds a
            // selection length label and a legend, and fills Cur_data_Start, Cur_data_End, log_len
            // and Point_len. It draws nothing until MAX_H has been allocated.
            if (L_CVs.MAX_H == null)
                return g;
            string tep_STR;
            string tep_STR2;
            Int32 cvw;
            Int32 Wcvw;
            Int32 h;
            Int32 ch;
            Int32 t;
            Int32 w;
            Int32 tep, tep2;
            Int32[] MAX_CH = new Int32[L_CVs.MAX_H.Length];
            Int32[] MAX_CH_VL = new Int32[L_CVs.MAX_H.Length];
            Int32 h_ab_point, h_ac_point;
            list_view.long_time_scr time_scr;
            list_view.long_time_scr time_scr2;
            list_view.date_time_str time_str;
            Point p;
            Point p2;
            Int32 pp;



            // Only a UI culture named exactly "en" gets the English point unit; any other name,
            // including a regional one such as "en-US", gets the other text.
            if(System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "en")
                tep_STR2 = "Point";
            else
                tep_STR2 = "点";

            // Frame round the full W by H control, the same shape Paint_Kuan draws.
            p = new Point(x, y);
            p2 = new Point(L_CVs.W + x - 1, y);
            g.DrawLine(L_CVs.GIV_clr, p, p2);
            p.Y = y;
            p.X = L_CVs.W - 1 + x;
            p2.Y = L_CVs.H - 1 + y;
            p2.X = L_CVs.W - 1 + x;
            g.DrawLine(L_CVs.GIV_clr, p, p2);
            p.Y = L_CVs.H - 1 + y;
            p.X = x;
            p2.Y = L_CVs.H - 1 + y;
            p2.X = L_CVs.W - 1 + x;
            g.DrawLine(L_CVs.GIV_clr, p, p2);
            p.Y = y;
            p.X = x;
            p2.Y = L_CVs.H - 1 + y;
            p2.X = x;
            g.DrawLine(L_CVs.GIV_clr, p, p2);



            // Division sizes as in Paint_GIV; L_CVW is kept because the samples-per-pixel division
            // reads it.
            ch = L_CVs.H - (L_CVs.Down_offset + L_CVs.Top_offset);
            cvw = L_CVs.W - (L_CVs.Left_offset + L_CVs.Right_offset);
            cvw /= L_CVs.WV;
            L_CVs.CVW = cvw * L_CVs.WV;
            L_CVW = L_CVs.CVW;
            ch /= L_CVs.HV;
            L_CVs.CVH = ch * L_CVs.HV;

            g = Paint_Kuan(g, L_CVs.Left_offset + x, 
                              L_CVs.Top_offset + y, 
                              L_CVs.CVW, L_CVs.CVH, 
                              L_CVs.GIV_clr);

            // Cur horizontal coordinates of each mouse move
            tep = L_CVs.Cur-L_CVs.Left_offset;
            // Same cursor handling as the other overload: the column is used while inside the
            // plot, and snapped to 0 or CVW - 1 outside it.
            if (tep >= 0)  
            {
                if (tep < L_CVs.CVW)  
                {
                    Cur_CS = tep;//Cursor
                    p = new Point(L_CVs.Left_offset + x + tep, L_CVs.Top_offset + y);
                    p2 = new Point(L_CVs.Left_offset + x + tep, L_CVs.Top_offset + y + L_CVs.CVH - 1);
                    if (Cur_Mode == 0)
                    {
                        g.DrawLine(CV_color[1], p, p2);
                    }
                    if (Cur_Mode == 3)
                        Cur_Move_X_CA = Cur_Move_X_M - Cur_CS;
                    Cur_Move_X_M = Cur_CS;
                }
                else {
                    Cur_CS = L_CVs.CVW - 1;
                    Cur_CS2 = L_CVs.CVW - 1;
                }
            }
            else 
            {
                Cur_CS = 0;
                Cur_CS2 = 0;
            }


            p.X = L_CVs.Left_offset + x;
            p.Y = L_CVs.Top_offset + y;
            p2.X = L_CVs.Left_offset + L_CVs.CVW + x - 1;
            p2.Y = L_CVs.Top_offset + y;
            if (L_CVs.chanals > 0)
            {
                MAX_CH_VL[0] = 1000 / L_CVs.HV;
                MAX_CH[0] = 1000;
            }
            // Window ends are sample indices, clamped to the last stored sample.
            h_ab_point = (Int32)L_CVs.CS_Time_Start.date_L;
            h_ac_point = (Int32)L_CVs.CS_Time_End.date_L;
            //How much data points
            if (h_ab_point >= L_CVs.Point_s)
                h_ab_point = L_CVs.Point_s - 1;
            if (h_ac_point >= L_CVs.Point_s)
                h_ac_point = L_CVs.Point_s - 1;

            L_CVW_Point = (h_ac_point - h_ab_point)/L_CVW;
            if (L_CVW_Point == 0)
                L_CVW_Point = 1;
            // The window's extremes replace MAX_H and MIN_L only when Zoor_EN is set, because that
            // bit is passed as fun. Screen_MAX, Screen_MIN, Average and PS are filled either way.
            Max_Min_S((uint)h_ab_point, (uint)h_ac_point, (byte)(L_CVs.config & Curve.Zoor_EN));
            for (tep2 = 0; tep2 < L_CVs.chanals; tep2++)
            {
                Wcvw = L_CVs.CVW;
                if (Cur_CS >= 0)  //Cursor inside
                {
                    // Cursor column mapped to a sample index as in the other overload, with the
                    // last column landing on the last sample.
                    pp = moxin(h_ac_point, h_ab_point, Wcvw - 1, 0, Cur_CS);
                    Cur_CS2 = pp;
                    if (pp < 0) pp = 0;
                    Cur_val[tep2] = L_CVs.CV_shu[tep2, pp];
                }
                    
                for (tep = 0; tep < Wcvw; tep++)
                {
                    if ((L_CVs.config & Curve.Zoor_EN) != 0)
                    {
                        pp = moxin(h_ac_point, h_ab_point, Wcvw, 0, tep);
                        if (pp < 0) pp = 0;
                        L_CVs.CV_shu_dis[tep2, tep] = moxin(L_CVs.CVH - 3, 0,
                                                   L_CVs.MAX_H[tep2], L_CVs.MIN_L[tep2],
                                                   L_CVs.CV_shu[tep2, pp]);     
                        if (L_CVs.CV_shu_dis[tep2, tep] < 0) L_CVs.CV_shu_dis[tep2, tep] = 0;
                    }
                    else
                    {
                        pp = moxin(h_ac_point, h_ab_point, Wcvw, 0, tep);
                        if (pp < 0) pp = 0;
                        L_CVs.CV_shu_dis[tep2, tep] = moxin(L_CVs.CVH - 3, 0,
                                                   L_CVs.Range_H[tep2], L_CVs.Range_L[tep2],
                                                   L_CVs.CV_shu[tep2, pp]);
                        if (L_CVs.CV_shu_dis[tep2, tep] < 0) L_CVs.CV_shu_dis[tep2, tep] = 0;
                    }

                }

                // Label start value and step per division for this channel, taken from whichever
                // scale is in use.
                if (L_CVs.chanals > 0)
                {
                    if ((L_CVs.config & Zoor_EN) != 0)
                    {
                        MAX_CH[tep2] = L_CVs.MAX_H[tep2];
                        MAX_CH_VL[tep2] = (L_CVs.MAX_H[tep2] - L_CVs.MIN_L[tep2]) / L_CVs.HV;
                    }
                    else
                    {
                        MAX_CH[tep2] = L_CVs.Range_H[tep2];
                        MAX_CH_VL[tep2] = (L_CVs.Range_H[tep2] - L_CVs.Range_L[tep2]) / L_CVs.HV;
                    }
                }
            }
            // 水平
            Function function1 = new Function();
            // Horizontal grid lines. For a disabled channel no label is drawn and its MAX_CH is
            // not stepped.
            for (h = 0; h < L_CVs.HV; h++)
            {
                p.Y = p2.Y;
                g.DrawLine(L_CVs.GIV_clr, p, p2);
                if (L_CVs.chanals > 0)
                {
                    if (L_CVs.En[0])
                    {
                        tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, L_CVs.dip[0]);
                        g.DrawString(tep_STR,
                                            new Font("宋体", 9),
                                            L_CVs.Font_clr,
                                            x + 8,
                                            p.Y - 10);
                        
                        MAX_CH[0] -= MAX_CH_VL[0];
                    }
                }
                if (L_CVs.chanals > 1)
                {
                    if (L_CVs.En[1])
                    {
                        tep_STR = function1.shu_to_asc(MAX_CH[1], 99999, L_CVs.dip[1]);
                        g.DrawString(tep_STR,
                                            new Font("宋体", 9),
                                            L_CVs.Font_clr,
                                            x + L_CVs.W - 48,
                                            p.Y - 10);
                        MAX_CH[1] -= MAX_CH_VL[1];
                    }
                }
                
                p2.Y += ch;
                
            }

            // Labels for the bottom row.
            if (L_CVs.chanals > 0)
            {
                if (L_CVs.En[0])
                {
                    tep_STR = function1.shu_to_asc(MAX_CH[0], 99999, L_CVs.dip[0]);
                    g.DrawString(tep_STR,
                                        new Font("宋体", 9),
                                        L_CVs.Font_clr,
                                        x + 5,
                                        p2.Y - 10);
                }
            }
            if (L_CVs.chanals > 1)
            {
                if (L_CVs.En[1])
                {
                    tep_STR = function1.shu_to_asc(MAX_CH[1], 99999, L_CVs.dip[1]);
                    g.DrawString(tep_STR,
                                        new Font("宋体", 9),
                                        L_CVs.Font_clr,
                                        x + L_CVs.W - 48,
                                        p2.Y - 10);
                }
            }

            // 垂直

            p.X = L_CVs.Left_offset + x;
            p.Y = L_CVs.Top_offset + y;
            p2.X = p.X;
            p2.Y = L_CVs.Top_offset + y + L_CVs.CVH - 1;
            
 
            list_view tep_ime3 = new list_view();

            // Labels sit 30 pixels left of each vertical line; the first is under the left plot
            // edge.
            w = p2.X - 30;
            list_view.long_time_scr time_step = new list_view.long_time_scr();
            // Window ends converted to times as in the other overload; they are also saved in
            // Cur_data_Start and Cur_data_End.
            time_scr = L_CVs.CS_Time_Start;
            time_scr2 = L_CVs.CS_Time_End;
            time_scr.date_L *= L_CVs.time_interval;
            time_scr.ms = time_scr.date_L % L_CVs.MS_bei;
            time_scr.date_L /= L_CVs.MS_bei;

            time_scr2.date_L *= L_CVs.time_interval;
            time_scr2.ms = time_scr2.date_L % L_CVs.MS_bei; 
            time_scr2.date_L /= L_CVs.MS_bei;

            time_scr = tep_ime3.longtime_add(time_scr, L_CVs.Time_Start, L_CVs.time_interval, L_CVs.MS_bei);
            time_scr2 = tep_ime3.longtime_add(time_scr2, L_CVs.Time_Start, L_CVs.time_interval, L_CVs.MS_bei);
            Cur_data_Start = time_scr;
            Cur_data_End = time_scr2;


            // Cursor time: Time_Start advanced by Cur_CS2 samples, with the whole units added to
            // date_L and the remainder written to ms.
            if (Cur_CS2 >= 0) //Cursor inside
            {
                Cur_data = L_CVs.Time_Start;
                Int32 ab_time;
                ab_time = (Int32)( Cur_CS2 * L_CVs.time_interval);
                Cur_data.date_L += (uint)(ab_time / L_CVs.MS_bei);
                Cur_data.ms = (uint)(ab_time % L_CVs.MS_bei);
            }    

            //calculate the difference in time   

            UInt64 A;
            // One division's time step, worked out as in the other overload, after which time_scr
            // is moved to the first interior line.
            UInt64 B;
            UInt64 C;
            A = time_scr.date_L;
            A *= L_CVs.MS_bei;
            A += time_scr.ms;

            B = time_scr2.date_L;
            B *= L_CVs.MS_bei;
            B += time_scr2.ms;
            C = B - A;
            C /= (UInt64)L_CVs.WV;
            time_step.date_L = (uint)(C / L_CVs.MS_bei);
            time_step.ms = (uint)(C % L_CVs.MS_bei);
            time_scr = tep_ime3.longtime_add(time_scr, time_step, L_CVs.time_interval, L_CVs.MS_bei);  

            // Vertical
            for (h = 0; h < L_CVs.WV; h++)
            {
                // Lines step right by one division. The last division's label is skipped because
                // the exact end time is drawn after the loop.
                p.X = p2.X;
                if (p2.X > (L_CVs.Left_offset + x))
                {
                    g.DrawLine(L_CVs.GIV_clr, p, p2);
                }                   
                p2.X += cvw;
                w += cvw;
                time_str = tep_ime3.long_to_data(time_scr);
                if (L_CVs.chanals > 0)
                {
                    if (!(h == L_CVs.WV - 1))
                    {
                        g.DrawString(tep_ime3.date_to_char(time_str, 15),
                                                                new Font("宋体", 9),
                                                                L_CVs.Font_clr,
                                                                w,
                                                                p2.Y + 6);
                        g.DrawString(tep_ime3.date_to_char(time_str, 96),
                                                                new Font("宋体", 9),
                                                                L_CVs.Font_clr,
                                                                w,
                                                                p2.Y + 19);
                        time_scr = tep_ime3.longtime_add(time_scr, time_step, L_CVs.time_interval, L_CVs.MS_bei);
                    }
                } 
            }
            // The right-edge label shows the window end time.
            if (L_CVs.chanals > 0)
            {
                time_str = tep_ime3.long_to_data(time_scr2);
                g.DrawString(tep_ime3.date_to_char(time_str, 15), 
                                                        new Font("宋体", 9), 
                                                        L_CVs.Font_clr, 
                                                        w, 
                                                        p2.Y + 6);
                g.DrawString(tep_ime3.date_to_char(time_str, 96), 
                                                        new Font("宋体", 9), 
                                                        L_CVs.Font_clr,
                                                        w, 
                                                        p2.Y + 19);
            }



            // Staircase traces from the left edge, as in the other overload.
            for (tep = 0; tep < L_CVs.chanals; tep++)
            {
                ch = y + L_CVs.Top_offset + L_CVs.CVH - 2;
                p.X = x + L_CVs.Left_offset;
                p2.X = x + L_CVs.Left_offset;
                p.Y = ch;
                p2.Y = ch;
                t = 1;
                cvw = L_CVs.CVW - 1;
                p.Y = ch - L_CVs.CV_shu_dis[tep, 0];
                if (L_CVs.En[tep])
                {
                    for (h = 0; h < cvw; h += t)
                    {
                        p2.Y = ch - L_CVs.CV_shu_dis[tep, h];
                        g.DrawLine(CV_color[tep], p, p2);
                        p2.X += t;
                        p.Y = p2.Y;
                        g.DrawLine(CV_color[tep], p, p2);
                        p.X += t;
                    }
                }
            }
            
            // With a selection, its length is shown as a time and as a point count, using
            // Cur_Start2 and Cur_End2, above the plot at the Cur_End column and next to a
            // translucent blue band.
            if (Cur_Mode == 1 || Cur_Mode == 2)
            {
                    p.X = x + L_CVs.Left_offset;
                    p2.X = x + L_CVs.Left_offset;
                    p.Y = y + L_CVs.Top_offset + L_CVs.CVH - 2;
                    p2.Y = y + L_CVs.Top_offset;
                    string tep_STR3;
                    if (Cur_End > Cur_Start)
                    {
                        // long_to_time turns the point count into a duration using time_interval
                        // and MS_bei; the count and the unit word follow after two spaces.
                        tep_STR3 = tep_ime3.long_to_time((uint)(Cur_End2 - Cur_Start2), L_CVs.time_interval, L_CVs.MS_bei)+
                                    "  " + System.Convert.ToString(Cur_End2 - Cur_Start2)+
                                    tep_STR2;
                        // DirectionRightToLeft lays the text out right to left from the Cur_End
                        // column, which is the band's right end in this branch.
                        System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat(StringFormatFlags.DirectionRightToLeft);
                        g.DrawString(tep_STR3,
                                                new Font("宋体", 9),
                                                L_CVs.Font_clr,
                                                p.X + Cur_End,
                                                p2.Y - 12, stringFormat);
                                                
                        g.FillRectangle(new SolidBrush(Color.FromArgb(100, Color.Blue)),
                                            p.X + Cur_Start, p2.Y, Cur_End - Cur_Start, L_CVs.CVH);
                    }
                    else
                    {
                        tep_STR3 = tep_ime3.long_to_time((uint)(Cur_Start2 - Cur_End2), L_CVs.time_interval, L_CVs.MS_bei) +
                                    "  " + System.Convert.ToString(Cur_Start2 - Cur_End2) +
                                    tep_STR2;
                        g.DrawString(tep_STR3,
                                                new Font("宋体", 9),
                                                L_CVs.Font_clr,
                                                p.X + Cur_End,
                                                p2.Y - 12);
                        g.FillRectangle(new SolidBrush(Color.FromArgb(100, Color.Blue)),
                                            p.X + Cur_End, p2.Y, Cur_Start - Cur_End, L_CVs.CVH);
                    }
            }

            // Legend in the top margin: each enabled channel's name, then a 30-pixel line, 5
            // pixels thick, in its C_color. Each entry takes 80 pixels.
            Int32 xx, yy;
            xx = L_CVs.Left_offset + x;
            yy = L_CVs.Top_offset / 2 - 5 + y;
            for (tep2 = 0; tep2 < L_CVs.chanals; tep2++)
            {
                if (L_CVs.En[tep2])
                {
                    g.DrawString(L_CVs.name[tep2], 
                                                    new Font("宋体", 9), 
                                                    L_CVs.Font_clr,
                                                    xx, 
                                                    yy);
                    xx += 30;
                    p.X = xx;
                    p2.X = xx + 30;
                    p.Y = yy + 5;
                    p2.Y = yy + 5;
                    CV_color_s = new Pen(C_color[tep2], 5);
                    g.DrawLine(CV_color_s, p, p2);
                    xx += 50;
                }
            }

            // Window length as a duration and as a count of PS points.
            log_len = tep_ime3.long_to_time((uint)PS, L_CVs.time_interval, L_CVs.MS_bei)+"  ";
            Point_len = System.Convert.ToString(PS) + tep_STR2;
            tep_ime3.time_start = L_CVs.Time_Start.date_L;
            tep_ime3.time_interval = L_CVs.time_interval;
            tep_ime3.MS_bei = L_CVs.MS_bei;
            return g;
        }


       /* Horizontal Rolling
        */
        public struct hScroll_scr
        {
            /// <summary>
            /// Two-handle horizontal scroll bar. L_x and R_x are the left edges of the left and
            /// right handles, each H_w pixels wide, measured from Loffset. W is the usable width,
            /// and the right handle stops at W - H_w.
            /// </summary>
            public Int32 W;          // Overall wide 
            public Int32 H;
            /// <summary>
            /// Distance between the handles, taken at the start of a drag.
            /// </summary>
            public Int32 C_W;
            public Int32 H_w;        //  Roller width
            /// <summary>
            /// X_IN is the raw mouse X; X_IN2 is the grab offset inside the part that was hit.
            /// </summary>
            public Int32 X_IN;
            public Int32 X_IN2;
            public Int32 R_x;
            public Int32 L_x;
            /// <summary>
            /// Part hit by the last press: 1 is the right handle, 2 the left handle, 3 the span
            /// between them, 4 left of the left handle, and 5 right of the right handle.
            /// </summary>
            public Int32 X_CS;
            public Int32 offset;
            public Int32 Set_max;
            public Int32 Loffset;
            public Int32 Roffset;
            /// <summary>
            /// Handle positions as parts of 10000 of W, used to keep them proportional when the
            /// width changes.
            /// </summary>
            public Int32 R_x_10000;
            public Int32 L_x_10000;
        }
        /// <summary>
        /// Puts the right handle at the far right and the left handle at 0, so the whole range is
        /// selected.
        /// </summary>
        public hScroll_scr ini_shcorll(hScroll_scr HCtep)
        {
            HCtep.R_x = HCtep.W - HCtep.H_w;
            HCtep.L_x = 0;
            return (HCtep);

        }
        /// <summary>
        /// Rescales both handles to a new width by way of parts of 10000. For example, W 400 and
        /// R_x 380 give 9500; a new width of 600 with offsets 20 and 20 leaves 560, so R_x becomes
        /// 532. W itself is not changed here.
        /// </summary>
        public hScroll_scr SRTSizeChanged(hScroll_scr HCtep,
                                          Int32 W_new)
        {
            HCtep.R_x_10000 = moxin(10000, 0, HCtep.W, 0, HCtep.R_x);
            HCtep.L_x_10000 = moxin(10000, 0, HCtep.W, 0, HCtep.L_x);
            W_new -= (HCtep.Loffset + HCtep.Roffset);
            HCtep.R_x = moxin(W_new, 0, 10000, 0, HCtep.R_x_10000);
            HCtep.L_x = moxin(W_new, 0, 10000, 0, HCtep.L_x_10000);
            return (HCtep);
        }
        /// <summary>
        /// Hit-tests a press at X_IN and sets X_CS and X_IN2. The tests use strict comparisons, so
        /// a press exactly on an edge leaves X_CS unchanged. Codes 4 and 5 are set only while that
        /// side's handle can still move.
        /// </summary>
        public hScroll_scr SRT_HC_X(hScroll_scr HCtep)
        {
            Int32 tep;
            tep = HCtep.X_IN - HCtep.Loffset;
            if (tep < (HCtep.R_x + HCtep.H_w)  && tep > HCtep.R_x)
            {
                HCtep.X_CS = 1;
                HCtep.X_IN2 = tep - HCtep.R_x;
            }
            if (tep < (HCtep.L_x + HCtep.H_w) && tep > HCtep.L_x)
            {
                HCtep.X_CS = 2;
                HCtep.X_IN2 = tep - HCtep.L_x;
            }
            if (tep > (HCtep.L_x + HCtep.H_w) && tep < HCtep.R_x)
            {
                HCtep.X_CS = 3;
                HCtep.X_IN2 = tep - HCtep.L_x;
            }

            if (tep < HCtep.L_x)
            {
                if (HCtep.L_x > 0) {
                    HCtep.X_CS = 4;
                }
                    
            }
            if (tep > (HCtep.R_x + HCtep.H_w))
            {
                if (HCtep.R_x < (HCtep.W - HCtep.H_w))
                { 
                    HCtep.X_CS = 5;
                }
            }
             return (HCtep);
        }
        /// <summary>
        /// Applies a drag at X_IN to the part in X_CS, then clamps, with H_w fixed at 20.
        /// Afterwards L_x is at least 0, R_x is at most W - H_w, and the handles are at least 2*H_w
        /// apart. For example, with W 400, a right-handle drag to 500 ends at 380; a left-handle
        /// drag to 370 with R_x at 380 ends at 340.
        /// </summary>
        public hScroll_scr SRT_HC(hScroll_scr HCtep)
        {
            Int32 tep;
            HCtep.H_w = 20;
            tep = HCtep.X_IN - HCtep.Loffset;
            HCtep.C_W = HCtep.R_x - HCtep.L_x;
            if (HCtep.X_CS == 1)
            {
                HCtep.R_x = tep;
                if (!(HCtep.R_x > (HCtep.L_x + HCtep.H_w * 2)))
                { 
                    HCtep.R_x = HCtep.L_x + HCtep.H_w * 2;
                }
                if (HCtep.R_x > (HCtep.W - HCtep.H_w))
                {
                    HCtep.R_x = HCtep.W - HCtep.H_w;
                }
            }
            if (HCtep.X_CS == 2)
            {
                HCtep.L_x = tep;
            }
            // A drag on the span moves both handles and keeps the distance C_W measured before the
            // move, with L_x set to the mouse position.
            if (HCtep.X_CS == 3)
            {
                HCtep.L_x = tep;
                HCtep.R_x = HCtep.L_x + HCtep.C_W;
                if (HCtep.L_x < 0)
                {
                    HCtep.L_x = 0;
                    HCtep.R_x = HCtep.L_x + HCtep.C_W;
                }
                if (HCtep.R_x > (HCtep.W - HCtep.H_w))
                {
                    // If a body drag would push past the right end, the right edge is pinned and
                    // the left handle is set the thumb span before it. The width is kept.
                    HCtep.R_x = HCtep.W - HCtep.H_w;
                    HCtep.L_x = HCtep.R_x - HCtep.C_W;
                }
            }
            // Codes 4 and 5 move nothing; only the limits apply.
            if (HCtep.X_CS == 5)
            {
                
                if (HCtep.L_x < 0)
                    HCtep.L_x = 0;
                if (HCtep.R_x > (HCtep.W - HCtep.H_w))
                {
                    HCtep.R_x = HCtep.W - HCtep.H_w;
                }
            }
            if (HCtep.L_x < 0)
                HCtep.L_x = 0;
            if (HCtep.L_x > (HCtep.R_x - HCtep.H_w * 2))
            { 
                HCtep.L_x = HCtep.R_x - HCtep.H_w * 2;
            }
            if (HCtep.R_x < (HCtep.L_x + HCtep.H_w * 2))
            { 
                HCtep.R_x = HCtep.L_x + HCtep.H_w * 2;
            }
            if (HCtep.R_x > (HCtep.W - HCtep.H_w))
            {
                HCtep.R_x = HCtep.W - HCtep.H_w;
            }
            // R_x can only be negative here when W is less than H_w, and then both handles are
            // reset to the start.
            if (HCtep.R_x < 0)
            {
                HCtep.R_x = HCtep.H_w * 2;
                HCtep.L_x = 0;
            }
            return (HCtep);
        }
        /// <summary>
        /// Draws the left handle, the body and the right handle as outlines 2 pixels from the top,
        /// shifted by Loffset. The body starts right after the left handle and is R_x - L_x wide.
        /// </summary>
        public Graphics Paint_hScroll(Graphics g,
                                      hScroll_scr HCtep)
        {
            HCtep.R_x_10000 = moxin(10000, 0, HCtep.W, 0, HCtep.R_x);
            HCtep.L_x_10000 = moxin(10000, 0, HCtep.W, 0, HCtep.L_x);
            Int32 offset;
            offset = HCtep.R_x - HCtep.L_x;

            g.DrawRectangle(CV_color[4],
                            HCtep.L_x + HCtep.Loffset,
                            2,
                            HCtep.H_w,
                            HCtep.H_w);

            g.DrawRectangle(CV_color[5],
                            HCtep.L_x + HCtep.H_w + HCtep.Loffset,
                            2,
                            offset, 
                            HCtep.H_w);

            g.DrawRectangle(CV_color[4],
                            HCtep.R_x + HCtep.Loffset,
                            2,
                            HCtep.H_w,
                            HCtep.H_w);
            return g;
        }
        /// <summary>
        /// Trace pens indexed by channel. Index 1 also draws the cursor line and indices 4 and 5
        /// the scroll bar, and with six entries at most six channels can be drawn.
        /// </summary>
        public Pen[] CV_color = { Pens.Black, Pens.Blue, Pens.PaleGoldenrod, Pens.Aqua, Pens.Aqua, Pens.Aqua };
        /// <summary>
        /// Legend colours, indexed by channel, one for each pen in CV_color.
        /// </summary>
        public Color[] C_color = { Color.Black, Color.Blue, Color.PaleGoldenrod, Color.Aqua, Color.Aqua, Color.Aqua };
    }

}
