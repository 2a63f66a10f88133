// Stand-in for the NModbus4 package (not served by any registry here): a Modbus RTU master with
// only the members the program calls. Frames carry their CRC-16; a reply is read to its full
// length, its CRC checked, and an exception reply or a missing reply (the stream's ReadTimeout)
// is thrown as an exception.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    public class ModbusSerialMaster
    {
        private readonly Stream stream;

        public ModbusSerialMaster(Stream stream)
        {
            this.stream = stream;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort.BaseStream);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[5 + data.Length * 2];
            Put(pdu, 0, startAddress);
            Put(pdu, 2, (ushort)data.Length);
            pdu[4] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
                Put(pdu, 5 + i * 2, data[i]);
            Request(slaveAddress, 16, pdu, 4);
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] pdu = new byte[4];
            Put(pdu, 0, startAddress);
            Put(pdu, 2, numberOfPoints);
            byte[] reply = Request(slaveAddress, function, pdu, -1);
            ushort[] registers = new ushort[(reply.Length - 5) / 2];
            for (int i = 0; i < registers.Length; i++)
                registers[i] = (ushort)(reply[3 + i * 2] << 8 | reply[4 + i * 2]);
            return registers;
        }

        /// <summary>
        /// Sends slave, function and pdu with their CRC and returns the whole reply frame.
        /// replyData is the length of the reply's data after the function code; -1 means a
        /// byte count comes first.
        /// </summary>
        private byte[] Request(byte slaveAddress, byte function, byte[] pdu, int replyData)
        {
            byte[] frame = new byte[pdu.Length + 4];
            frame[0] = slaveAddress;
            frame[1] = function;
            Array.Copy(pdu, 0, frame, 2, pdu.Length);
            AppendCrc(frame);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();

            byte[] head = ReadExactly(3);
            int length;
            if ((head[1] & 0x80) != 0)
                length = 5;
            else if (replyData < 0)
                length = 5 + head[2];
            else
                length = 4 + replyData;
            byte[] reply = new byte[length];
            Array.Copy(head, reply, 3);
            Array.Copy(ReadExactly(length - 3), 0, reply, 3, length - 3);
            if (Crc16(reply, length - 2) != (ushort)(reply[length - 2] | reply[length - 1] << 8))
                throw new IOException("Modbus reply CRC mismatch");
            if ((head[1] & 0x80) != 0)
                throw new IOException("Modbus exception " + head[2] + " from slave " + head[0]);
            if (head[0] != slaveAddress || head[1] != function)
                throw new IOException("Modbus reply does not match the request");
            return reply;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    throw new EndOfStreamException("Modbus reply cut short");
                done += n;
            }
            return buffer;
        }

        private static void Put(byte[] buffer, int offset, ushort value)
        {
            buffer[offset] = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        /// <summary>Writes the CRC of all but the last two bytes into them, low byte first.</summary>
        public static void AppendCrc(byte[] frame)
        {
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
        }

        /// <summary>CRC-16/MODBUS of the first count bytes.</summary>
        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
