/*
 * Produces the link handshake value from a challenge and an input. The result is a 16-bit CRC, so
 * the upper half of the returned UInt32 is always zero.
 */
using System;

namespace nModbusPC
{
    public static class listView_member
    {
        public class mod_crc
        {
            /// <summary>
            /// 联机校验：challenge 与 input 共 8 字节（各自高字节在前）的 CRC-16/MODBUS。
            /// </summary>
            public UInt32 CRCFUN(UInt32 challenge, UInt32 input)
            {
                UInt64 bytes = ((UInt64)challenge << 32) | input;
                UInt32 crc = 0xFFFF;
                for (int shift = 56; shift >= 0; shift -= 8)
                {
                    // Bytes are taken from bit 56 down, so the challenge's top byte goes first and
                    // the input's low byte last; no final XOR or byte swap follows.
                    crc ^= (byte)(bytes >> shift);
                    for (int bit = 0; bit < 8; bit++)
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
                return crc;
            }
        }
    }
}
