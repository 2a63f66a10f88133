using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Modbus.Device;
using MR9270S_Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace nModbusPC.Tests
{
    /// <summary>The stand-in recorder served in-process on a loopback port.</summary>
    static class Device
    {
        public static readonly DateTime Start = new DateTime(2026, 12, 14, 8, 0, 0);

        /// <summary>A record of count samples: channel 1 is the index, channel 2 its negative times 2.</summary>
        public static short[,] Ramp(int count)
        {
            short[,] samples = new short[count, 2];
            for (int i = 0; i < count; i++)
            {
                samples[i, 0] = (short)i;
                samples[i, 1] = (short)(-2 * i);
            }
            return samples;
        }

        /// <summary>A master over a TCP stream to a stand-in that serves samples with switches 1 and 2.</summary>
        public static ModbusSerialMaster Connect(short[,] samples, bool v2 = false)
        {
            Recorder recorder = new Recorder(samples, v2, Start, 10, 1, 2);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient device = listener.AcceptTcpClient())
                    try { recorder.Serve(device.GetStream()); } catch (Exception) { }
                listener.Stop();
            }) { IsBackground = true }.Start();
            TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            NetworkStream stream = client.GetStream();
            stream.ReadTimeout = 1000;
            return new ModbusSerialMaster(stream);
        }

        /// <summary>The main window after Read over the stand-in, as the Read button does it.</summary>
        public static MainForm Loaded(short[,] samples)
        {
            MainForm form = new MainForm("COM1");
            form.mr.Set_Master(Connect(samples));
            form.Read_Record();
            return form;
        }
    }
}
