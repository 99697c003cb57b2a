/*
 * Keeps scan-engine status in two shared-memory register spaces, reading and writing 16-bit
 * registers through SharedMemOperator. Register type 3 holds the interface count at 30000, a
 * 7-register block per interface from 30001 and a 7-register block per device from 30100. Register
 * type 4 holds loop settings and counters from 30000 and one status word per service command from
 * 30100. A device block is found by adding the device counts of all lower-numbered interfaces to
 * the device index, so those counts have to be stored before per-device calls for a later
 * interface. SaveInterfaceDeviceCmdStatus updates one command word and recounts the device's error
 * services, GetDeviceStatus reads that count back, and GetInterfaceStatus turns it into an
 * error-device count. Most setters also append one descriptive line per register to a TXT log, and
 * some do so only when runFlag is false.
 */
using System;
using ScanEngine;
using SharedMemory;
namespace ScanEngine
{
    class StatusManager
    {
        /// <summary>
        /// Shared-memory accessor used by every method; each call passes a register type (3 or 4
        /// cast to _RegType), a start address, a register count and a buffer.
        /// </summary>
        private SharedMemory.SharedMemOperator sm;
        /// <summary>
        /// Type 3 carries the interface and device blocks; type 4 carries loop settings, scan
        /// counters and the per-command status words.
        /// </summary>
        private static short SystemReg = 3;
        private static short ServiceReg = 4;
        /// <summary>
        /// Interface i starts at 30001 + 7*i, right after the count. Its words are port, open
        /// status, device count, run status or error-device count, scan time, 8K scan time and
        /// total service count.
        /// </summary>
        private static int InterfaceCountReg = 30000;
        private static int InterfaceSecReg = 30001;
        /// <summary>
        /// Device blocks are numbered across all interfaces, 7 registers each: service count, error
        /// service count, the service start register as high and low words, WDT enabled, WDT
        /// timeout and WDT status.
        /// </summary>
        private static int DeviceSec = 30100;
        /// <summary>
        /// Only forwarded to each TXT.Open call; the logging methods build their text whatever its
        /// value.
        /// </summary>
        private bool needWrite;

        /// <summary>
        /// LOOPCTRL0 and LOOPCTRL1 are adjacent, so the loop-delay methods move both with one
        /// two-register access starting at LOOPCTRL0.
        /// </summary>
        private static int LOOPCTRL0 = 30000;
        private static int LOOPCTRL1 = 30001;
        private static int SCAN8KTYPE = 30002;
        private static int LOOPCNT8K = 30003;
        /// <summary>
        /// Type 1 counters live at LOOPCNTSCAN + interfaceIndex and type 2 counters at LOOPCNT87K +
        /// interfaceIndex; the type 0 counter at LOOPCNT8K is a single register shared by all
        /// interfaces.
        /// </summary>
        private static int LOOPCNTSCAN = 30004;
        private static int LOOPCNT87K = 30020;

        /// <summary>
        /// First type-4 register of the command status words. SaveInterfaceDeviceServiceStartReg
        /// hands out consecutive runs of them, interface by interface and device by device.
        /// </summary>
        private static int ServiceBlock = 30100;

        /// <summary>
        /// Log labels indexed by register type; index 2 stays null, and only the labels at 3 and 4
        /// are used.
        /// </summary>
        private string[] regType;

        private TXT txt;
        /// <summary>
        /// Padding width passed to txt.space between the fields of each log line.
        /// </summary>
        private static int n = 5;
        /// <summary>
        /// needAddressMap is only stored and later forwarded to TXT.Open; the shared-memory
        /// accessor created here serves all later calls.
        /// </summary>
        public StatusManager(bool needAddressMap)
        {

            sm = new SharedMemory.SharedMemOperator();
            regType = new string[5];

            txt = new TXT("StatusManager");

            needWrite = needAddressMap;

            regType[0] = "REGTYPE_0X";
            regType[1] = "REGTYPE_1X";
            regType[3] = "REGTYPE_3X";
            regType[4] = "REGTYPE_4X";
        }
        /// <summary>
        /// Reads the count first, sizes portArrayList to it, then reads word 0 of each interface
        /// block; a count of 0 gives an empty array and no further reads. The returned code comes
        /// from the count read only, so the result of each port read is not reported.
        /// </summary>
        public UInt32 GetInterfaceCount(ref Int16[] portArrayList, ref Int16 interfaceCnt)
        {
            Int16[] temp = new Int16[1];
            UInt32 ret;
            ret = sm.ReadInt16Regs((_RegType)SystemReg, InterfaceCountReg, 1, temp);

            portArrayList = new Int16[temp[0]];
            interfaceCnt = temp[0];
            for (Int16 i = 0; i < temp[0]; i++)
            {
                Int16[] status = new Int16[1];
                // Each interface block is 7 registers, its port number first.
                sm.ReadInt16Regs((_RegType)SystemReg, InterfaceSecReg + i * 7, 1, status);
                portArrayList[i] = status[0];
            }
            return ret;
        }
        /// <summary>
        /// Values are stored as raw 16-bit patterns. In an unchecked context a UInt16 of 40000
        /// becomes Int16 -25536 here and comes back as 40000 from GetScanLoopDelay.
        /// </summary>
        public void SaveScanLoopDelay(UInt16 innerPara, UInt16 outerPara)
        {
            Int16[] value = new Int16[2];
            value[0] = (Int16)innerPara;
            value[1] = (Int16)outerPara;
            sm.WriteInt16Regs((_RegType)ServiceReg, LOOPCTRL0, 2, value);
        }
        public UInt32 GetScanLoopDelay(ref UInt16 innerPara, ref UInt16 outerPara)
        {
            Int16[] value = new Int16[2];
            UInt32 ret;
            ret = sm.ReadInt16Regs((_RegType)ServiceReg, LOOPCTRL0, 2, value);
            innerPara = (UInt16)value[0];
            outerPara = (UInt16)value[1];
            return ret;
        }


        /// <summary>
        /// type selects the counter. 0 writes the shared 8K counter and ignores interfaceIndex, 1
        /// and 2 write per-interface counters, and any other value writes nothing.
        /// </summary>
        public void SaveScanCNT(Int16 interfaceIndex, Int16 type, UInt16 cnt)
        {
            Int16[] value = new Int16[1];
            value[0] = (Int16)cnt;
            switch (type)
            {
                case 0:
                    sm.WriteInt16Regs((_RegType)ServiceReg, LOOPCNT8K, 1, value);
                    break;
                case 1:
                    sm.WriteInt16Regs((_RegType)ServiceReg, LOOPCNTSCAN + interfaceIndex, 1, value);
                    break;
                case 2:
                    sm.WriteInt16Regs((_RegType)ServiceReg, LOOPCNT87K + interfaceIndex, 1, value);
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// For a type other than 0, 1 or 2 nothing is read, so cnt comes back as 0 with return code
        /// 0.
        /// </summary>
        public UInt32 GetScanCNT(Int16 interfaceIndex, Int16 type, ref Int16 cnt)
        {
            Int16[] value = new Int16[1];
            UInt32 ret = 0;
            switch (type)
            {
                case 0:
                    ret = sm.ReadInt16Regs((_RegType)ServiceReg, LOOPCNT8K, 1, value);
                    break;
                case 1:
                    ret = sm.ReadInt16Regs((_RegType)ServiceReg, LOOPCNTSCAN + interfaceIndex, 1, value);
                    break;
                case 2:
                    ret = sm.ReadInt16Regs((_RegType)ServiceReg, LOOPCNT87K + interfaceIndex, 1, value);
                    break;
                default:
                    break;
            }
            cnt = value[0];
            return ret;
        }
        public void Set8KScanType(Int16 type)
        {
            Int16[] value = new Int16[1];
            value[0] = (Int16)type;
            sm.WriteInt16Regs((_RegType)ServiceReg, SCAN8KTYPE, 1, value);
        }
        /// <summary>
        /// The read's return code is dropped; the caller gets only the stored value.
        /// </summary>
        public void Get8KScanType(ref Int16 type)
        {
            Int16[] value = new Int16[1];
            sm.ReadInt16Regs((_RegType)ServiceReg, SCAN8KTYPE, 1, value);
            type = value[0];
        }
        /// <summary>
        /// Logs the register and then writes it; GetInterfaceCount sizes its port list from the
        /// value stored here.
        /// </summary>
        public void SaveInterfaceCount(Int16 cnt)
        {
            Int16[] value = new Int16[1];
            value[0] = cnt;

            //save system
            String context = String.Empty;
            txt.Open(needWrite);
            context += regType[3];
            context += txt.space(n) + InterfaceCountReg + "SaveInterfaceCount" + string.Format("({0})", InterfaceCountReg) + "Main";
            context += txt.space(n) + "Interface Count  ";
            context += txt.space(n) + cnt;
            txt.WriteLine(context);
            txt.Close();
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceCountReg, 1, value);
        }
        /// <summary>
        /// Reads the whole interface block once, then calls GetDeviceStatus for each device and
        /// counts those with a positive error service count. That count is returned and also
        /// written to word 3, so this getter changes shared memory. Each GetDeviceStatus call
        /// re-sums the lower interfaces' device counts. serialScanTime is word 4 widened from 16
        /// bits, so a stored 40000 comes back as -25536.
        /// </summary>
        public UInt32 GetInterfaceStatus(Int16 interfaceIndex, ref Int16 openStatus, ref Int16 errDeviceCnt, ref Int16 deviceCount, ref Int32 serialScanTime)
        {
            Int16[] status = new Int16[7];
            Int16 i;
            UInt32 ret;
            ret = sm.ReadInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7, 7, status);
            openStatus = status[1];
            errDeviceCnt = 0;
            deviceCount = status[2];
            for (i = 0; i < deviceCount; i++)
            {
                if (GetDeviceStatus(interfaceIndex, i) > 0)
                {
                    errDeviceCnt++;
                }
            }
            sm.WriteOneInt16Reg((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 3, errDeviceCnt);
            serialScanTime = status[4];
            return ret;
        }
        /// <summary>
        /// Writes word 0 of the interface block, the word GetInterfaceCount collects into its port
        /// list.
        /// </summary>
        public void SaveInterfacePortNum(Int16 interfaceIndex, Int16 port)
        {
            Int16[] value = new Int16[1];
            value[0] = port;
            String context = String.Empty;
            txt.Open(needWrite);
            context += regType[3];
            context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7).ToString() + "SaveInterfacePortNum" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7) + "Main";
            context += txt.space(n) + "Port Number  ";
            context += txt.space(n) + port;
            txt.WriteLine(context);
            txt.Close();
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7, 1, value);
        }
        /// <summary>
        /// With runFlag true only word 1 is written and nothing is logged. With runFlag false the
        /// log line records "(first time = 0)" in place of the status value passed in.
        /// </summary>
        public void SaveInterfaceOpenStatus(Int16 interfaceIndex, Int16 status, Boolean runFlag)
        {
            Int16[] value = new Int16[1];
            value[0] = status;
            if (!runFlag)
            {
                String context = String.Empty;
                txt.Open(needWrite);
                context += regType[3];
                context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 1).ToString() + "SaveInterfaceOpenStatus" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 1) + "Main";
                context += txt.space(n) + "Open Status  ";
                context += txt.space(1) + "(first time = 0)";
                txt.WriteLine(context);
                txt.Close();
            }
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 1, 1, value);
        }
        /// <summary>
        /// Word 2 of the interface block. Every per-device method sums this value over lower
        /// interfaces to find its device slot, so changing it moves where the devices of later
        /// interfaces are read and written.
        /// </summary>
        public void SaveInterfaceDeviceCount(Int16 interfaceIndex, Int16 deviceCnt)
        {
            Int16[] value = new Int16[1];
            value[0] = deviceCnt;
            String context = String.Empty;
            txt.Open(needWrite);
            context += regType[3];
            context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 2).ToString() + "SaveInterfaceDeviceCount" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 2) + "Main";
            context += txt.space(n) + "Device Count  ";
            context += txt.space(n) + deviceCnt.ToString();
            txt.WriteLine(context);
            txt.Close();
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 2, 1, value);
        }
        /// <summary>
        /// The read's return code is dropped; this value feeds the device-slot sums in the
        /// per-device methods.
        /// </summary>
        public Int16 GetInterfaceDeviceCount(Int16 interfaceIndex)
        {
            Int16[] value = new Int16[1];

            sm.ReadInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 2, 1, value);
            return value[0];
        }
        /// <summary>
        /// Word 3 is also where GetInterfaceStatus writes its error-device count, so the next
        /// GetInterfaceStatus call replaces what is stored here.
        /// </summary>
        public void SaveInterfaceRunStatus(Int16 interfaceIndex, Int16 status, Boolean runFlag)
        {
            Int16[] value = new Int16[1];
            value[0] = status;
            if (!runFlag)
            {
                txt.Open(needWrite);
                String context = String.Empty;
                context += regType[3];
                context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 3).ToString() + "SaveInterfaceRunStatus" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 3) + "Main";
                context += txt.space(n) + "Run Status  ";
                context += txt.space(n) + txt.WriteLine(context);
                txt.Close();
            }
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 3, 1, value);

        }
        /// <summary>
        /// Word 6. SaveInterfaceDeviceServiceStartReg sums this value over all lower interfaces to
        /// place each interface's first command register, so it has to be stored before devices of
        /// later interfaces are set up. Logged on every call; there is no runFlag switch.
        /// </summary>
        public void SaveInterfaceTotalServiceCnt(Int16 interfaceIndex, Int16 totalServiceCnt)
        {
            Int16[] value = new Int16[1];
            value[0] = totalServiceCnt;

            String context = String.Empty;
            context += regType[3];
            context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 6).ToString() + "SaveInterfaceTotalServiceCnt" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 6) + "Main";
            context += txt.space(n) + "Total Service Count  ";
            context += txt.space(n) + totalServiceCnt;

            txt.Open(needWrite);
            txt.WriteLine(context);
            txt.Close();
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 6, 1, value);
        }
        public Int16 GetInterfaceTotalServiceCnt(Int16 interfaceIndex)
        {
            Int16[] value = new Int16[1];
            sm.ReadInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 6, 1, value);
            return value[0];
        }
        /// <summary>
        /// Only the low 16 bits of scanTime are kept, so 70000 &amp; 0xFFFF stores 4464. The second
        /// element of value is never written, because the write count is 1.
        /// </summary>
        public void SaveInterfaceScanTime(Int16 interfaceIndex, Int32 scanTime, Boolean runFlag)
        {
            Int16[] value = new Int16[2];
            value[0] = (Int16)(scanTime & 0xFFFF);
            if (!runFlag)
            {
                String context = String.Empty;
                txt.Open(needWrite);
                context += regType[3];
                context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 4).ToString() + "SaveInterfaceScanTime" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 4) + "Main";
                context += txt.space(n) + "Interface Scan Time  ";
                context += txt.space(n) + "(msec)";
                txt.WriteLine(context);
                txt.Close();
            }
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 4, 1, value);
        }
        /// <summary>
        /// Same pattern as SaveInterfaceScanTime, but for word 5 of the interface block.
        /// </summary>
        public void Save8KScanTime(Int16 interfaceIndex, Int32 scanTime, Boolean runFlag)
        {
            Int16[] value = new Int16[2];
            value[0] = (Int16)(scanTime & 0xFFFF);

            if (!runFlag)
            {
                String context = String.Empty;
                txt.Open(needWrite);
                context += regType[3];
                context += txt.space(n) + (InterfaceSecReg + interfaceIndex * 7 + 5).ToString() + "Save8KScanTime" + string.Format("({0})", InterfaceSecReg + interfaceIndex * 7 + 5) + "Main";
                context += txt.space(n) + "8K Scan Time  ";
                context += txt.space(n) + "(msec)";
                txt.WriteLine(context);
                txt.Close();
            }
            sm.WriteInt16Regs((_RegType)SystemReg, InterfaceSecReg + interfaceIndex * 7 + 5, 1, value);
        }
        /// <summary>
        /// The device slot is the sum of the lower interfaces' device counts plus deviceIndex. Its
        /// first 4 words are read, and the service start register is taken from words 2 and 3. The
        /// command word at startReg + serviceIndex holds the read status in its low byte and the
        /// write status in its high byte: 0x0203 gives writeStatus 2 and readStatus 3. Only the
        /// command read's code is returned.
        /// </summary>
        public UInt32 GetServiceInfo(Int16 interfaceIndex, Int16 deviceIndex, Int16 serviceIndex, ref Int16 writeStatus, ref Int16 readStatus)
        {
            Int16[] info = new Int16[4];
            Int16 i;
            Int16 deviceSec = 0;

            if (interfaceIndex > 0)
            {
                //get Preceding Num
                for (i = 0; i < interfaceIndex; i++)
                {
                    deviceSec += GetInterfaceDeviceCount(i);
                }
            }
            sm.ReadInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7, 4, info);
            UInt32 ret;
            int startReg = (UInt16)(info[2] << 16) + (UInt16)info[3];
            Int16[] sevInfo = new Int16[1];
            ret = sm.ReadInt16Regs((_RegType)ServiceReg, startReg + serviceIndex, 1, sevInfo);
            readStatus = (Int16)(sevInfo[0] & 0xFF);
            writeStatus = (Int16)((sevInfo[0] >> 8) & 0xFF);
            return ret;
        }
        /// <summary>
        /// Reads the full device block. Words 2 and 3, the service start register, are read but not
        /// returned. errorSeriveCnt is the count kept up to date by SaveInterfaceDeviceCmdStatus.
        /// </summary>
        public UInt32 GetDeviceInfo(Int16 interfaceIndex, Int16 deviceIndex, ref Int16 serviceCnt, ref Int16 errorSeriveCnt, ref Int16 ifWDTEnabled, ref Int16 timeoutOfWDT, ref Int16 WDTStatus)
        {
            Int16[] info = new Int16[7];
            Int16 i;
            Int16 deviceSec = 0;

            if (interfaceIndex > 0)
            {
                //get Preceding Num
                for (i = 0; i < interfaceIndex; i++)
                {
                    deviceSec += GetInterfaceDeviceCount(i);
                }
            }
            UInt32 ret = sm.ReadInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7, 7, info);
            serviceCnt = info[0];
            errorSeriveCnt = info[1];
            ifWDTEnabled = info[4];
            timeoutOfWDT = info[5];
            WDTStatus = info[6];

            return ret;
        }
        /// <summary>
        /// Writes WDT enabled and timeout as words 4 and 5 in one two-register write before
        /// logging. Logging happens on every call.
        /// </summary>
        public void SetDeviceWDTInfo(Int16 interfaceIndex, Int16 deviceIndex, Int16 wdtEnabledStatus, Int16 wdtTimeoutVal)
        {
            Int16[] info = new Int16[2];
            Int16 i;
            Int16 deviceSec = 0;
            String[] status = new String[2] { "DISABLED", "ENABLED" };

            if (interfaceIndex > 0)
            {
                //get Preceding Num
                for (i = 0; i < interfaceIndex; i++)
                {
                    deviceSec += GetInterfaceDeviceCount(i);
                }
            }
            info[0] = wdtEnabledStatus;
            info[1] = wdtTimeoutVal;
            sm.WriteInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7 + 4, 2, info);

            String context = String.Empty;
            txt.Open(needWrite);
            txt.WriteLine("DEVICE SDWT Enabled  " + deviceIndex.ToString() + " Initial Start");
            context += regType[3];
            context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7 + 4).ToString() + "SetDeviceWDTInfo" + string.Format("({0})", DeviceSec + (deviceSec + deviceIndex) * 7 + 4) + "Main";
            // Masking with 1 keeps the index at 0 or 1 for any input, negatives included: 3 logs
            // ENABLED and 2 logs DISABLED.
            context += txt.space(n) + "Status : " + status[wdtEnabledStatus & 0x01];
            txt.WriteLine(context);

            context = String.Empty;
            context += regType[3];
            context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7 + 5).ToString() + "SetDeviceWDTInfo" + string.Format("({0})", DeviceSec + (deviceSec + deviceIndex) * 7 + 5) + "Main";
            context += txt.space(n) + "WDT Timeout Value : " + wdtTimeoutVal;
            txt.WriteLine(context);
            txt.Close();

        }
        /// <summary>
        /// The stored status is reduced to 0 or 1: any positive wdtStatus writes 1, while zero or
        /// negative leaves the array's default 0. The write always happens; the log entry only when
        /// runFlag is false.
        /// </summary>
        public void SetDeviceWDTStatus(Int16 interfaceIndex, Int16 deviceIndex, Int16 wdtStatus, Boolean runFlag)
        {
            Int16[] info = new Int16[1];
            Int16 i;
            Int16 deviceSec = 0;

            if (interfaceIndex > 0)
            {
                //get Preceding Num
                for (i = 0; i < interfaceIndex; i++)
                {
                    deviceSec += GetInterfaceDeviceCount(i);
                }
            }
            if (wdtStatus > 0)
            {
                info[0] = 1;
            }
            sm.WriteInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7 + 6, 1, info);
            String context = String.Empty;
            if (!runFlag)
            {
                txt.Open(needWrite);
                txt.WriteLine("SetDeviceWDTStatus of Device :  " + deviceIndex.ToString() + " Start");
                context += regType[3];
                context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7 + 6).ToString() + "SetDeviceWDTStatus" + string.Format("({0})", DeviceSec + (deviceSec + deviceIndex) * 7 + 6) + "Main";
                context += txt.space(n) + "WDT Status";
                txt.WriteLine(context);
                txt.Tail();
                txt.Close();
            }
        }
        /// <summary>
        /// Sets up one device: writes its service count to word 0, computes where its command words
        /// start in type-4 memory, and writes that address as a high/low pair to words 2 and 3. The
        /// start is ServiceBlock plus the lower interfaces' total service counts plus the service
        /// counts of earlier devices on this interface. Example: interface 0 totals 10 and device 0
        /// of interface 1 has 3 services, so device 1 of interface 1 starts at 30100 + 10 + 3 =
        /// 30113. Devices therefore need setting up in index order.
        /// </summary>
        public void SaveInterfaceDeviceServiceStartReg(Int16 interfaceIndex, Int16 deviceIndex, Int16 serviceCnt)
        {
            Int16[] value = new Int16[1];
            Int16[] svcStartReg = new Int16[2];

            //for start reg 
            Int16 i;
            Int32 startReg = 0;
            Int16 deviceSec = 0;
            Int16 ifceSvcStatCntSum = 0;

            Int16 deviceStatus = 0;
            Int16 serviceCount = 0;
            Int16 errorService = 0;
            Int16 wdtEnabled = 0;
            Int16 wdtTimeoutValue = 0;
            Int16 wdtStatus = 0;

            if (interfaceIndex > 0)
            {
                // The interfaces before this one are summed here, as in the other device lookups,
                // so every method resolves to the same device slot.
                for (Int16 k = 0; k < interfaceIndex; k++)
                {
                    deviceSec += GetInterfaceDeviceCount(k);
                    ifceSvcStatCntSum += GetInterfaceTotalServiceCnt(k);
                }
            }

            value[0] = serviceCnt;
            String context = String.Empty;
            txt.Open(needWrite);
            txt.WriteLine("DEVICE INFO OF DEVICE :  " + deviceIndex.ToString() + " Initial Start");
            txt.Head();

            context += regType[3];
            context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7).ToString() + "SaveInterfaceDeviceServiceStartReg" + string.Format("({0})", (DeviceSec + (deviceSec + deviceIndex) * 7)) + "Main";
            context += txt.space(n) + "Service Count  ";
            context += txt.space(n) + serviceCnt;
            txt.WriteLine(context);
            context = String.Empty;

            // errorService is still 0 here, so the log always shows 0; the error count register
            // itself is not written by this method.
            context += regType[3];
            context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7 + 1).ToString() + "SaveInterfaceDeviceServiceStartReg" + string.Format("({0})", (DeviceSec + (deviceSec + deviceIndex) * 7 + 1)) + "Main";
            context += txt.space(n) + "Error Service Count  ";
            context += txt.space(n) + errorService;
            txt.WriteLine(context);

            txt.Close();

            context = String.Empty;
            // The service count goes to word 0 before the start calculation. The loop below reads
            // only earlier devices, so this device's own count is not used there.
            sm.WriteInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7, 1, value);
            //save service info
            if (deviceIndex == 0)
            {
                // Gives the same result as the else branch would with zero loop iterations: just
                // past the commands of the lower interfaces.
                startReg = ServiceBlock + ifceSvcStatCntSum;
            }
            else
            {
                // Accumulates word 0 of each earlier device through GetDeviceInfo, which re-sums
                // the lower interfaces' device counts on every call.
                for (i = 0; i < deviceIndex; i++)
                {
                    deviceStatus = 0;
                    errorService = 0;
                    GetDeviceInfo(interfaceIndex, i, ref deviceStatus, ref errorService, ref wdtEnabled, ref wdtTimeoutValue, ref wdtStatus);
                    serviceCount += deviceStatus;
                }
                startReg = ServiceBlock + ifceSvcStatCntSum + serviceCount;
            }
            txt.Open(needWrite);
            context += regType[3];
            context += txt.space(n) + (DeviceSec + (deviceSec + deviceIndex) * 7 + 2).ToString() + "SaveInterfaceDeviceServiceStartReg0" + string.Format("({0})", (DeviceSec + (deviceSec + deviceIndex) * 7 + 2)) + "Main";
            context += txt.space(n) + "Service Start Reg0";
            context += txt.space(n) + startReg + "SaveInterfaceDeviceServiceStartReg1" + string.Format("({0})", startReg) + "Main";
            txt.WriteLine(context);
            txt.Tail();
            // Logs one type-4 line per command register from startReg, each shown with the value
            // 0; the registers themselves are not written here.
            for (i = 0; i < serviceCnt; i++)
            {
                context = String.Empty;
                context += regType[4];
                context += txt.space(n) + (startReg + i).ToString() + "SaveInterfaceDeviceServiceStartReg" + string.Format("({0})", (startReg + i)) + "Main";
                context += txt.space(n) + "Command Number (" + i + ")";
                context += txt.space(n) + "0";
                txt.WriteLine(context);
            }
            txt.Close();
            // Split into high and low 16-bit words, read back by
            // GetInterfaceDeviceServiceStartReg. 30113 gives 0 and 30113; 70000 gives 1 and 4464.
            svcStartReg[0] = (Int16)((startReg >> 16) & 0xFFFF);
            svcStartReg[1] = (Int16)(startReg & 0xFFFF);
            sm.WriteInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7 + 2, 2, svcStartReg);
        }
        /// <summary>
        /// Rejoins the pair written by SaveInterfaceDeviceServiceStartReg. Casting each word to
        /// UInt16 stops sign extension: a stored high 0 and low -30000 returns 35536. The read's
        /// return code is dropped.
        /// </summary>
        public Int32 GetInterfaceDeviceServiceStartReg(Int16 interfaceIndex, Int16 deviceIndex)
        {
            Int16[] value = new Int16[2];
            Int16 i;
            Int16 deviceSec = 0;

            if (interfaceIndex > 0)
            {
                //get Preceding Num
                for (i = 0; i < interfaceIndex; i++)
                {
                    deviceSec += GetInterfaceDeviceCount(i);
                }
            }
            sm.ReadInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7 + 2, 2, value);
            return (Int32)(((UInt16)value[0] << 16) + (UInt16)value[1]);
        }
        /// <summary>
        /// Reads the device block, then all of its command words in one read. It changes one byte
        /// of the word at cmdIndex, writes only that word back, and stores the number of nonzero
        /// words in word 1 of the device block. The serviceCnt argument is replaced by word 0 of
        /// the block before use. A cmdIndex outside 0..serviceCnt-1 changes no word but still
        /// recounts the errors. The stored count feeds GetDeviceStatus and, through it,
        /// GetInterfaceStatus.
        /// </summary>
        public UInt32 SaveInterfaceDeviceCmdStatus(Int16 interfaceIndex, Int16 deviceIndex, Int16 serviceCnt, Int16 cmdIndex, Int16 type, Int16 cmdStatus)
        {
            Int16[] buf = new Int16[7];
            Int16 i;
            Int16 preDeviceSvcStatCntSum = 0;

            Int16 readStatus;
            Int16 writeStatus;

            if (interfaceIndex > 0)
            {
                for (i = 0; i < interfaceIndex; i++)
                {
                    preDeviceSvcStatCntSum += GetInterfaceDeviceCount(i);
                }
            }

            sm.ReadInt16Regs((_RegType)SystemReg, DeviceSec + (preDeviceSvcStatCntSum + deviceIndex) * 7, 7, buf);
            serviceCnt = buf[0];

            int startReg = (UInt16)(buf[2] << 16) + (UInt16)buf[3];

            Int16[] serviceInfo = new Int16[serviceCnt];
            UInt32 ret;
            ret = sm.ReadInt16Regs((_RegType)ServiceReg, startReg, serviceCnt, serviceInfo);

            Int16 errorServiceCnt = 0; //error serivce count
            for (i = 0; i < serviceCnt; i++)
            {
                if (i == cmdIndex)
                {
                    // Type 0 replaces the low (read) byte and keeps the high (write) byte, so
                    // 0x0102 with cmdStatus 5 becomes 0x0105. Any other type replaces the high
                    // byte, so 0x0102 with 3 becomes 0x0302. cmdStatus is added unmasked, so only
                    // 0 to 255 leaves the other byte as it was.
                    if (type == 0)
                    {
                        writeStatus = (Int16)((serviceInfo[i] >> 8) & 0xFF);
                        serviceInfo[i] = (Int16)((writeStatus << 8) + (Int16)cmdStatus);
                    }
                    else
                    {
                        readStatus = (Int16)(serviceInfo[i] & 0xFF);
                        serviceInfo[i] = (Int16)(readStatus + ((Int16)cmdStatus << 8));
                    }
                    sm.WriteOneInt16Reg((_RegType)ServiceReg, (startReg + (Int16)cmdIndex), serviceInfo[i]);
                }
                // A command counts as an error when either status byte is nonzero; the entry at
                // cmdIndex is tested on its updated value.
                if (serviceInfo[i] != 0)
                {
                    errorServiceCnt++;
                }
            }
            sm.WriteOneInt16Reg((_RegType)SystemReg, DeviceSec + (preDeviceSvcStatCntSum + deviceIndex) * 7 + 1, errorServiceCnt);
            return ret;
        }
        /// <summary>
        /// Returns the whole command word, write status in the high byte and read status in the low
        /// byte. The start register comes from GetInterfaceDeviceServiceStartReg.
        /// </summary>
        public Int16 GetInterfaceDeviceCmdStatus(Int16 interfaceIndex, Int16 deviceIndex, Int16 cmdIndex)
        {
            Int16 i;
            Int16 interfaceTotalCnt = 0;
            if (interfaceIndex > 0)
            {
                for (i = 0; i < interfaceIndex; i++)
                    interfaceTotalCnt += GetInterfaceTotalServiceCnt(i);
            }
            Int32 startReg = GetInterfaceDeviceServiceStartReg(interfaceIndex, deviceIndex);

            Int16[] status = new Int16[1];
            sm.ReadInt16Regs((_RegType)ServiceReg, startReg + cmdIndex, 1, status);
            return status[0];
        }
        /// <summary>
        /// Returns word 1 of the device block, the error service count kept by
        /// SaveInterfaceDeviceCmdStatus; GetInterfaceStatus counts any positive value as a device
        /// in error.
        /// </summary>
        public Int16 GetDeviceStatus(Int16 interfaceIndex, Int16 deviceIndex)
        {
            Int16 i;
            Int16 deviceSec = 0;
            Int16[] info = new Int16[7];
            if (interfaceIndex > 0)
            {
                for (i = 0; i < interfaceIndex; i++)
                    deviceSec += GetInterfaceDeviceCount(i);
            }
            sm.ReadInt16Regs((_RegType)SystemReg, DeviceSec + (deviceSec + deviceIndex) * 7, 7, info);
            return info[1];
        }
    }
}
