/*
 * Runs the scan engine by keeping a list of ComPort objects and driving them from two background
 * threads that loop until the static ThreadFlag is cleared. One thread keeps calling DoScan on
 * every port. The other thread compares shared-memory values tied to each port's command list with
 * the last values sent. When an output value changes, or a request bit or register is set, it
 * sends the value either through local I/O card calls or as a text command through the port's
 * ForceCmd. Both threads enumerate the same list, so adding or removing ports while the engine
 * runs makes that enumeration throw; EngineShutDown stops both threads before closing the opened
 * ports.
 */
using System;
using System.Collections;
using System.Threading;
using SharedMemory;        
using WinPacNet;
using pac8084WNet;
using pac8024WNet;
namespace ScanEngine
{
	internal class ThreadManager : CollectionBase
	{
		/// <summary>
		/// Static, so a single flag is shared by every ThreadManager instance; both worker loops
		/// test it on each pass, and it keeps EngineStartup and EngineShutDown from acting twice.
		/// </summary>
		public static bool ThreadFlag;
		private Thread  EngineThread;
        private Thread MemoryThread;
        /// <summary>
		/// Add ComPort to the thread manager
		/// <param name='com'>ComPort object; type ComPort</param>
		/// </summary>
        public short Add(ComPort com)
        {
            // Returns the new count, so the added port sits at the returned value minus one.
            List.Add(com);
            return (short)List.Count;
        }
		/// <summary>
		/// Remove ComPort from the thread manager
		/// <param name='index'>Index of the ComPort; type short</param>
		/// </summary>
		public short RemoveAt(short index)
        {
            // An out-of-range index returns -1 and leaves the list unchanged; otherwise the port
            // is removed, later ports shift down one index, and the new count is returned.
            if (index < 0 || index >= List.Count)
            {
                return -1;
            }
            else
            {
                List.RemoveAt(index);
                return (short)List.Count;
            }
        }
		/// <summary>
		/// Get ComPort from the thread manager
		/// <param name='index'>ComPort index; type short</param>
		/// </summary>
		public ComPort this[short index]
        {
            get
            {
                // There is no range check here, so an invalid index throws from the underlying
                // list.
                return ((ComPort)List[index]);
            }
            set
            {
                List[index] = value;
            }
        }
		/// <summary>
		/// Start the engine
		/// </summary>
		public void EngineStartup()
		{
			if(!ThreadFlag)
			{
				// Before the threads start, the values 1 and 0 are written into two consecutive AO
				// registers of shared memory, starting at offset 30000.
				SharedMemOperator SM = new SharedMemOperator();
                Int16[] w = new Int16[2];
                w[0] = 1;
                w[1] = 0;
                SM.WriteInt16Regs(_RegType.tAO, 30000, 2, w);
                // Start a new thread.
                ThreadFlag = true;
				// The flag is set before either thread starts, because both loops exit as soon as
				// they see it false.
				EngineThread = new Thread(new ThreadStart(ScanEngineCycle));
				EngineThread.Start();
				// Priority is raised only after Start, and only for the scan thread; the memory
				// thread keeps the default priority.
				EngineThread.Priority = ThreadPriority.AboveNormal;
                MemoryThread = new Thread(new ThreadStart(MemoryLoop)); 
                MemoryThread.Start();
			}
		}
		/// <summary>
		///Stop the engine
		/// </summary>
		public void EngineShutDown()
		{
			if(ThreadFlag)
			{
				// The flag is cleared first so that both loops would end on their own. Abort then
				// interrupts any sleep or call in progress, and Join waits for each thread to
				// finish before the ports are closed.
				ThreadFlag = false;
                MemoryThread.Abort();
                MemoryThread.Join();
				EngineThread.Abort();
				EngineThread.Join();
			}
			// If the ports be opened, close they.
			foreach(ComPort com in List)
			{
				// This runs even when the engine was never started, and only ports that report
				// Opened are closed.
				if(com.Opened)
				{
					com.ClosePort();
				}
			}	
		}
		/// <summary>
		/// Command service procedure
		/// </summary>
		private void ScanEngineCycle()
		{
			// Both pauses are in milliseconds: 5 after each port's DoScan and 2 after each full
			// pass, or 1000 per pass while the list is empty. For example, three ports give at
			// least 3×5+2 = 17 ms of sleep per pass, plus the time DoScan takes.
			UInt16 CmdSpacing = 5;
			UInt16 ThreadSpacing = 2;
			while(ThreadFlag)
			{
				if (List.Count > 0)
				{
					// scan cycle
					foreach(ComPort _com in List)
                    {
                        _com.DoScan();
						System.Threading.Thread.Sleep(CmdSpacing);
					}
				}
				else
				{
					// Idle service
					System.Threading.Thread.Sleep(1000);
				}
				// Sleep time
				System.Threading.Thread.Sleep(ThreadSpacing);
			}
		}

        private void MemoryLoop()
        {
            short j;
            float ReadAOFloat = 0.0f;
            byte[] readByte;
            short[] readInt16;
            string AOSlotStr="";
            while (ThreadFlag)
            {
                // The 1 ms sleeps at each level keep this loop from spinning, but they add up;
                // with 50 commands a port costs at least 50 ms per pass.
                System.Threading.Thread.Sleep(1);
                if (List.Count > 0)
                {
                    // scan cycle
                    foreach (ComPort _com in List)
                    {
                        System.Threading.Thread.Sleep(1);
                        // Commands are processed only for ports whose StartUpdate is set.
                        if (_com.StartUpdate)
                        {
                            // The count is read once per port pass.
                            int Count = _com.cmdList.Count;
                            for (j = 0; j < Count; j++)
                            {
                                System.Threading.Thread.Sleep(1);
                                CmdInfo _cmdInfo = (CmdInfo)_com.cmdList[j];
                                DeviceIO _ioInfo = (DeviceIO)_com.ioList[_cmdInfo.searchIndex];
                                // The module address is formatted as two upper-case hex digits,
                                // e.g. NetAddress 5 gives "05", and forms the address part of
                                // every text command built below.
                                AOSlotStr = string.Format("{0:X2}", _ioInfo.NetAddress);
                                // serviceType picks the action: 1 and 3 send output values only
                                // when they change, 4, 5 and 9 act once on a request bit, and 10
                                // acts once on a request register. Any other value does nothing
                                // here.
                                if (_cmdInfo.serviceType == 1)
                                {
                                    // The buffer holds DOCh bytes; ReadBits fills it from the tDI
                                    // area, and MISC.BitToInt32 packs it into DecData.
                                    Int16 nBytes = _ioInfo.DOCh;
                                    byte[] memoryData = new byte[nBytes];
                                    _com.memOperator.ReadBits(_RegType.tDI, _cmdInfo.memoryOffset, _cmdInfo.effectCount, memoryData);
                                    UInt32 DecData = MISC.BitToInt32(nBytes, memoryData);
                                    // Only a changed value is sent. PreDOVal is updated after
                                    // sending, on both paths, so the value is not sent again until
                                    // memory changes.
                                    if (_ioInfo.PreDOVal != DecData)
                                    {
                                        // IOType 0 writes through local WinPAC calls and opens and
                                        // closes a uart handle on every write; any other IOType
                                        // builds a text command for ForceCmd.
                                        if (_ioInfo.IOType == 0)
                                        {
                                            IntPtr hCOM = WinPAC.uart_Open("");
                                            WinPAC.pac_WriteDO(hCOM, _ioInfo.SlotLocate, _ioInfo.DOCh, DecData);
                                            WinPAC.uart_Close(hCOM);
                                        }
                                        else
                                        {
                                            // The value MISC.getByte returns for the channel count
                                            // picks the hex width. A result of 1 gives one digit
                                            // when nBytes is at most 4 and two digits otherwise, 2
                                            // gives four digits, and 4 gives eight. For example,
                                            // address "05" with 4 channels and DecData 10 gives
                                            // "@05A".
                                            int BitCount = MISC.getByte(nBytes);
                                            switch (BitCount)
                                            {
                                                case 1:
                                                    if (nBytes <= 4)
                                                    {
                                                        _cmdInfo.forwardCmd = "@" + AOSlotStr + string.Format("{0:X1}", DecData & 0x0f);
                                                    }
                                                    else
                                                    {
                                                        _cmdInfo.forwardCmd = "@" + AOSlotStr + string.Format("{0:X2}", DecData & 0xff);
                                                    }
                                                    break;
                                                case 2:
                                                    _cmdInfo.forwardCmd = "@" + AOSlotStr + string.Format("{0:X4}", DecData & 0xffff);
                                                    break;
                                                case 4:
                                                    _cmdInfo.forwardCmd = "@" + AOSlotStr + string.Format("{0:X8}", DecData & 0xffffffff);
                                                    break;
                                            }
                                            _com.ForceCmd(_cmdInfo);
                                        }
                                        _ioInfo.PreDOVal = DecData;
                                    }

                                }
                                else if (_cmdInfo.serviceType == 3)
                                {
                                    Int16 AOType = _ioInfo.AOCh;
                                    // The channel is the single decimal digit at position 4 of
                                    // cmdStr and indexes PreAOVal; a non-digit at that position
                                    // makes Convert throw.
                                    Int16 aoCh = Convert.ToInt16(_cmdInfo.cmdStr.Substring(4, 1));
                                    readInt16 = new Int16[1];
                                    // One register is read into readInt16[0]. Its value converted
                                    // by useTypeCode is used for the change check and the text
                                    // commands, while local cards receive the raw register value.
                                    _com.memOperator.ReadInt16Regs((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readInt16);
                                    ReadAOFloat = ToAOFloat(_cmdInfo.useTypeCode, readInt16[0]);
                                     if (_ioInfo.PreAOVal[aoCh] != ReadAOFloat)
                                    {
                                        if (_ioInfo.IOType == 0)
                                        {
                                            // A writeTypeCode of 0 selects the voltage output
                                            // call; any other value selects the current output
                                            // call.
                                            if (_cmdInfo.writeTypeCode == 0)
                                            {
                                                pac8024W.VoltageOut_Hex(_ioInfo.SlotLocate, aoCh, readInt16[0]);
                                            }
                                            else
                                            {
                                                pac8024W.CurrentOut_Hex(_ioInfo.SlotLocate, aoCh, readInt16[0]);
                                            }
                                        }
                                        else
                                        {
                                            if (AOType == 2)
                                            {//4-20mA 010.0xx type
                                                // For example, address "05", channel 0 and a value
                                                // of 12.5 give "#05012.500".
                                                _cmdInfo.forwardCmd = "#" + AOSlotStr + aoCh.ToString() + string.Format("{0:00.000}", ReadAOFloat);
                                            }
                                            else
                                            {
                                                if (AOType == 4)
                                                {
                                                    // Non-negative values get an explicit "+" and
                                                    // negative values keep their "-". For example, 2.34
                                                    // on channel 1 of "05" gives "#051+02.340", and
                                                    // -2.34 gives "#051-02.340".
                                                    if (ReadAOFloat >= 0)
                                                    {//-10~+10v +002.34v
                                                        _cmdInfo.forwardCmd = "#" + AOSlotStr + aoCh.ToString() + "+" + string.Format("{0:00.000}", ReadAOFloat);
                                                    }
                                                    else
                                                    {
                                                        _cmdInfo.forwardCmd = "#" + AOSlotStr + aoCh.ToString() + string.Format("{0:00.000}", ReadAOFloat);
                                                    }
                                                }
                                            }
                                            _com.ForceCmd(_cmdInfo);
                                        }
                                        // The value is stored per channel after it is sent, so
                                        // each channel's change check is independent.
                                        _ioInfo.PreAOVal[aoCh] = ReadAOFloat;
                                    }

                                }
                                else if (_cmdInfo.serviceType == 4)
                                {
                                    // The channel is one hex digit at position 3 of cmdStr.
                                    Int16 cfCh = System.Convert.ToInt16(_cmdInfo.cmdStr.Substring(3, 1), 16);
                                    readByte = new byte[1];
                                    _com.memOperator.ReadBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                    // The bit works as a one-shot request: when it reads 1 the
                                    // action runs and the bit is written back as 0, so each set
                                    // fires once. For example, channel 2 on "05" gives "$0562".
                                    if (readByte[0] == 1)
                                    {
                                        if (_ioInfo.IOType == 0)
                                        {
                                            pac8084W.ClrCnt((int)_ioInfo.SlotLocate, (int)cfCh);
                                        }
                                        else
                                        {
                                            _cmdInfo.forwardCmd = "$" + AOSlotStr + "6" + string.Format("{0:X1}", cfCh);
                                            _com.ForceCmd(_cmdInfo);
                                        }
                                        readByte[0] = 0;
                                        _com.memOperator.WriteBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                    }
                                }
                                else if (_cmdInfo.serviceType == 5)
                                {
                                    // The channel is one hex digit when DICh is at most 16 and two
                                    // digits otherwise. For example, channel 18 on a larger module
                                    // gives "$05C12". Any value of 1 or more triggers the request,
                                    // and every module goes through ForceCmd because this case has
                                    // no local path.
                                    Int16 IR_Ch;
                                    if (_ioInfo.DICh<=16)
                                    {
                                         IR_Ch = System.Convert.ToInt16(_cmdInfo.cmdStr.Substring(3, 1), 16);
                                    }
                                    else
                                    {
                                        IR_Ch = System.Convert.ToInt16(_cmdInfo.cmdStr.Substring(3, 2), 16);
                                    }
                                    readByte = new byte[1];
                                    _com.memOperator.ReadBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                    if (readByte[0] >= 1)
                                    {
                                        if (_ioInfo.DICh <= 16)
                                        {
                                            _cmdInfo.forwardCmd = "$" + AOSlotStr + "C" + string.Format("{0:X1}", IR_Ch);
                                        }
                                        else
                                        {
                                            _cmdInfo.forwardCmd = "$" + AOSlotStr + "C" + string.Format("{0:X2}", IR_Ch);
                                        }
                                        readByte[0] = 0;
                                        // Clearing readByte beforehand only changes the local
                                        // buffer; the shared bit is reset by the WriteBits call
                                        // after the command has been sent.
                                        _com.ForceCmd(_cmdInfo);
                                        _com.memOperator.WriteBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                    }
                                }
                                else if (_cmdInfo.serviceType == 9)//wdt_init
                                {
                                    // This acts only for modules with at least one DO or AO
                                    // channel; address "05" gives "~051".
                                    if (_ioInfo.DOCh > 0 || _ioInfo.AOCh > 0)
                                    {
                                        readByte = new byte[1];
                                        _com.memOperator.ReadBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                        if (readByte[0] == 1)
                                        {
                                            _cmdInfo.forwardCmd = "~" + AOSlotStr + "1";
                                            readByte[0] = 0;
                                            _com.ForceCmd(_cmdInfo);
                                            _com.memOperator.WriteBits((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readByte);
                                        }
                                    }
                                }
                                else if (_cmdInfo.serviceType == 10)// wdt_enable
                                {
                                    if (_ioInfo.DOCh > 0 || _ioInfo.AOCh > 0)
                                    {
                                        // Register 0 is the request flag and register 1 a value
                                        // that is integer-divided by 100 and sent as two hex
                                        // digits; for example, 2500 becomes 25, which gives
                                        // "~053019".
                                        readInt16 = new Int16[2];
                                        _com.memOperator.ReadInt16Regs((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readInt16);
                                        if (readInt16[0] == 1)
                                        {
                                            _cmdInfo.forwardCmd = "~" + AOSlotStr + "30" + string.Format("{0:X2}", readInt16[1] / 100);
                                            // Both register values are logged before the flag is
                                            // cleared; the write-back below stores the 0 flag and
                                            // leaves register 1 unchanged.
                                            _com.SMLog.SetDeviceWDTInfo(_com.interfaceIndex, _cmdInfo.searchIndex, readInt16[0], readInt16[1]);
                                            readInt16[0] = 0;
                                            _com.ForceCmd(_cmdInfo);
                                            _com.memOperator.WriteInt16Regs((_RegType)_cmdInfo.memoryType, _cmdInfo.memoryOffset, _cmdInfo.effectCount, readInt16);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no ports, the thread prints this line and sleeps 100 ms on every pass.
                    Console.WriteLine("memory sleep\n");
                    System.Threading.Thread.Sleep(100);//Idle service
                }
            }
        }
        /// <summary>
        /// Float number of AO value by type code and data format HEX.
        /// </summary>
        /// <param name="typeCode">Moudule type code</param>
        /// <param name="rawData">Hex value</param>
        float ToAOFloat(Int16 typeCode, Int16 rawData)
        {
            // Maps the raw register onto a range chosen by the type code. Codes 0 and 0x30 map raw
            // 0..32767 to 0–20, 1 and 0x31 to 4–20, 2 and 50 (0x32) to 0–10, and 0x34 to 0–5.
            // Codes 0x33 and 0x35 map -32768..32767 to ±10 and ±5. Any other code returns 0. For
            // example, code 1 with raw 16384 gives 20 − 16×16383/32767 ≈ 12.0002.
            float result = 0.0f;
            switch (typeCode)
            {
                case 0:
                    aoHexToFloat(rawData, 0, 32767, 0f, 20f, ref result);
                    break;

                case 1:
                    aoHexToFloat(rawData, 0, 32767, 4f, 20f, ref result);
                    break;

                case 2:
                    aoHexToFloat(rawData, 0, 32767, 0f, 10f, ref result);
                    break;

                case 0x30:
                    aoHexToFloat(rawData, 0, 32767, 0f, 20f, ref result);
                    break;

                case 0x31:
                    aoHexToFloat(rawData, 0, 32767, 4f, 20f, ref result);
                    break;

                case 50:
                    aoHexToFloat(rawData, 0, 32767, 0f, 10f, ref result);
                    break;

                case 0x33:
                    aoHexToFloat(rawData, -32768, 32767, -10f, 10f, ref result);
                    break;

                case 0x34:
                    aoHexToFloat(rawData, 0, 32767, 0f, 5f, ref result);
                    break;

                case 0x35:
                    aoHexToFloat(rawData, -32768, 32767, -5f, 5f, ref result);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Hex to float
        /// </summary>
        /// <param name="rawData">Hex value</param>
        /// <param name="refBegin">Ref data begin</param>
        /// <param name="refEnd">Ref data end</param>
        /// <param name="targetBegin">Target begin value</param>
        /// <param name="targetEnd">Target end value</param>
        /// <param name="ResultData">Get float value</param>
        private void aoHexToFloat(Int16 rawData, Int16 refBegin, Int16 refEnd, float targetBegin, float targetEnd, ref float ResultData)
        {
            // Linear interpolation measured back from the top, so refEnd maps to targetEnd and
            // refBegin to targetBegin. The subtractions run in int before the float cast, so 32767
            // − (−32768) = 65535 does not overflow. For example, code 0x33 with raw 0 gives 10 −
            // 20×32767/65535 ≈ 0.00015. There is no clamping, so a negative raw value under a
            // 0..32767 code yields less than targetBegin.
            ResultData = targetEnd - ((targetEnd - targetBegin) * ((refEnd - rawData) / ((float)(refEnd - refBegin))));
        }
        #region constructors
        public ThreadManager() : base()
		{
		}
        #endregion
	}
}
