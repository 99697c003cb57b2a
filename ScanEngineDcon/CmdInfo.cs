/*
 * Holds one command's settings and runtime state as public fields with no logic of its own; the
 * memory loop in ThreadManager reads serviceType, memoryType, memoryOffset, effectCount and cmdStr
 * from it, fills forwardCmd, and passes the record to the port's ForceCmd.
 */
using System;

namespace ScanEngine
{
	internal class CmdInfo
	{
		/// <summary>
		/// Index of the DeviceIO entry in the owning port's ioList that this command belongs to.
		/// </summary>
		public Int16 searchIndex;
		public Int64 sendTime;
        public Int64 recTime;
        public Int64 interval;
        public Int16 slotIndex;
        public Int16 netAddress;
        public Int16 useProtocol;
        public Int16 serviceIndex;
        public Int16 serviceType;
        public Int16 regType;
        public Int16 regOffset;      
        public Int16 requestCount;
        public Int16 dataSize;
        public Int16 memoryType;
        public Int16 memoryOffset;
        public Int16 memorySize;
        public Int16 readTypeCode;
        public Byte readStatus;       
        public Int16 effectCount;
        /// <summary>
        /// Text command that the memory loop rebuilds before each ForceCmd call for this record.
        /// </summary>
        public string forwardCmd;
        public string forwardRec;
        public byte[] forwardCmdByte;
        public byte[] forwardRecByte;
        public Int16 writeTypeCode;
        public Byte writeStatus;
        public string cmdStr;
        public string recStr;
        public byte[] cmdBytes;
        public byte[] recBytes;
        public Int16 useTypeCode;
        public Int16 recLen;
        public Int16 cmdPort;
        public Int16 timeOut;
        public Int16 useCheckSum;
        public Int16 retryCount;
        public bool serviceLock;
        public bool ifForceCmd;
        public UInt32 lastUpdateTime;
        public UInt32 updateInterval;
    }
}
