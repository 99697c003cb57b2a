using System;

namespace ScanEngine
{
    class MISC
    {
        /// <summary>
        /// Bytes needed to hold bitCount bits, rounded up. For example 9 bits needs 2 bytes and 16
        /// bits needs 2 bytes.
        /// </summary>
        public static short getByte(short bitCount)
        {
            if (bitCount % 8 > 0)
            {
                return (short)(bitCount / 8 + 1);
            }
            else
            {
                return (short)(bitCount / 8);
            }
        }
        /// <summary>
        /// Writes one bit per array element, least significant bit first. BitArr must have at least
        /// bitCnt elements, and bitCnt above 32 wraps the shift.
        /// </summary>
        public static void ToBinary(int bitCnt, UInt32 Val, ref byte[] BitArr)
        {
            for (int i = 0; i < bitCnt; i++)
            {
                BitArr[i] = (byte)((Val >> i) & 1);
            }
        }
        /// <summary>
        /// Inverse of ToBinary: element i adds its value shifted left by i. Elements other than 0
        /// or 1 spill into higher bits.
        /// </summary>
        public static UInt32 BitToInt32(int bitCnt, byte[] BitArr)
        {
            UInt32 Val = 0;
            for (int i = 0; i < bitCnt; i++)
            {
                Val = Val + (UInt32)((BitArr[i]) << i);
            }

            return Val;
        }
    }
}
