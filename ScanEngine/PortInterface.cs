/*
 * Reads one interface's section of the INI file into public fields, builds a DeviceIO for each
 * configured device, and records port, status and service counts through its own StatusManager.
 * Serial interfaces (type 0) read the port, line settings, protocol and timeout and write a text
 * summary. Network interfaces (type 1) read the device count, IP address, port, protocol and
 * timeout. Lib uses usePort, backplaneBus, deviceCount and ioList to set up the ComPort.
 * Lib.needWrite must be set before construction, because the field initializers and the
 * constructor read it.
 */
using System;
using System.Collections;

namespace ScanEngine
{
    class PortInterface
    {
        public short interfaceIndex = 0;
        public short backplaneBus = 0;          // 是否挂载背板总线
        public short deviceCount = 0;           // 设备数
        public short interfaceType = 0;         // 接口类型，串口或以太网卡
        /// <summary>
        /// Lib uses this as the index into its 32-slot pIntf array, so it must be 0 to 31.
        /// </summary>
        public short usePort = 1;               // 串口号
        public int useBaudrate = 115200;          // 波特率
        public short useDatabit = 8;            // 数据位
        public short useParity = 0;             // 奇偶校验
        public short useStopbit = 1;            // 停止位
        public short useProtocol = 0;           // 使用协议
        public short useTimeout = 200;          // 通信超时
        public String ipAddress = "127.0.0.1";  // 本机IP地址
        public ArrayList ioList = new ArrayList();         // I/O列表

        /// <summary>
        /// A relative file name; it is opened and closed within the constructor.
        /// </summary>
        TXT txt = new TXT("IO_Config.txt");

        public long InterfaceScanTime = 0;      // 接口扫描时间
        public short InterfaceStatus = -1;      // 接口状态

        /// <summary>
        /// Created when the instance is constructed, so it takes whatever value Lib.needWrite holds
        /// at that moment.
        /// </summary>
        StatusManager sm = new StatusManager(Lib.needWrite);

        /// <summary>
        /// Lib.EndLib reaches this through ClearInterface; only the device list is emptied, and the
        /// settings fields keep their values.
        /// </summary>
        public void ClearPortInterfaceIO()
        {
            ioList.Clear();
        }

        /// <summary>
        /// Leaves every field at its default, so usePort is 1 and ioList is empty.
        /// </summary>
        public PortInterface()
        {
        }

        public PortInterface(short index, string configFileName)
        {
            short cmdCount = 0;
            
            ioList.Clear();

            IniConfig ini = new IniConfig(configFileName);
            string readValue = "";

            short i = 0;
            txt.Open(Lib.needWrite);
            String[] strParityDesc = { "无", "奇", "偶" };
            String[] strStopbitDesc = { "", "1", "2" };
            txt.WriteLine(" Interface Index = " + index.ToString());
            interfaceIndex = index;

            // The section name is "Interface_" followed by the index in parentheses; for example,
            // index 2 reads section "Interface_(2)". Any type other than 0 or 1 skips both
            // branches, so deviceCount stays 0 and no devices are built.
            readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "InterfaceType", "0");
            interfaceType = Convert.ToInt16(readValue);

            if (interfaceType == 0)
            {
                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Port", "1");
                usePort = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "DeviceCount", "0");
                deviceCount = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Baudrate", "115200");
                useBaudrate = Convert.ToInt32(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Databit", "8");
                useDatabit = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Parity", "0");
                useParity = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Stopbit", "1");
                useStopbit = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Protocol", "0");
                useProtocol = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Timeout", "200");
                useTimeout = Convert.ToInt16(readValue);

                // 写参数
                txt.WriteLine("串口号:" + usePort.ToString());
                // useParity indexes strParityDesc and useStopbit indexes strStopbitDesc directly,
                // so Parity must be 0..2 and Stopbit 0..2 or this line throws
                // IndexOutOfRangeException.
                txt.WriteLine("波特率:" + useBaudrate.ToString() + " " +
                                "数据位:" + useDatabit.ToString() + " " +
                                "奇偶校验:" + strParityDesc[useParity] + " " +
                                "停止位:" + strStopbitDesc[useStopbit]);
                // Status entries are saved here only for serial interfaces, with open status, run
                // status and scan time all starting at 0.
                txt.Head();
                sm.SaveInterfacePortNum(index, usePort);
                sm.SaveInterfaceOpenStatus(index, 0, false);
                sm.SaveInterfaceDeviceCount(index, deviceCount);
                sm.SaveInterfaceRunStatus(index, 0, false);
                sm.SaveInterfaceScanTime(index, 0, false);
                txt.Tail();
            }
            else if (interfaceType == 1)
            {
                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "DeviceCount", "0");
                deviceCount = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "IPAddress", "127.0.0.1");
                ipAddress = readValue;

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Port", "1");
                usePort = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Protocol", "0");
                useProtocol = Convert.ToInt16(readValue);

                readValue = ini.GetProfileString("Interface_" + String.Format("({0})", index), "Timeout", "200");
                useTimeout = Convert.ToInt16(readValue);
            }

            // Each device gets its own DeviceIO, read from the same INI file using the interface
            // and device indexes.
            i = 0;
            for (; i < deviceCount; i++)
            {
                DeviceIO io = new DeviceIO(index, i, configFileName);

                // cmdCount sums the interface's commands for its total service count.
                cmdCount += io.CmdCnt;
                // Each device's own command count is saved, not the running sum. For example,
                // devices with 3 and 5 commands save 3 and 5, and the total saved after the loop
                // is 8.
                sm.SaveInterfaceDeviceServiceStartReg(index, i, io.CmdCnt);
                // A single device with IOType 0 is enough to mark the whole interface as
                // backplane.
                if (io.IOType == 0)
                {
                    backplaneBus = 1;
                }
                ioList.Add(io);
            }
            sm.SaveInterfaceTotalServiceCnt(index, cmdCount);
            txt.Close();
        }

        /// <summary>
        /// Initializes hardware only for a device whose ID is "8084", passing its slot location;
        /// any other ID does nothing, and the result is always 0.
        /// </summary>
        private static short Init8K(DeviceIO io)
        {
            short locate = io.SlotLocate;
            string model = io.ID;
            if (model == "8084")
            {
                pac8084WNet.pac8084W.Init(locate);
            }

            return 0;
        }
    }
}
