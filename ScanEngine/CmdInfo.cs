/*
 * Bundles the settings and running values of one command as public fields with no methods, so any
 * caller can read or change them directly. Each field starts from a fixed default: most numbers at
 * zero, netAddress at -1, readStatus and writeStatus at 1, and both bool flags false.
 */
namespace ScanEngine
{
    class CmdInfo
    {
        public short searchIndex = 0;//searchIndex是scanEvent内部计算得到
        public long sendTime = 0;
        public long recTime = 0;
        public long interval = 0;
        public short slotIndex = 0;
        /// <summary>
        /// The only field with a negative default; every other number starts at zero or 1.
        /// </summary>
        public short netAddress = -1;
        public short useProtocol = 0;
        public short serviceIndex = 0;      
        public short serviceType = 0;
        public short regType = 0;
        public short regOffset = 0;
        public short requestCount = 0;
        public short dataSize = 0;
        public short memoryType = 0;
        public short memoryOffset = 0;
        public short memorySize = 0;

        //读取数据
        public short readTypeCode = 0;
        public byte readStatus = 1;
        public short effectCount = 0;
        /// <summary>
        /// These strings and byte arrays have no initializer, so they stay null until set.
        /// </summary>
        public string forwardCmd;
        public string forwardRec;
        public byte[] forwardCmdByte;
        public byte[] forwardRecByte;

        //写数据
        public short writeTypeCode = 0;
        public byte writeStatus = 1;
        public string cmdStr;
        public string recStr;
        public byte[] cmdBytes;
        public byte[] recBytes;

        //读和写数据的公共变量
        public short useTypeCode = 0;
        public short recLen = 0;
        public short cmdPort = 0;
        public short timeOut = 0;
        public short useCheckSum = 0;
        public short retryCount = 0;
        public bool serviceLock = false;//表示命令已经发出，服务被锁定，这可以保证高速通讯顺利开展；
        public bool ifForceCmd = false;//表示命令已经发出，强制读取数据，因为CF获取数据需要强制性

        //自定义心跳设置
        public uint lastUpdateTime = 0;
        public uint updateInterval = 0;
    }
}
