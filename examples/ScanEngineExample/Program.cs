using System;
using System.Linq;
using System.Threading;
using ScanKey;
using SharedMemory;

namespace ScanEngineExample
{
    /// <summary>
    /// The host's part for the scan engine (013, or 014 as ScanEngineDconExample): starts it on a
    /// config file (the first argument, else Config.ini beside the program), prints the interface,
    /// device and service information and the inputs in shared memory, writes outputs into shared
    /// memory, shows them reach the modules, then stops. Offsets are those of the sample configs.
    /// </summary>
    class Program
    {
        static readonly SharedMemOperator memory = new SharedMemOperator();

        static void Main(string[] args)
        {
            ScanKernel kernel = new ScanKernel();
            string config = args.Length > 0 ? args[0] : "Config.ini";
            Console.WriteLine("ScanKernel " + kernel.sk_GetScanKernelVersion() + ", sk_Init(" + config + "): " + kernel.sk_Init(config, true));
            Console.WriteLine("sk_StartScan(0): " + kernel.sk_StartScan(0));

            short interfaceCount = 0;
            kernel.sk_GetInterfaceCount(ref interfaceCount);
            short openStatus = 0, deviceCount = 0, errorDevices = 0;
            int scanTime = 0;
            kernel.sk_GetInterfaceInfo(0, ref openStatus, ref deviceCount, ref errorDevices, ref scanTime);
            Console.WriteLine("interfaces " + interfaceCount + "; interface 0: open " + openStatus + ", devices " + deviceCount + ", scan time " + scanTime + " ms");
            string[] ids = new string[deviceCount];
            kernel.GetInterfaceDeviceList(0, ref deviceCount, ref ids);
            for (short d = 0; d < deviceCount; d++)
            {
                short services = 0, errors = 0, wdtEnabled = 0, wdtTimeout = 0, wdtStatus = 0;
                kernel.sk_GetDeviceInfo(0, d, ref services, ref errors, ref wdtEnabled, ref wdtTimeout, ref wdtStatus);
                string statuses = "";
                for (short s = 0; s < services; s++)
                {
                    short writeStatus = 0, readStatus = 0;
                    kernel.sk_GetServiceInfo(0, d, s, ref writeStatus, ref readStatus);
                    statuses += " " + readStatus + "/" + writeStatus;
                }
                Console.WriteLine("device " + d + " " + ids[d] + ": services " + services + " (read/write status" + statuses + ")");
            }

            PrintInputs();
            byte[] bits = { 1, 0, 1, 0, 0, 1, 0, 1 };
            Console.WriteLine("writing DO 10100101 (LSB first) for remote module 01 (DI memory 200) and slot 1 (DI memory 310), AO 16384 for module 04 (AO memory 120)");
            memory.WriteBits(_RegType.tDI, 200, 8, bits);
            memory.WriteBits(_RegType.tDI, 310, 8, bits);
            memory.WriteOneInt16Reg(_RegType.tAO, 120, 16384);
            Thread.Sleep(1500);
            PrintInputs();

            kernel.sk_StopScan(0);
            kernel.sk_ShutDown();
            Console.WriteLine("stopped");
        }

        /// <summary>The registers the sample configs fill: AI and counters land in the AO area (013) or the AI area (014).</summary>
        static void PrintInputs()
        {
            byte[] di = new byte[8], slotDI = new byte[8];
            short[] aoArea = new short[12], aiArea = new short[12], slots = new short[12];
            memory.ReadBits(_RegType.tDI, 100, 8, di);
            memory.ReadBits(_RegType.tDI, 300, 8, slotDI);
            memory.ReadInt16Regs(_RegType.tAO, 100, 12, aoArea);
            memory.ReadInt16Regs(_RegType.tAI, 100, 12, aiArea);
            memory.ReadInt16Regs(_RegType.tAI, 300, 12, slots);
            Console.WriteLine("DI 100-107 " + string.Join("", di) + "; AO area 100-103 " + string.Join(" ", aoArea.Skip(0).Take(4)) +
                ", 110-111 " + string.Join(" ", aoArea.Skip(10).Take(2)) + "; AI area 100-103 " + string.Join(" ", aiArea.Skip(0).Take(4)) +
                ", 110-111 " + string.Join(" ", aiArea.Skip(10).Take(2)) + "; slots: DI 300-307 " + string.Join("", slotDI) +
                ", AI 300 " + slots[0] + ", AI 310-311 " + slots[10] + " " + slots[11]);
        }
    }
}
