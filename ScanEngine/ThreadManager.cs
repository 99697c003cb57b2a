/*
 * Keeps a list of serial-port objects and runs two background threads over it, both controlled by
 * the static ThreadFlag. The scan thread repeatedly calls DoScan on every port. The memory thread
 * polls each port's command list against shared-memory registers. When a value changes or a
 * request flag is set, it writes directly to a local slot card or builds an ASCII command string
 * and hands it to the port's ForceCmd. Ports are expected to be added before EngineStartup, since
 * both loops iterate the same list. EngineShutDown stops both threads and then closes every open
 * port.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime;
using WinPacNet;
using pac8024WNet;
using pac8084WNet;

namespace ScanEngine
{
    /// <summary>
    /// Typed wrapper over CollectionBase whose items are ComPort objects, shared by the caller and
    /// both worker threads.
    /// </summary>
    internal class ThreadManager : System.Collections.CollectionBase
    {
        /// <summary>
        /// Static, so one flag governs the loops of every ThreadManager instance; both loops test
        /// it once per pass and exit when it is false.
        /// </summary>
        public static bool ThreadFlag = false;
        /// <summary>
        /// Created by EngineStartup and used by EngineShutDown to abort and join the threads; both
        /// are null until startup has run.
        /// </summary>
        private Thread EngineThread, MemoryThread;

        /// <summary>
        /// Returns the count after adding, not the index of the new item: the first Add returns 1.
        /// The cast to short wraps above 32767 items.
        /// </summary>
        public short Add(ComPort com)
        {
            this.List.Add(com);
            return (short)this.List.Count;
        }

        /// <summary>
        /// Returns -1 for an index outside 0..Count-1 and leaves the list unchanged; otherwise
        /// returns the number of items left.
        /// </summary>
        public short RemoveAt(short index)
        {
            if (index < 0 || index >= this.List.Count)
                return (-1);
            this.List.RemoveAt(index);
            return (short)this.List.Count;
        }

        /// <summary>
        /// No range check here; an invalid index reaches the underlying list and throws.
        /// </summary>
        public ComPort this[short index]
        {
            get
            {
                return ((ComPort)this.List[index]);
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// A second call while the engine is running does nothing, because ThreadFlag is already
        /// true. Before the threads start, the values {1, 0} are written to two tAO registers
        /// starting at 30000.
        /// </summary>
        public void EngineStartup()
        {
            if (!ThreadFlag)
            {
                SharedMemory.SharedMemOperator operater = new SharedMemory.SharedMemOperator();
                short[] tempData = new short[2] { 1, 0 };
                // set EngineStatus
                operater.WriteInt16Regs(SharedMemory._RegType.tAO, 30000, 2, tempData);

                // The flag is raised before either thread starts, so both loops see it set on
                // their first test.
                ThreadFlag = true;
                EngineThread = new Thread(new ThreadStart(ScanEngineCycle));
                EngineThread.Start();
                // Priority is raised after Start, so the scan thread may briefly run at normal
                // priority.
                EngineThread.Priority = ThreadPriority.AboveNormal;     //提高服務優先順序

                MemoryThread = new Thread(new ThreadStart(MemoryLoop));
                MemoryThread.Start();
            }// if (!ThreadFlag)
        }

        /// <summary>
        /// Clearing the flag first lets the loops end on their next test. Abort and Join then wait
        /// until each thread has really stopped before any port is closed.
        /// </summary>
        public void EngineShutDown()
        {
            if (ThreadFlag)
            {
                  ThreadFlag = false;
                  MemoryThread.Abort();
                  MemoryThread.Join();
                  EngineThread.Abort();
                  EngineThread.Join();
            }//if (ThreadFlag)
            // Runs even when the engine was never started, so this method also closes ports on its
            // own.
            foreach(ComPort com in this.List)
            {
                if (com.Opened == true)
                {
                    com.ClosePort();
                }
            }
        }

        /// <summary>
        /// One pass calls DoScan on each port with 5 ms between ports, then rests 2 ms. With three
        /// ports a pass sleeps 3×5+2 = 17 ms plus scan time. With no ports a pass sleeps 1000+2 ms.
        /// </summary>
        private void ScanEngineCycle()
        {
            ushort EngineDelay = 5;
            ushort EngineRestTime = 2;
            while (ThreadFlag)
            {
                if (this.List.Count > 0)
                {
                    foreach (ComPort com in this.List)
                    {
                        com.DoScan();
                        Thread.Sleep(EngineDelay);
                    }// foreach (ComPort com in this.List)
                }//if (this.List.Count > 0)
                else
                {
                    Thread.Sleep(1000);//如果沒有要掃描的設備就休息久一點。
                }
                Thread.Sleep(EngineRestTime);
            }//while (ThreadFlag)
        }

        /// <summary>
        /// Pacing loop that sleeps 1 ms before each pass, each port and each command. Ports whose
        /// StartUpdate is false are skipped. For every other port, each CmdInfo is dispatched on
        /// serviceType. Type 1 handles digital outputs, type 3 analog outputs, types 4 and 5 clear
        /// requests, type 9 the local-open request and type 10 the watchdog. Request flags in
        /// shared memory are reset to 0 after the command is sent, so each request is acted on
        /// once.
        /// </summary>
        private void MemoryLoop()
        {
            short i;
            while (ThreadFlag)
            {
                Thread.Sleep(1);
                if (this.List.Count > 0)
                {
                    foreach (ComPort com in this.List)
                    {
                        Thread.Sleep(1);
                        if (com.StartUpdate)
                        {
                            // The command count is taken once per port, before the loop runs.
                            int n = com.cmdList.Count;

                            for (i = 0; i < n; i++)
                            {
                                Thread.Sleep(1);
                                // searchIndex selects the device in the port's ioList that this
                                // command belongs to.
                                CmdInfo cmd = ((CmdInfo)com.cmdList[i]);//取出第i個cmd方法。
                                
                                // find device index
                                DeviceIO dev = ((DeviceIO)com.ioList[cmd.searchIndex]);
                                string fNetAddr;
                                // Two-digit, zero-padded address used as the prefix of every
                                // forwarded command: NetAddress 5 gives "05", while 123 stays
                                // "123".
                                fNetAddr = String.Format("{0:00}", dev.NetAddress);
                                #region DO
                                // Digital outputs are always read from the tDI area, not from
                                // cmd.memoryType. The bits are packed into one UInt32, and
                                // hardware is written only when that value differs from the last
                                // one sent.
                                if (cmd.serviceType == 1)
                                {
                                    short len = (short)(dev.DOCh);
                                    // The buffer is sized by the device's DO channel count, while
                                    // the read length is effectCount.
                                    byte[] data = new byte[len];
                                    UInt32 outData;
                                    com.memOperator.ReadBits(SharedMemory._RegType.tDI, cmd.memoryOffset, cmd.effectCount, data);
                                    outData = MISC.BitToInt32(len, data);
                                    if ((dev.PreDOVal != outData))
                                    {
                                        if ((dev.IOType == 0))
                                        {
                                        // The handle is opened and closed around every single DO
                                        // write.
                                        IntPtr comhook = WinPAC.uart_Open("");
                                        WinPAC.pac_WriteDO(comhook, dev.SlotLocate, dev.DOCh, outData);
                                        WinPAC.uart_Close(comhook);
                                        }//if (dev.IOType == 0)
                                        else //zigBee協定 (for i8246M)
                                        {
                                            // The byte count for len channels decides the CW width
                                            // and mask; three bytes take the full width.
                                            short digiCh = MISC.getByte(len);
                                            // Example: device "05" with len 4 and outData 11 gives
                                            // ":05CW01" + (11 & 0xF) as "0011" = ":05CW010011".
                                            // With len 16 (case 2), outData 300 gives
                                            // ":05CW0300000300". The masked value is written in
                                            // decimal, not hex.
                                            switch (digiCh)
                                            {
                                                case 1:
                                                    if (len <= 4)
                                                    {
                                                        cmd.forwardCmd = ":" + fNetAddr + "CW01" + String.Format("{0:0000}", (((UInt32)outData) & 0x0000000F));
                                                    }
                                                    else
                                                    {
                                                        cmd.forwardCmd = ":" + fNetAddr + "CW02" + String.Format("{0:000000}", (((UInt32)outData) & 0x000000FF));
                                                    }
                                                    break;
                                                case 2:
                                                    cmd.forwardCmd = ":" + fNetAddr + "CW03" + String.Format("{0:00000000}", (((UInt32)outData) & 0x0000FFFF));
                                                    break;
                                                case 3:
                                                case 4:
                                                    cmd.forwardCmd = ":" + fNetAddr + "CWFF" + String.Format("{0:0000000000}", (((UInt32)outData) & 0xFFFFFFFF));
                                                    break;
                                            }
                                            com.ForceCmd(cmd);
                                        }//else
                                        // Updated on both paths, so an unchanged bit pattern is
                                        // not resent on later passes.
                                        dev.PreDOVal = outData;
                                    }//if (dev.PreDOVal != outData)
                                }//if (cmd.serviceType == 1)
                                #endregion
                                else if (cmd.serviceType == 3)
                                {
                                    // The channel digit is the fifth character of cmdStr, parsed
                                    // as decimal. One register is read and converted to
                                    // engineering units only to detect change and to build the
                                    // forwarded text. The local card receives the raw register
                                    // value.
                                    short chNo = dev.AOCh;
                                    short portIndex = Convert.ToInt16(cmd.cmdStr.Substring(4, 1));
                                    short[] data = new short[1];
                                    float outData;

                                    com.memOperator.ReadInt16Regs(
                                        (SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                    outData = ToAOFloat(cmd.useTypeCode, data[0]);
                                    if (dev.PreAOVal[portIndex] != outData)
                                    {
                                        if (dev.IOType == 0)    //8024
                                        {
                                            // writeTypeCode 0 selects voltage output and any other
                                            // value selects current output, both with the raw hex
                                            // value.
                                            if (cmd.writeTypeCode == 0)
                                            {  //Voltage type
                                                pac8024W.VoltageOut_Hex(dev.SlotLocate, portIndex, data[0]);
                                            }
                                            else
                                            {
                                                pac8024W.CurrentOut_Hex(dev.SlotLocate, portIndex, data[0]);
                                            }
                                        }//if (dev.IOType == 0)
                                        else   //zigBee協定 (for i8246M)
                                        {
                                            if (chNo == 2)
                                            {
                                                // Custom numeric formats without a decimal point
                                                // round the float to a whole number: 10.0 on port 1
                                                // gives ":05CW0100010".
                                                cmd.forwardCmd = ":" + fNetAddr + "CW0" + portIndex.ToString() + String.Format("{0:00000}", outData);
                                            }
                                            else if (chNo == 4)
                                            {
                                                // Four-channel devices take an explicit sign. 10.0
                                                // on port 1 gives ":05CW01+00000010", and -5.0 gives
                                                // ":05CW01-000005", where the minus comes from the
                                                // format itself.
                                                if (outData >= 0)
                                                    cmd.forwardCmd = ":" + fNetAddr + "CW0" + portIndex.ToString() + "+" + String.Format("{0:00000000}", outData);
                                                else
                                                    cmd.forwardCmd = ":" + fNetAddr + "CW0" + portIndex.ToString() + String.Format("{0:000000}", outData);
                                            }
                                            com.ForceCmd(cmd);
                                        }//else
                                        // Indexed by the channel digit, so PreAOVal must have at
                                        // least portIndex+1 entries.
                                        dev.PreAOVal[portIndex] = outData;
                                    }
                                }//if (cmd.serviceType == 3) 
                                else if (cmd.serviceType == 4)
                                {
                                    // Channel is the fourth character of cmdStr read as hex, so
                                    // "A" gives 10. The command then sends it in decimal:
                                    // ":05CCR10".
                                    short chNo = Convert.ToInt16(cmd.cmdStr.Substring(3, 1), 16);

                                    byte[] data = new byte[1];
                                    com.memOperator.ReadBits(
                                        (SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);

                                    // Handshake bit: 1 requests a counter clear. The bit is
                                    // written back to 0 after the clear on either path.
                                    if (data[0] == 1)
                                    {
                                        if (dev.IOType == 0)
                                        {
                                            pac8084W.ClrCnt(dev.SlotLocate, chNo);
                                        }// if
                                        else
                                        {
                                            cmd.forwardCmd = ":" + fNetAddr + "CCR" + String.Format("{0:0}", chNo);
                                            com.ForceCmd(cmd);
                                        }
                                        data[0] = 0;
                                        com.memOperator.WriteBits(
                                            (SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                    } //if (data[0] == 1)
                                }//if (cmd.serviceType == 4)
                                else if (cmd.serviceType == 5)
                                {
                                    short chNo;
                                    // Devices with up to 16 DI channels carry one hex digit, and
                                    // larger ones carry two. For example, "1F" gives 31 and is
                                    // sent as ":05CFR31", while channel 5 on a large device is
                                    // sent as ":05CFR05".
                                    if (dev.DICh <= 16)
                                    {
                                        chNo = Convert.ToInt16(cmd.cmdStr.Substring(3, 1), 16);
                                    }
                                    else
                                    {
                                        chNo = Convert.ToInt16(cmd.cmdStr.Substring(3, 2), 16);
                                    }
                                    byte[] data = new byte[1];
                                    com.memOperator.ReadBits(
                                        (SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);

                                    // Unlike type 4, this request is always forwarded as a
                                    // command, whatever IOType is. The flag is cleared after
                                    // ForceCmd.
                                    if (data[0] >= 1)  // if ==1 clear count, if >=1 clear latch
                                    {
                                        if (dev.DICh <= 16)
                                        {
                                            cmd.forwardCmd = ":" + fNetAddr + "CFR" + String.Format("{0:0}", chNo);
                                        }
                                        else
                                        {
                                            cmd.forwardCmd = ":" + fNetAddr + "CFR" + String.Format("{0:00}", chNo);
                                        }
                                        data[0] = 0;
                                        com.ForceCmd(cmd);
                                        com.memOperator.WriteBits((SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                    }//if (data[0] >= 1)
                                }//if (cmd.serviceType == 5)
                                else if (cmd.serviceType == 9) //5018 local open
                                {
                                    // Acts only on devices with at least one DO or AO channel. The
                                    // request fires when the stored value is greater than 1, and
                                    // then ":05ADL" is sent and the value reset to 0.
                                    if ((dev.DOCh > 0) || (dev.AOCh > 0))
                                    {
                                        byte[] data = new byte[1];
                                        com.memOperator.ReadBits(
                                            (SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);

                                        if (data[0] > 1)  // if >1 , local open
                                        {
                                            cmd.forwardCmd = ":" + fNetAddr + "ADL";
                                            data[0] = 0;
                                            com.ForceCmd(cmd);
                                            com.memOperator.WriteBits((SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                        }//if (data[0] > 1)
                                    }
                                }//if (cmd.serviceType == 9) 
                                else if (cmd.serviceType == 10) //5018 WatchDog
                                {
                                    if ((dev.DOCh > 0) || (dev.AOCh > 0))
                                    {
                                        // Two registers: data[0] is the feed request and data[1]
                                        // the timeout. The timeout is divided by 100 with integer
                                        // division, so 3000 gives "WDT0030" and 250 gives
                                        // "WDT0002".
                                        short[] data = new short[2];
                                        com.memOperator.ReadInt16Regs((SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                        if (data[0] == 1)  // if wFeed = 1,新的WatchDog
                                        {
                                            cmd.forwardCmd = ":" + fNetAddr + "WDT" + String.Format("{0:0000}", data[1] / 100);
                                            data[0] = 0;
                                            // The timeout is written back unchanged, and only the
                                            // request register is cleared.
                                            data[1] = data[1];
                                            com.ForceCmd(cmd);
                                            com.memOperator.WriteInt16Regs((SharedMemory._RegType)cmd.memoryType, cmd.memoryOffset, cmd.effectCount, data);
                                            // save wdt info                                      
                                            com.SMLog.SetDeviceWDTInfo(com.interfaceIndex, cmd.searchIndex, data[0], data[1]);
                                        }

                                    }
                                }//if (cmd.serviceType == 10) 
                            }//for (int i = 0; i < n; i++)
                        }//if (com.StartUpdate)
                    }//foreach (ComPort com in this.List)
                }
                else//if (this.List.Count > 0)
                {
                    // With no ports, the loop prints a message and waits 100 ms before the next
                    // pass.
                    Console.WriteLine("Do jumb conn PC");
                    Thread.Sleep(100);
                }//if (this.List.Count > 0)
            }
        }

        /// <summary>
        /// Maps a raw signed 16-bit register to engineering units by type code. Any code not listed
        /// returns 0.
        /// </summary>
        private float ToAOFloat(Int16 typeCode, Int16 rawData)
        {
            // Convert an AO to floating number 
            float resultData = 0;
              switch (typeCode)
              {
                  // Types 0 and 48 (0~20mA, as in ToAOHex) map 0..32767 onto 0..20. Raw 16384
                  // gives about 10.0.
                  case 0:                   /* 0~20mA         */
                      aoHexToFloat(rawData, 0, 32767, 0, 20, ref resultData);
                      break;
                  // 4~20mA: raw 0 gives 4.0, raw 32767 gives 20.0, and raw 16384 gives about 12.0.
                  case 1:                   /* 4~20mA 		 */
                      aoHexToFloat(rawData, 0, 32767, 4, 20, ref resultData);
                      break;
                  case 2:                   /* 0~10V  		 */
                      aoHexToFloat(rawData, 0, 32767, 0, 10, ref resultData);
                      break;
                  case 48:                  /* 0~20mA  		 */
                      aoHexToFloat(rawData, 0, 32767, 0, 20, ref resultData);
                      break;
                  case 49:                  /* 4~20mA  	 */
                      aoHexToFloat(rawData, 0, 32767, 4, 20, ref resultData);
                      break;
                  case 50:                  /* 0~10V  		 */
                      aoHexToFloat(rawData, 0, 32767, 0, 10, ref resultData);
                      break;
                  // Bipolar ranges span -32768..32767. Raw -32768 gives -10.0, raw 32767 gives
                  // 10.0, and raw 0 gives about 0.0003.
                  case 51:                  /* +/-10V  		 */
                      aoHexToFloat(rawData, -32768, 32767, -10, 10, ref resultData);
                      break;
                  case 52:                  /* 0~5V  		 */
                      aoHexToFloat(rawData, 0, 32767, 0, 5, ref resultData);
                      break;
                  case 53:                  /* +/-5V  		 */
                      aoHexToFloat(rawData, -32768, 32767, -5, 5, ref resultData);
                      break;
              }
              return resultData;
        }

        /// <summary>
        /// Linear interpolation measured down from the top end: raw == refEnd returns targetEnd,
        /// and raw == refBegin returns targetBegin. The Int16 differences are computed as int, so
        /// refEnd - refBegin = 65535 does not overflow. Raw values outside the reference range
        /// extrapolate past the target range.
        /// </summary>
        private void aoHexToFloat(
            Int16 rawData, Int16 refBegin, Int16 refEnd, float targetBegin, float targetEnd, ref float ResultData)
        {
            ResultData = targetEnd - ((targetEnd - targetBegin) * ((float)(refEnd - rawData) / (float)(refEnd - refBegin)));
        }

    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Empty attribute with no properties, declared inside System.Runtime.CompilerServices; it
    /// carries no data beyond being applied.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
		public SuppressIldasmAttribute ( )
        {
        }
    }
}

    /// <summary>
    /// May be applied to the listed targets, several times on one element, and is not inherited by
    /// derived types. The class sits in the global namespace, outside any namespace block.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | 
               AttributeTargets.Field | 
               AttributeTargets.Delegate | 
               AttributeTargets.Event | 
               AttributeTargets.Interface | 
               AttributeTargets.Parameter | 
               AttributeTargets.Method | 
               AttributeTargets.Property | 
               AttributeTargets.Struct | 
               AttributeTargets.Class | 
               AttributeTargets.Assembly, 
               Inherited=false,
               AllowMultiple=true)]

    public sealed class ObfuscationAttribute : Attribute
    {
        private bool m_applyToMembers = true;
        private bool m_exclude = true;
        private string m_feature = "all";
        private bool m_strip = true;

        public bool ApplyToMembers
        {
            get
            {
                return m_applyToMembers;
            }
            set
            {
                m_applyToMembers = value;
            }
        }

        public bool Exclude
        {
            get
            {
                return m_exclude;
            }
            set
            {
                m_exclude = value;
            }
        }

        /// <summary>
        /// Stores any string as given, including null; no value is checked.
        /// </summary>
        public string Feature
        {
            get
            {
                return m_feature;
            }
            set
            {
                m_feature = value;
            }
        }

        public bool StripAfterObfuscation
        {
            get
            {
                return m_strip;
            }
            set
            {
                m_strip = value;
            }
        }
    }
