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
            IOType = Read(ini, section, "IOType", "1");
            SlotLocate = Read(ini, section, "SlotLocate", "-1");
            NetAddress = Read(ini, section, "NetAddress", "0");
            DICh = Read(ini, section, "DICh", "0");
            DOCh = Read(ini, section, "DOCh", "0");
            AICh = Read(ini, section, "AICh", "0");
            AOCh = Read(ini, section, "AOCh", "0");
            CFCh = Read(ini, section, "CFCh", "0");
            CmdCnt = Read(ini, section, "CmdCnt", "0");
            PreAOVal = new float[AOCh];

            for (short k = 0; k < CmdCnt; k++)
            {
                string cmdSection = "Command_" + String.Format("({0})_({1})_({2})", interfaceIndex, deviceIndex, k);
                CmdInfo cmd = new CmdInfo();
                cmd.searchIndex = deviceIndex;
                cmd.serviceIndex = k;
                cmd.cmdStr = ini.GetProfileString(cmdSection, "cmdStr", "");
                cmd.serviceType = Read(ini, cmdSection, "serviceType", "0");
                cmd.regType = Read(ini, cmdSection, "regType", "0");
                cmd.regOffset = Read(ini, cmdSection, "regOffset", "0");
                cmd.requestCount = Read(ini, cmdSection, "requestCount", "0");
                cmd.dataSize = Read(ini, cmdSection, "dataSize", "0");
                cmd.memoryType = Read(ini, cmdSection, "memoryType", "0");
                cmd.memoryOffset = Read(ini, cmdSection, "memoryOffset", "0");
                cmd.effectCount = Read(ini, cmdSection, "effectCount", "0");
                cmd.slotIndex = Read(ini, cmdSection, "slotIndex", "-1");
                cmd.readTypeCode = Read(ini, cmdSection, "readTypeCode", "0");
                cmd.writeTypeCode = Read(ini, cmdSection, "writeTypeCode", "0");
                cmd.timeOut = Read(ini, cmdSection, "timeOut", "200");
                cmd.updateInterval = Convert.ToUInt32(ini.GetProfileString(cmdSection, "updateInterval", "0"));
                cmd.useProtocol = Read(ini, cmdSection, "useProtocol", "0");
                CmdList.Add(cmd);
            }
        }

        /// <summary>A short value of the config, its default written when the key is missing.</summary>
        private static short Read(IniConfig ini, string section, string key, string defaultValue)
        {
            return Convert.ToInt16(ini.GetProfileString(section, key, defaultValue));
        }
    }
}
