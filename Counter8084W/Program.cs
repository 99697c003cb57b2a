/*
 * Polls a counter chip every 200 ms, publishing its frequency to a shared-memory analog register
 * and clearing its count when a shared-memory digital flag is set.
 */
using SharedMemory;
using System;
using System.Threading;

namespace Counter_8084W
{
    class Program
    {
        static void Main(string[] args)
        {
            SharedMemOperator op = new SharedMemOperator();
            int slotId = 0;
            int chipId = 0;
            UInt32 freq = 0;
            byte[] values = { 0 ,0};
         

            while (true)
            {
                //讀取8084的Frequency
                pac8084WNet.pac8084W.ReadFreq(slotId, chipId, ref freq);
                // The cast keeps the low 16 bits, so 40000 is stored as -25536.
                op.WriteOneInt16Reg(_RegType.tAI, 0, (short)freq);

                //ReadBits(讀取的暫存器類型，起始位, 長度, 緩衝區)
                op.ReadBits(_RegType.tDI, 0, 2, values);
                // Only the first bit read requests a clear, and resetting it afterwards makes each
                // request clear once.
                if (values[0] != 0)
                {
                    //歸零
                    pac8084WNet.pac8084W.ClrCnt(slotId, chipId);
                    //歸零旗標
                    op.WriteOneBit(_RegType.tDI, 0, 0);
                }
                Thread.Sleep(200);
            }
        }
    }
}
