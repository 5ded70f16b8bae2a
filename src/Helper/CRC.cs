/*
 * Computes a 16-bit CRC bit by bit, least significant bit first, with no final XOR; an empty array
 * gives 0, and the single byte 0x01 gives 0xC0C1.
 */
using System;

namespace ZentralAudiometer.Helper
{
    /// <summary>
    /// CRC-16 (Polynom 0x8005, reflektiert 0xA001, Startwert 0).
    /// </summary>
    public static class CRC
    {
        public static ushort CRC16S_ushort(byte[] bytes)
        {
            ushort crc = 0;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc & 1) != 0) ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
