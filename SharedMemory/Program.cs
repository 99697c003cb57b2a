/*
 * Writes eight bytes to tDO at 600000, zeroes the buffer, reads that range back into it and prints
 * the first byte in hex after each step.
 */
using System;

namespace SharedMemory
{
    class Program
    {
        static void Main(string[] args)
        {
            var memOperator = new SharedMemOperator();

            byte[] pOutdata = new byte[8] { 0, 1, 2, 3, 4, 5, 6,7};

            try
            {
                memOperator.WriteBits(_RegType.tDO, 600000, 8, pOutdata);
                Console.WriteLine(pOutdata[0].ToString("X"));

                // Clearing first means the second print shows what ReadBits left, not the written
                // value.
                for (int i = 0; i < 8; i++) pOutdata[i] = 0;

                memOperator.ReadBits(_RegType.tDO, 600000, 8, pOutdata);
                Console.WriteLine(pOutdata[0].ToString("X"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
