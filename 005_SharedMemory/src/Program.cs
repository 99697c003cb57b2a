using System;

namespace SharedMemory
{
    class Program
    {
        static void Main(string[] args)
        {
            var myclass = new SharedMemOperator();

            short[] x = new short[8];

            short[] pIndata = x;
            byte[] pOutdata = new byte[8] { 0, 1, 2, 3, 4, 5, 6,7};
            short[] pIndata16 = new short[8] { 16,17,18,19,20,21,22,23};
            short[] pIndata32 = new short[8] { 32,33,34,35,36,37,38,39};

            try
            {
                myclass.WriteBits(_RegType.tDO, 600000, 8, pOutdata);
                // Hex of the first byte, to compare with the read-back print.
                Console.WriteLine(pOutdata[0].ToString("X"));

                // Cleared so the second print shows only what ReadBits filled in, not the values
                // just written.
                for (int i = 0; i < 8; i++) pOutdata[i] = 0;

                myclass.ReadBits(_RegType.tDO, 600000, 8, pOutdata);
                Console.WriteLine(pOutdata[0].ToString("X"));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
