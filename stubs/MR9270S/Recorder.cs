// Stand-in for the two-channel recorder (no device is attached to these machines). It answers
// Modbus RTU requests to slave 1 (functions 3, 4 and 16) with a record read from a CSV file, the
// record's information block, live values and the link handshake, laid out as MR9270S reads them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Modbus.Device;
using Mr.Signal;
using static nModbusPC.listView_member;

namespace MR9270S_Device
{
    /// <summary>
    /// Unlike a real recorder on a serial line, this one takes Modbus RTU frames over a loopback
    /// TCP socket. It serves a fixed record loaded from a CSV file, and its live values are
    /// replayed from that record rather than measured.
    /// </summary>
    public class Recorder
    {
        const int InfoAddress = 12499;
        readonly short[,] samples;
        readonly int lines, channels;
        readonly bool v2;
        readonly DateTime start;
        readonly byte dip1, dip2;
        readonly uint input;
        readonly ushort[] holding = new ushort[0x10000];

        /// <param name="samples">[line, channel], one or two channels</param>
        /// <param name="interval">time between samples in tenths of a second</param>
        public Recorder(short[,] samples, bool v2, DateTime start, uint interval, byte dip1, byte dip2)
        {
            this.samples = samples;
            lines = samples.GetLength(0);
            channels = samples.GetLength(1);
            this.v2 = v2;
            this.start = start;
            this.dip1 = dip1;
            this.dip2 = dip2;
            input = (uint)new Random().Next();

            list_view time = new list_view();
            list_view.long_time_scr begin = new list_view.long_time_scr { date_L = (uint)(start - new DateTime(2000, 1, 1)).TotalSeconds };
            MR9270S.MR927STR info = new MR9270S.MR927STR();
            info.ver = 100;
            info.ch_s = (byte)channels;
            info.ch1_dip = dip1;
            info.ch2_dip = dip2;
            info.REC_int = interval;
            info.Record_cp = info.Record_cp_W = (uint)(lines * channels * 2);
            info.time_Len = info.time_Len_save = (uint)(lines * interval / 10);
            info.Ch1_max = Column(0).Max();
            info.Ch1_min = Column(0).Min();
            if (channels > 1)
            {
                info.Ch2_max = Column(1).Max();
                info.Ch2_min = Column(1).Min();
            }
            info.rec_start = info.rec_time_set = time.long_to_data(begin);
            info.Rec_nuw = 1;

            // MR9270S.UshortToStruct reverses the register bytes, so register k holds the bytes
            // counted back from the end of the struct.
            int size = Marshal.SizeOf(info);
            byte[] bytes = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(info, buffer, false);
            Marshal.Copy(buffer, bytes, 0, size);
            Marshal.FreeHGlobal(buffer);
            for (int k = 0; k < size / 2; k++)
                holding[InfoAddress + k] = (ushort)(bytes[size - 1 - 2 * k] << 8 | bytes[size - 2 - 2 * k]);
        }

        short[] Column(int channel)
        {
            return Enumerable.Range(0, lines).Select(line => samples[line, channel]).ToArray();
        }

        /// <summary>One line per sample, one or two integer columns separated by commas.</summary>
        public static short[,] Load(string path)
        {
            string[][] rows = File.ReadAllLines(path).Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(',')).ToArray();
            short[,] samples = new short[rows.Length, rows[0].Length];
            for (int line = 0; line < rows.Length; line++)
                for (int channel = 0; channel < rows[0].Length; channel++)
                    samples[line, channel] = short.Parse(rows[line][channel].Trim(), CultureInfo.InvariantCulture);
            return samples;
        }

        /// <summary>Answers requests on the stream until it ends.</summary>
        public void Serve(Stream stream)
        {
            byte[] head = new byte[6];
            while (Fill(stream, head, 0, 6))
            {
                byte[] frame;
                if (head[1] == 16)
                {
                    frame = new byte[9 + ReadByte(stream)];
                    Array.Copy(head, frame, 6);
                    frame[6] = (byte)(frame.Length - 9);
                    if (!Fill(stream, frame, 7, frame.Length - 7)) return;
                }
                else
                {
                    frame = new byte[8];
                    Array.Copy(head, frame, 6);
                    if (!Fill(stream, frame, 6, 2)) return;
                }
                // A frame with a bad CRC or for another slave gets no answer, as on a real line.
                if (frame[0] != 1 || ModbusSerialMaster.Crc16(frame, frame.Length - 2) != (frame[frame.Length - 2] | frame[frame.Length - 1] << 8))
                    continue;
                byte[] reply = Answer(frame);
                ModbusSerialMaster.AppendCrc(reply);
                stream.Write(reply, 0, reply.Length);
                stream.Flush();
            }
        }

        byte[] Answer(byte[] frame)
        {
            byte function = frame[1];
            int address = frame[2] << 8 | frame[3];
            int count = frame[4] << 8 | frame[5];
            if (function != 3 && function != 4 && function != 16)
                return new byte[] { 1, (byte)(function | 0x80), 1, 0, 0 };
            if (count < 1 || count > 125 || address + count > 0x10000)
                return new byte[] { 1, (byte)(function | 0x80), 2, 0, 0 };
            if (function == 16)
            {
                ushort[] values = new ushort[count];
                for (int i = 0; i < count; i++)
                    values[i] = (ushort)(frame[7 + i * 2] << 8 | frame[8 + i * 2]);
                Write(address, values);
                byte[] echo = new byte[8];
                Array.Copy(frame, echo, 6);
                return echo;
            }
            byte[] reply = new byte[5 + count * 2];
            reply[0] = 1;
            reply[1] = function;
            reply[2] = (byte)(count * 2);
            if (function == 3)
                Live();
            for (int i = 0; i < count; i++)
            {
                ushort value = function == 3 ? holding[address + i] : Recorded(address + i);
                reply[3 + i * 2] = (byte)(value >> 8);
                reply[4 + i * 2] = (byte)value;
            }
            return reply;
        }

        /// <summary>Input register: the samples channel by channel, each with its bytes swapped.</summary>
        ushort Recorded(int address)
        {
            if (address >= lines * channels)
                return 0;
            ushort sample = (ushort)samples[address / channels, address % channels];
            return (ushort)(sample << 8 | sample >> 8);
        }

        void Write(int address, ushort[] values)
        {
            values.CopyTo(holding, address);
            // A challenge written to the handshake registers is answered in place.
            if (address == (v2 ? 4 : 40) && values.Length == 2)
            {
                uint challenge = (uint)values[0] << 16 | values[1];
                Put32(address, new mod_crc().CRCFUN(challenge, input));
            }
        }

        /// <summary>Puts the current line's values into the live registers of the map in use.</summary>
        void Live()
        {
            // Live values step one record line per whole second since start, whatever the
            // recording interval, and wrap at the record's length. The double modulo keeps the
            // index between 0 and lines - 1 even before start. For example, 7 seconds before start
            // with 5 lines gives -7 % 5 = -2, then (-2 + 5) % 5 = 3.
            int line = (int)(((long)Math.Floor((DateTime.Now - start).TotalSeconds) % lines + lines) % lines);
            int ch1 = samples[line, 0];
            int ch2 = channels > 1 ? samples[line, 1] : 0;
            if (v2)
            {
                Put32(16, (uint)ch1);
                Put32(48, (uint)ch2);
                holding[15] = dip1;
                holding[47] = dip2;
                Put32(2, input);
            }
            else
            {
                Put32(30, BitConverter.ToUInt32(BitConverter.GetBytes((float)(ch1 / Math.Pow(10, dip1))), 0));
                Put32(14, BitConverter.ToUInt32(BitConverter.GetBytes((float)(ch2 / Math.Pow(10, dip2))), 0));
                Put32(24, (uint)ch1);
                Put32(8, (uint)ch2);
                holding[37] = (ushort)(dip1 << 8 | dip2);
                Put32(38, input);
            }
        }

        void Put32(int address, uint value)
        {
            holding[address] = (ushort)(value >> 16);
            holding[address + 1] = (ushort)value;
        }

        static int ReadByte(Stream stream)
        {
            byte[] one = new byte[1];
            return Fill(stream, one, 0, 1) ? one[0] : 0;
        }

        static bool Fill(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = stream.Read(buffer, offset, count);
                if (n <= 0)
                    return false;
                offset += n;
                count -= n;
            }
            return true;
        }

        /// <summary>
        /// MR9270S.exe [--v2] [--port N] [--start "yyyy-MM-dd HH:mm:ss"] [--interval T] [--dip A,B] record.csv
        /// </summary>
        public static void Main(string[] args)
        {
            bool v2 = false;
            int port = 5020;
            DateTime start = DateTime.Now;
            uint interval = 10;
            byte[] dip = { 1, 1 };
            string file = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--v2": v2 = true; break;
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--start": start = DateTime.ParseExact(args[++i], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
                    case "--interval": interval = uint.Parse(args[++i]); break;
                    case "--dip": dip = args[++i].Split(',').Select(byte.Parse).ToArray(); break;
                    default: file = args[i]; break;
                }
            }
            if (file == null)
            {
                Console.Error.WriteLine("usage: MR9270S.exe [--v2] [--port N] [--start \"yyyy-MM-dd HH:mm:ss\"] [--interval T] [--dip A,B] record.csv");
                Environment.Exit(2);
            }
            Recorder recorder = new Recorder(Load(file), v2, start, interval, dip[0], dip[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MR9270S stand-in on 127.0.0.1:" + port);
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try { recorder.Serve(client.GetStream()); }
                    catch (IOException) { }
                }
            }
        }
    }
}
