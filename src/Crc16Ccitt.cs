using System;

namespace Jaltelio.Common.Utils.Crc16Ccitt
{
    /// <summary>
    /// CRC-16 over polynomial 0x1021, both starting at 0xFFFF with no final XOR.
    /// </summary>
    public static class Crc16Ccitt
    {
        /// <summary>
        /// Reflected form (0x8408), least significant bit first: CRC-16/MCRF4XX.
        /// </summary>
        public static UInt16 CalculateReversedLsb8408(byte[] data)
        {
            UInt16 crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x0001) != 0 ? (UInt16) ((crc >> 1) ^ 0x8408) : (UInt16) (crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>
        /// Plain form (0x1021), most significant bit first: CRC-16/CCITT-FALSE.
        /// </summary>
        public static UInt16 CalculateMsb1021(byte[] data)
        {
            UInt16 crc = 0xFFFF;
            foreach (var b in data)
            {
                crc ^= (UInt16) (b << 8);
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16) ((crc << 1) ^ 0x1021) : (UInt16) (crc << 1);
                }
            }
            return crc;
        }
    }
}
