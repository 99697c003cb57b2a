using System;
using System.Collections;

namespace ScanEngine
{
    /// <summary>
    /// One I/O module of an interface, read from the config file: section "Device_(i)_(j)" for
    /// device j of interface i, and one section "Command_(i)_(j)_(k)" per command k, whose keys
    /// are named after the CmdInfo fields. Missing keys get IniConfig's usual default handling.
    /// </summary>
    class DeviceIO
    {
        public string ID = "";
        public short IOType = 1;            // 0: local module in a controller slot; other: remote module on the port
        public short SlotLocate = -1;
        public short NetAddress = 0;
        public short DICh = 0;
        public short DOCh = 0;
        public short AICh = 0;
        public short AOCh = 0;
        public short CFCh = 0;
        public short CmdCnt = 0;
        public ArrayList CmdList = new ArrayList();

        // last output values sent or read back, one per AO channel for PreAOVal
        public UInt32 PreDOVal = 0;
        public UInt32 PreDIVal = 0;
        public float[] PreAOVal;

        public DeviceIO(short interfaceIndex, short deviceIndex, string configFileName)
        {
            IniConfig ini = new IniConfig(configFileName);
            string section = "Device_" + String.Format("({0})_({1})", interfaceIndex, deviceIndex);

            ID = ini.GetProfileString(section, "ID", "");
            IOType = Convert.ToInt16(ini.GetProfileString(section, "IOType", "1"));
            SlotLocate = Convert.ToInt16(ini.GetProfileString(section, "SlotLocate", "-1"));
            NetAddress = Convert.ToInt16(ini.GetProfileString(section, "NetAddress", "0"));
            DICh = Convert.ToInt16(ini.GetProfileString(section, "DICh", "0"));
            DOCh = Convert.ToInt16(ini.GetProfileString(section, "DOCh", "0"));
            AICh = Convert.ToInt16(ini.GetProfileString(section, "AICh", "0"));
            AOCh = Convert.ToInt16(ini.GetProfileString(section, "AOCh", "0"));
            CFCh = Convert.ToInt16(ini.GetProfileString(section, "CFCh", "0"));
            CmdCnt = Convert.ToInt16(ini.GetProfileString(section, "CmdCnt", "0"));
            PreAOVal = new float[AOCh];

            for (short k = 0; k < CmdCnt; k++)
            {
                string cmdSection = "Command_" + String.Format("({0})_({1})_({2})", interfaceIndex, deviceIndex, k);
                CmdInfo cmd = new CmdInfo();
                cmd.searchIndex = deviceIndex;
                cmd.serviceIndex = k;
                cmd.cmdStr = ini.GetProfileString(cmdSection, "cmdStr", "");
                cmd.serviceType = Convert.ToInt16(ini.GetProfileString(cmdSection, "serviceType", "0"));
                cmd.regType = Convert.ToInt16(ini.GetProfileString(cmdSection, "regType", "0"));
                cmd.regOffset = Convert.ToInt16(ini.GetProfileString(cmdSection, "regOffset", "0"));
                cmd.requestCount = Convert.ToInt16(ini.GetProfileString(cmdSection, "requestCount", "0"));
                cmd.dataSize = Convert.ToInt16(ini.GetProfileString(cmdSection, "dataSize", "0"));
                cmd.memoryType = Convert.ToInt16(ini.GetProfileString(cmdSection, "memoryType", "0"));
                cmd.memoryOffset = Convert.ToInt16(ini.GetProfileString(cmdSection, "memoryOffset", "0"));
                cmd.effectCount = Convert.ToInt16(ini.GetProfileString(cmdSection, "effectCount", "0"));
                cmd.slotIndex = Convert.ToInt16(ini.GetProfileString(cmdSection, "slotIndex", "-1"));
                cmd.readTypeCode = Convert.ToInt16(ini.GetProfileString(cmdSection, "readTypeCode", "0"));
                cmd.writeTypeCode = Convert.ToInt16(ini.GetProfileString(cmdSection, "writeTypeCode", "0"));
                cmd.timeOut = Convert.ToInt16(ini.GetProfileString(cmdSection, "timeOut", "200"));
                cmd.updateInterval = Convert.ToUInt32(ini.GetProfileString(cmdSection, "updateInterval", "0"));
                cmd.useProtocol = Convert.ToInt16(ini.GetProfileString(cmdSection, "useProtocol", "0"));
                CmdList.Add(cmd);
            }
        }
    }
}
