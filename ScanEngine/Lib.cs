/*
 * Loads bus-scan interface settings from an INI file, builds a PortInterface for each configured
 * interface, and wraps each one in a ComPort that is handed to a ThreadManager for scanning.
 * InitLib must run first. It fills portList, which maps interface index to port number, and pIntf,
 * which maps port number to PortInterface. It also creates the StatusManager that the Get and Save
 * wrappers forward to. Mount, unmount and finish-update calls then reach the ComPort by interface
 * index, and EndLib shuts the engine down and empties each interface's device list.
 */
using System;
using System.Collections;

namespace ScanEngine
{
    class Lib
    {
        /// <summary>
        /// Indexed by port number, not by interface index; the constructor sizes it to 32, so
        /// configured ports must be 0 to 31.
        /// </summary>
        PortInterface[] pIntf;
        ThreadManager TM;
        short interfaceCount;
        /// <summary>
        /// Holds boxed shorts mapping interface index to port number, in the order InitLib reads
        /// interfaces; every index-based method converts through it.
        /// </summary>
        ArrayList portList;
        StatusManager sm;
        /// <summary>
        /// Static so that PortInterface can read it while it is being constructed; it is passed to
        /// StatusManager and to TXT.Open both here and in PortInterface.
        /// </summary>
        public static Boolean needWrite;
        TXT txt;

        // ---------------------------
        // 初始化函数
        // ---------------------------
        public Boolean InitLib(string configFileName, Boolean needAddressMap)
        {
            portList.Clear();

            // 当输入文件名为空串时，使用默认的配置文件名
            if (configFileName == null || configFileName.Length == 0)
            {
                configFileName = "Config.ini";
            }

            // Must be set before the loop below, because each PortInterface reads Lib.needWrite in
            // its field initializers and its constructor.
            needWrite = needAddressMap;

            IniConfig ini = new IniConfig(configFileName);
            if (!ini.isExist())
            {
                Console.WriteLine("找不到总线扫描SDK库需要的配置文件");
                return false;
            }

            // Created here, so the status getters and the Save and Get wrappers below need InitLib
            // to have run first.
            sm = new StatusManager(needAddressMap);

            if (txt.isExist() == needAddressMap)
            {
                txt.DeleteFile();
            }
            txt.Open(needAddressMap);

            txt.WriteLine(" Interface Count ");
            String readValue = "";
            readValue = ini.GetProfileString("Common", "InterfaceCount", "0");
            // Convert.ToInt16 throws on a non-numeric value or one outside the short range; a
            // missing key yields "0", so no interfaces are set up.
            interfaceCount = Convert.ToInt16(readValue);
            // 写参数
            txt.WriteLine(" Interface Count = " + interfaceCount.ToString());
            txt.Head();
            sm.SaveInterfaceCount(interfaceCount);
            txt.Tail();

            // The port is added to portList before SetupInterface(i) runs, because SetupInterface
            // reads portList[i]. If two interfaces name the same port, the later PortInterface
            // replaces the earlier one in pIntf while portList keeps both entries.
            for (Int16 i = 0; i < interfaceCount; i++)
            {
                PortInterface portIntf = new PortInterface(i, configFileName);
                short usePort = portIntf.usePort;
                portIntf.InterfaceStatus = 0;

                portList.Add(usePort);
                pIntf[usePort] = portIntf;

                SetupInterface(i);
            }

            txt.Close();

            return true;
        }

        // ---------------------------
        // 终止函数
        // ---------------------------
        public void EndLib()
        {
            // The engine is shut down first; the device lists of each interface are then cleared
            // in portList order.
            TM.EngineShutDown();
            for (int index = 0; index < portList.Count; index++)
            {
                this.ClearInterface((short)portList[index]);
            }
        }

        public void ClearInterface(short port)
        {
            PortInterface portIntf = pIntf[port];
            portIntf.ClearPortInterfaceIO();
        }

        // 初始化接口
        public void SetupInterface(short interfaceIndex)
        {
            // Converts the interface index to a port number, then builds the ComPort from
            // pIntf[port].
            short port = (short)portList[interfaceIndex];
            ComPort p = new ComPort(port);
            p.interfaceIndex = interfaceIndex;
            // PortInterface sets backplaneBus to 1 when any of its devices has IOType 0.
            if (pIntf[port].backplaneBus > 0)
            {
                p.IsBackPlane = true;
            }
            p.InstallInterface(pIntf[port]);

            // Each device is registered on the ComPort, followed by each of its commands, tagged
            // with that device's IOType.
            for (int index = 0; index < pIntf[port].deviceCount; index++)
            {
                DeviceIO io = (DeviceIO)pIntf[port].ioList[index];
                p.AddDeviceIO(io);
                short cnt = io.CmdCnt;

                for (int i = 0; i < cnt; i++)
                {
                    CmdInfo cmd = (CmdInfo)io.CmdList[i];
                    p.AddServiceCmd(cmd, io.IOType);
                }
            }
            // Later methods fetch this ComPort with TM[interfaceIndex], relying on ComPorts being
            // added here in interface order.
            TM.Add(p);
        }

        // 接口挂载函数
        public Boolean MountInterface(short interfaceIndex)
        {
            short port = (short)portList[interfaceIndex];
            PortInterface portIntf = pIntf[port];
            ComPort p = TM[interfaceIndex];

            //失败就返回失败
            if (!p.OpenPort())
            {
                return false;
            }

            // The engine starts only after the port opens; a failed open returns false without
            // starting it.
            TM.EngineStartup();
            return true;
        }

        public void UnMountInterface(short interfaceIndex)
        {
            short port = (short)portList[interfaceIndex];
            ComPort p = TM[interfaceIndex];
            p.ClosePort();
        }

        // 为读操作新开的函数
        public Boolean FinishUpdateData(short interfaceIndex)
        {
            short port = (short)portList[interfaceIndex];

            ComPort p = TM[interfaceIndex];

            return p.FinishUpdateData();
        }


        public uint GetInterfaceStatus(short interfaceIndex, ref short openStatus, ref short runStatus, ref short deviceCount, ref Int32 serialScanTime)
        {
            return sm.GetInterfaceStatus(interfaceIndex, ref openStatus, ref runStatus, ref deviceCount, ref serialScanTime);
        }

        public uint GetInterfaceCount(ref short[] portArray, ref short interfaceCnt)
        {
            return sm.GetInterfaceCount(ref portArray, ref interfaceCnt);
        }

        public uint GetDeviceInfo(short interfaceIndex, short deviceIndex, ref short serviceCnt, ref short errorSeriveCnt, ref short ifWDTEnabled, ref short wdtTimeout, ref short wdtStatus)
        {
            return sm.GetDeviceInfo(interfaceIndex, deviceIndex, ref serviceCnt, ref errorSeriveCnt, ref ifWDTEnabled, ref wdtTimeout, ref wdtStatus);
        }

        public uint GetServiceInfo(short interfaceIndex, short deviceIndex, short serviceIndex, ref short writeStatus, ref short readStatus)
        {
            return sm.GetServiceInfo(interfaceIndex, deviceIndex, serviceIndex, ref writeStatus, ref readStatus);
        }

        public void GetInterfaceDeviceList(short interfaceIndex, ref short deviceCnt, ref String[] deviceID)
        {
            // The caller's deviceID array must already hold at least deviceCount elements; it is
            // filled in ioList order.
            short port = (short)portList[interfaceIndex];
            deviceCnt = pIntf[port].deviceCount;
            for (int index = 0; index < deviceCnt; index++)
            {
                DeviceIO io = (DeviceIO)pIntf[port].ioList[index];
                deviceID[index] = io.ID;
            }
        }

        // 保存和读取扫描循环延时
        public void SaveScanLoopDelay(ushort innerPara, ushort outerPara)
        {
            sm.SaveScanLoopDelay(innerPara, outerPara);
        }

        public uint GetScanLoopDelay(ref ushort innerPara, ref ushort outerPara)
        {
            return sm.GetScanLoopDelay(ref innerPara, ref outerPara);
        }

        // 保存和读取扫描循环初始次数
        public void SaveScanCNT(short interfaceIndex, short type, ushort cnt)
        {
            sm.SaveScanCNT(interfaceIndex, type, cnt);
        }

        public uint GetScanCNT(short interfaceIndex, short type, ref short cnt)
        {
            return sm.GetScanCNT(interfaceIndex, type, ref cnt);
        }


        // 设置8K扫描类型
        public void Set8KScanType(short type)
        {
            sm.Set8KScanType(type);
        }


        // 得到8K扫描类型
        public void Get8KScanType(ref short type)
        {
            sm.Get8KScanType(ref type);
        }


        public Lib()
        {
            // Room for 32 PortInterfaces, indexed by port number.
            pIntf = new PortInterface[32];
            TM = new ThreadManager();
            portList = new ArrayList();
            // A relative path, so it resolves against the process's current directory.
            txt = new TXT(@".\config\Port.txt");
        }
    }
}
