/*
 * Reads a two-channel data recorder over a Modbus serial master: a linking handshake, live channel
 * values, the stored-record header and the full record history. Each Link_ method stores the
 * master it is given, and Set_Master does the same, so one of them must run before any read. The
 * record header is copied into MR9270S_STR by READ_REC_info, and READ_History then relies on its
 * ch_s and Record_cp. READ_REC_info also fills tep_ime2 and DIP, and READ_History writes the raw
 * history bytes into tep_ime2.data_sbuf.
 */
using Channal_List;
using Modbus.Device;
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static nModbusPC.listView_member;

namespace Mr.Signal
{
	/// <summary>
	/// 记录仪通讯命令到MR927STR结构体;
	/// </summary>
	class MR9270S
	{
		/// <summary>
		/// Scratch values shared by every method: each method sets the slave, address and count it
		/// needs before its own requests, so no value carries over between calls.
		/// </summary>
		byte slaveID;
		ushort startAddress;
		ushort numofPoints=0;
		ModbusSerialMaster M9270_MOD;
		/// <summary>
		/// 文件记录起始通道1
		/// </summary>
		public float input_ch1;
		/// <summary>
		/// 文件记录起始时间2
		/// </summary>
		public float input_ch2;
		/// <summary>
		/// 文件记录时间1
		/// </summary>
		public Int32 input_int1;
		/// <summary>
		/// 文件记录时间2
		/// </summary>
		public Int32 input_int2;
		public byte in_dip1;
		public byte in_dip2;

		/// <summary>
		/// Filled by marshalling registers through UshortToStruct, so the field order and sizes set
		/// both the layout and the number of registers read (Marshal.SizeOf / 2); reordering or
		/// resizing a field changes the read.
		/// </summary>
		public struct MR927STR
		{
			public UInt32 record_offset;//偏移确认量
			public byte mode;          //开始方式
			public byte ch_s;          //通道数量
			public byte ch1_dip;       //通道1拨档
			public byte ch2_dip;       //通道2拨档
			public UInt32 time_Len;    //总记录长度
			public UInt32 time_Len_save;//剩余记录
			public UInt32 REC_int;     //间隔时间
			public UInt32 Record_cp;   //记录容量
			public UInt32 Record_cp_W; //记录词量

			public Int16 Ch1_max;      //通道1最大值
			public Int16 Ch1_min;      //通道1最小值
			public Int16 Ch2_max;      //通道2最大值
			public Int16 Ch2_min;      //通道2最小值

			public list_view.long_time_scr rec_time;   //剩余时间
			public list_view.date_time_str rec_start; //启动时间
			public list_view.date_time_str rec_time_set;//记录时间
			public UInt16 Rec_CS;      //记录状态
			public UInt16 Rec_nuw;     //记录信息
			public UInt16 ver;         //记录版本
			public UInt16 REC_CMD;     //记录命令
		}
		public MR927STR MR9270S_STR;
		public UInt16 REC_Ver;
		public list_view tep_ime2 = new list_view();
		public byte[] DIP = new byte[2];
		public 进度条 value_进度条 = new 进度条();
		/// <summary>
		/// 3.6.07 数据存储信息；
		/// </summary>
		public String[] Rec_msg = new String[20];
		/// <summary>
		/// Fills a marshalled struct from registers. The whole register sequence is written into
		/// the byte buffer in reverse order, then only the first Marshal.SizeOf(type) bytes are
		/// copied. Returns null when the registers hold fewer bytes than the struct.
		/// </summary>
		public static object UshortToStruct(UInt16[] ushorts, Type type)
		{
			int rawsize = Marshal.SizeOf(type);
			Byte[] bytes_buf = new Byte[ushorts.Length * 2];
			int tt = ushorts.Length * 2;
			tt--;
			for (int i = 0; i<ushorts.Length; i++)
			{
				// Example: registers {0x1234, 0x5678} give bytes {0x78, 0x56, 0x34, 0x12}, which a
				// little-endian UInt32 reads as 0x12345678.
				bytes_buf[tt--] = (Byte)(ushorts[i] >> 8);
				bytes_buf[tt--] = (Byte)(ushorts[i]);
			}
			if (rawsize > bytes_buf.Length)
				return null;
			IntPtr buffer = Marshal.AllocHGlobal(rawsize);
			Marshal.Copy(bytes_buf, 0, buffer, rawsize);
			Object ptr = Marshal.PtrToStructure(buffer, type);
			Marshal.FreeHGlobal(buffer);
			return ptr;
		}
		/// <summary>
		/// 3.0.00 设置主机通讯。
		/// </summary>
		/// <param name="x"></param>
		public void Set_Master(ModbusSerialMaster x)
		{
			M9270_MOD = x;
		}
		/// <summary>
		/// 3.4.4 MR9270从机信息读写。
		/// </summary>
		public void READ_REC_info()
		{
			slaveID = 1;
			startAddress = 12500;
			numofPoints = 1;
			UInt16[] values;
			values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
			REC_Ver = values[0];
			// The header block is read only when register 12500 holds a value below 0xc8; any
			// other value leaves MR9270S_STR as it was.
			if (REC_Ver < 0xc8)
			{
				try
				{
					startAddress = 12499;
					int rawsize = Marshal.SizeOf(MR9270S_STR);
					// Example: a 64-byte struct gives 32 registers from 12499. If UshortToStruct
					// returns null, the cast throws, and the empty catch leaves the struct
					// unchanged.
					numofPoints = (ushort)(rawsize / 2);
					values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
					MR9270S_STR = (MR927STR)UshortToStruct(values, typeof(MR927STR));
					if (MR9270S_STR.Rec_nuw > 0)
					{
						list_view.long_time_scr tep_intime = tep_ime2.date_to_long(MR9270S_STR.rec_start);
						tep_ime2.time_start = tep_intime.date_L;
						// The end time is the start time converted to a long count plus
						// time_Len_save, then converted back into a date for the Rec_msg[0] range
						// text.
						tep_intime.date_L = tep_intime.date_L + MR9270S_STR.time_Len_save;
						list_view.date_time_str end_tt;
						end_tt = tep_ime2.long_to_data(tep_intime);
						Rec_msg[0] = tep_ime2.date_to_char(MR9270S_STR.rec_start, 0x6f) + " -> " + tep_ime2.date_to_char(end_tt, 0x6f);
						tep_ime2.time_interval = MR9270S_STR.REC_int;
						// If ch_s is 0 this division throws, and the catch below ends the update
						// part way.
						tep_ime2.DATA_max = MR9270S_STR.Record_cp_W / MR9270S_STR.ch_s / 2;
						tep_ime2.MS_bei = 10;
						tep_ime2.data_type = 0x22;                      //记录的数据类型；
						tep_ime2.chanal_s = MR9270S_STR.ch_s;           //记录工程的通道数量；
						DIP[0] = MR9270S_STR.ch1_dip;
						DIP[1] = MR9270S_STR.ch2_dip;
					}
				}
				catch { }
			}
		}
		/// <summary>
		/// 3.5.4 读取通道数据1；
		/// </summary>
		/// <param name="data_in"></param>
		private void READinput_data(UInt16[] data_in, Int32 offset)
		{
			// Stores each register high byte first, starting at offset. READ_History passes
			// startAddress * 2, so a register's bytes land at twice its address in data_sbuf.
			UInt16 ttt;
			for (ttt = 0; ttt < data_in.Length; ttt++)
			{
				tep_ime2.data_sbuf[offset] = (byte)(data_in[ttt] >> 8); offset++;
				tep_ime2.data_sbuf[offset] = (byte)(data_in[ttt]); offset++;
			}
		}
		/// <summary>
		/// 3.6.2 读取MR9270的历史数据；
		/// </summary>
		public int[,] READ_History()
		{
			UInt16[] values=new UInt16[200];
			// Returns null, after closing the progress window, when there are no channels or
			// Record_cp exceeds 0x20000.
			if (MR9270S_STR.ch_s == 0 || MR9270S_STR.Record_cp > 0x10000 * 2)  //通道数为0或超出寄存器地址范围
			{
				value_进度条.Close();
				return null;
			}
			// Record_cp is counted in bytes. Example: Record_cp 1000 with 2 channels gives 500
			// registers, so 250 samples per channel.
			int[,] get_data=new int[MR9270S_STR.ch_s, MR9270S_STR.Record_cp / 2 / MR9270S_STR.ch_s];
			short value;
			UInt16 blocks = (UInt16)(MR9270S_STR.Record_cp / 200);
			startAddress = 0;
			UInt16 block, i, ch, sample;
			sample = 0;
			// Rounds the block count up, since each block is 100 registers (200 bytes). Example:
			// Record_cp 1050 gives 5 + 1 = 6 blocks.
			if ((MR9270S_STR.Record_cp % 200) != 0) blocks++;
			value_进度条.进度.Maximum = blocks;
			for (block = 0; block < blocks; block++)
			{
				value_进度条.进度.Value = block;
				slaveID = 1;
				numofPoints = 0x64;                              //一次传输100个寄存器
				int exit_err = 0;
				// Each block is tried up to 10 times. A success sets exit_err to 11 to leave the
				// loop, so only exhausted retries reach exactly 10.
				while (exit_err < 10)
				{
					try
					{
						values = M9270_MOD.ReadInputRegisters(slaveID, startAddress, numofPoints);
						READinput_data(values, startAddress * 2);
						exit_err = 11;
					}
					catch
					{
						exit_err++;
					}
				}
				if (exit_err == 10)
				{
					value_进度条.Close();
					return null;
				}
				for (i = 0; i < (numofPoints / MR9270S_STR.ch_s); i++)
				{
					for (ch = 0; ch < MR9270S_STR.ch_s; ch++)
					{
						// Swaps the two bytes of each register. Registers are interleaved channel
						// by channel, so register i * ch_s + ch holds sample i of channel ch.
						value = (short)(values[i * MR9270S_STR.ch_s + ch] >> 8);
						value |= (short)(values[i * MR9270S_STR.ch_s + ch] << 8);
						// The last block can read past Record_cp. This test drops samples beyond
						// the array width while sample keeps counting.
						if (sample < get_data.Length / MR9270S_STR.ch_s) get_data[ch, sample] = value;
					}
					sample++;
				}
				startAddress += numofPoints;
			}
			value_进度条.Close();
			return get_data;
		}
		/// <summary>
		/// 3.5.2 读取回显数据；
		/// </summary>
		public void READ_signal()
		{
			UInt16[] values;
			byte[] tt_m = new byte[4];
			slaveID = 1;
			startAddress = 30;
			numofPoints = 2;

			try
			{
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				// Register 30 is the high word and 31 the low word. They are placed so that
				// BitConverter, reading little-endian, sees the float bytes in order. Any read
				// failure is swallowed, and the fields keep their previous values.
				tt_m[3] = (byte)(values[0] >> 8);
				tt_m[2] = (byte)(values[0] & 0x00ff);
				tt_m[1] = (byte)(values[1] >> 8);
				tt_m[0] = (byte)(values[1] & 0x00ff);
				input_ch1 = BitConverter.ToSingle(tt_m, 0);

				startAddress = 14;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);

				tt_m[3] = (byte)(values[0] >> 8);
				tt_m[2] = (byte)(values[0] & 0x00ff);
				tt_m[1] = (byte)(values[1] >> 8);
				tt_m[0] = (byte)(values[1] & 0x00ff);
				input_ch2 = BitConverter.ToSingle(tt_m, 0);
			}
			catch
			{
			}
		}

		public void READ_signal_int()
		{
			UInt16[] values;
			slaveID = 1;
			numofPoints = 2;

			try
			{
				startAddress = 24;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				// The first register becomes the upper 16 bits. Example: {0x0001, 0x0002} gives
				// 0x00010002. If a later read fails, the values already assigned stay updated.
				input_int1 = values[0];
				input_int1 <<= 16;
				input_int1 |= values[1];

				startAddress = 8;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				input_int2 = values[0];
				input_int2 <<= 16;
				input_int2 |= values[1];

				startAddress = 37;
				numofPoints = 1;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				// Register 37 holds both settings: the low byte goes to in_dip2 and the high byte
				// to in_dip1.
				in_dip2 = (byte)values[0];
				in_dip1 = (byte)(values[0] >> 8);

			}
			catch
			{
			}
		}

		public void READ_signal_intV2()
		{
			UInt16[] values;
			slaveID = 1;
			numofPoints = 2;

			try
			{
				// Same scheme at different addresses: words 16–17 and 48–49, and each setting is
				// the low byte of register 15 or 47.
				startAddress = 16;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				input_int1 = values[0];
				input_int1 <<= 16;
				input_int1 |= values[1];

				startAddress = 48;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				input_int2 = values[0];
				input_int2 <<= 16;
				input_int2 |= values[1];

				startAddress = 15;
				numofPoints = 1;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				in_dip1 = (byte)values[0];

				startAddress = 47;
				numofPoints = 1;
				values = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
				in_dip2 = (byte)values[0];

			}
			catch
			{
			}
		}

		/// <summary>
		/// 3.8.0 连接MR9270S
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public bool Link_9270S(ModbusSerialMaster x)
		{
			// The handshake writes a random value to registers 40–41, then reads 38–39 and 40–41.
			// It returns true only when registers 40–41 equal CRCFUN applied to the written value
			// and registers 38–39. Modbus exceptions are not caught here.
			mod_crc get_crc_inof = new mod_crc();
			UInt16[] In_data;
			UInt16[] Out_data;
			UInt32 Ina, Outa, get_out;
			RNGCryptoServiceProvider creat4_ran = new RNGCryptoServiceProvider();
			byte[] ran_buf = new byte[4];
			M9270_MOD = x;
			slaveID = 1;
			startAddress = 40;
			numofPoints = 1;
			ushort[] values;
			creat4_ran.GetBytes(ran_buf);
			// Masking clears the top bit, so the value fits in 31 bits. The high word goes in the
			// first register.
			Outa = BitConverter.ToUInt32(ran_buf, 0) & 0x7fffffff;
			values = new ushort[2];
			values[1] = (UInt16)((Outa) & 0x0000ffff);
			values[0] = (UInt16)((Outa) >> 16);
			M9270_MOD.WriteMultipleRegisters(slaveID, startAddress, values);//写入的地址是压制图的序列；
			// Each request is followed by a 200 ms pause before the next one.
			Thread.Sleep(200);
			startAddress = 38;
			numofPoints = 2;
			In_data = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
			Thread.Sleep(200);
			startAddress += 2;
			Out_data = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
			Thread.Sleep(200);
			Ina = In_data[0];
			Ina <<= 16;
			Ina |= In_data[1];
			get_out = Out_data[0];
			get_out <<= 16;
			get_out |= Out_data[1];
			Outa = get_crc_inof.CRCFUN(Outa, Ina);
			if (get_out == Outa) return true;//对比数据；
			else return false;
		}

		/// <summary>
		/// 守护状态没有回复；
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public bool Link_9270SV2(ModbusSerialMaster x)
		{
			// Same handshake as Link_9270S, but it writes at register 4, reads registers 2–3 and
			// then 4–5, and compares the second pair with CRCFUN.
			mod_crc get_crc_inof = new mod_crc();
			UInt16[] In_data;
			UInt16[] Out_data;
			UInt32 Ina, Outa, get_out;
			RNGCryptoServiceProvider creat4_ran = new RNGCryptoServiceProvider();
			byte[] ran_buf = new byte[4];
			M9270_MOD = x;
			slaveID = 1;
			startAddress = 4;
			numofPoints = 1;
			ushort[] values;
			creat4_ran.GetBytes(ran_buf);
			Outa = BitConverter.ToUInt32(ran_buf, 0) & 0x7fffffff;
			values = new ushort[2];
			values[1] = (UInt16)((Outa) & 0x0000ffff);
			values[0] = (UInt16)((Outa) >> 16);
			M9270_MOD.WriteMultipleRegisters(slaveID, startAddress, values);//写入的地址是压制图的序列；
			Thread.Sleep(200);
			startAddress = 2;
			numofPoints = 2;
			In_data = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
			Thread.Sleep(200);
			startAddress += 2;
			Out_data = M9270_MOD.ReadHoldingRegisters(slaveID, startAddress, numofPoints);
			Thread.Sleep(200);
			Ina = In_data[0];
			Ina <<= 16;
			Ina |= In_data[1];
			get_out = Out_data[0];
			get_out <<= 16;
			get_out |= Out_data[1];
			Outa = get_crc_inof.CRCFUN(Outa, Ina);
			if (get_out == Outa) return true;//对比数据；
			else return false;
		}
	}
}
