/*
 * Runs one serial I/O interface as a polled state machine: DoScan does one step per call, either
 * sending the next command or collecting bytes of the pending reply, and it must be called again
 * until the reply or its timeout arrives. Commands queued by ForceCmd go out before the next entry
 * of the scan list, which OpenPort copies from cmdList into cmdArr, so commands and device entries
 * must be added before the port is opened. A reply is framed by carriage return in recBuf, matched
 * to CurCmdInfo, and UpdateIOData parses its ASCII fields into shared-memory registers and records
 * a status code through StatusManager. Entries whose device has IOType 0 are not sent on the port;
 * Do8K reads those modules directly through the WinPAC, 8017H and 8084W libraries. A first full
 * pass of the list behaves differently from later passes, which StartUpdate and StartUPFlag track.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using pac8017HNet;
using pac8084WNet;
using WinPacNet;
using SharedMemory;
namespace ScanEngine
{
	/// <summary>
	/// Owns one SerialPort plus the command and device lists that feed it; the list fields are
	/// public and are filled through AddServiceCmd and AddDeviceIO.
	/// </summary>
	class ComPort
	{
		/// <summary>
		/// Copied from the installed PortInterface and used as the interface key in every
		/// StatusManager call.
		/// </summary>
		public short interfaceIndex = 0;
		/// <summary>
		/// Set by OpenPort; while true, finishing a pass of the scan list turns StartUpdate on.
		/// </summary>
		bool IsMaster = false;
		/// <summary>
		/// True until the DoScan call that sees StartUpdate set; reply handling treats replies
		/// differently while it is still true, and ClosePort sets it back.
		/// </summary>
		public bool StartUPFlag = true;
		/// <summary>
		/// False during the first pass of the scan list. Once true, service types 1, 3 and 10 are
		/// no longer sent and other commands are gated by their update interval.
		/// </summary>
		public bool StartUpdate = false;
		const string lib = "SharedMemory.dll";
		/// <summary>
		/// A port number equal to this marks the port as the backplane in the constructor.
		/// </summary>
		short BACKPLANE = 1;
		/// <summary>
		/// Forced commands from ForceCmd. DoScan dequeues one per send and only scans cmdArr while
		/// this queue is empty.
		/// </summary>
		System.Collections.Queue HiQ = new System.Collections.Queue();
		/// <summary>
		/// Last slot passed to pac_ChangeSlot, so the slot is switched only when it changes; -1
		/// makes the first slotted command switch.
		/// </summary>
		short preSlotIndex = -1;
		/// <summary>
		/// Scan commands in the order added; OpenPort copies this list into cmdArr.
		/// </summary>
		public System.Collections.ArrayList cmdList;
		/// <summary>
		/// Device entries; a CmdInfo.searchIndex is a position in this list, so each device must be
		/// added before any command that refers to it is scanned.
		/// </summary>
		public System.Collections.ArrayList ioList;
		/// <summary>
		/// Snapshot of cmdList made by OpenPort; commands added afterwards are not in it until
		/// OpenPort runs again.
		/// </summary>
		CmdInfo[] cmdArr;
		/// <summary>
		/// Subset of cmdList added with ioType 0; Do8K walks it.
		/// </summary>
		public System.Collections.ArrayList cmd8KList;
		public System.Collections.ArrayList io8KList;
		/// <summary>
		/// Set on the first successful OpenPort and cleared by ClosePort; it gates the one-time
		/// setup in OpenPort.
		/// </summary>
		bool threadRun = false;
		Thread thread8K;
		PortInterface pInterface = null;
		/// <summary>
		/// Position in cmdArr of the next scanned command; it goes back to 0 at the end of each
		/// pass.
		/// </summary>
		int cmdListIndex = 0;
		/// <summary>
		/// Round-robin position used only by the one-command-per-call branch of Do8K.
		/// </summary>
		int cmd8KIndex = 0;
		SerialPort _IOPort = new SerialPort();
		/// <summary>
		/// The command whose reply or timeout DoScan is waiting for while CanSendCmd is false.
		/// </summary>
		CmdInfo CurCmdInfo;
		/// <summary>
		/// Latest 32-bit counter value per [slot, channel]; 8 slots by 16 channels, so SlotLocate
		/// must be below 8.
		/// </summary>
		int[,] gLongData;
		public bool IsBackPlane;
		int _baudRate;
		int _parity;
		int _stopBits;
		int _dataBits;
		string _portName;
		public bool Opened;
		/// <summary>
		/// True means the next DoScan call may send; false means a reply is pending and DoScan
		/// reads bytes and checks the timeout instead.
		/// </summary>
		public bool CanSendCmd;
		public bool WaitToSend;
		/// <summary>
		/// Last complete reply text; GetRecStr hands it out once and clears it.
		/// </summary>
		string recString;
		/// <summary>
		/// Bytes of the reply being built up across DoScan calls; recLen counts those stored so
		/// far.
		/// </summary>
		byte[] recBuf;
		short recLen;
		/// <summary>
		/// Set when a forced write gets an error reply, so the next good read-back of a service
		/// type 1 or 3 command is applied to shared memory even during the first pass.
		/// </summary>
		bool RetryOutputReadBack;
		public StatusManager SMLog;
		public SharedMemOperator memOperator;
		/// <summary>
		/// Tick at which the current command was sent; DoScan compares it with CurCmdInfo.timeOut.
		/// </summary>
		uint scanTime;
		/// <summary>
		/// Start tick of the current 10-second window in which Do8K calls are counted.
		/// </summary>
		uint scan8KTime;
		/// <summary>
		/// Start tick of the current scan pass; the pass duration is stored when cmdListIndex
		/// wraps.
		/// </summary>
		uint interfaceScanTime;
		uint interface8KTime;
		/// <summary>
		/// Number of Do8K calls in the current 10-second window.
		/// </summary>
		uint scan8KLoopCnt;
		uint scan87KLoopCnt;
		uint amountTime;
		uint doScanCnt;
		uint doScanTime;

		/// <summary>
		/// Appends to cmdList and, when ioType is 0, also to cmd8KList; ioType comes from the
		/// caller and is not checked against the device. Returns the new cmdList count.
		/// </summary>
		public int AddServiceCmd(CmdInfo cmd, short ioType)
		{
			this.cmdList.Add(cmd);
			if (ioType == 0)
			{
				this.cmd8KList.Add(cmd);
			}
			return this.cmdList.Count;
		}

		/// <summary>
		/// Appends the device and mirrors IOType 0 devices into io8KList; the returned count minus
		/// one is the searchIndex commands must use for it.
		/// </summary>
		public int AddDeviceIO(DeviceIO io)
		{
			this.ioList.Add(io);
			if (io.IOType == 0)
			{
				this.io8KList.Add(io);
			}
			return this.ioList.Count;
		}

		/// <summary>
		/// Must run before DoScan completes a pass, because the end-of-pass step writes into
		/// pInterface, which starts as null.
		/// </summary>
		public void InstallInterface(PortInterface pI)
		{
			this.pInterface = pI;
			this.interfaceIndex = pI.interfaceIndex;
			this.scanTime = GetTickCount();
		}

		/// <summary>
		/// Only cmdList is cleared; cmd8KList and the cmdArr snapshot keep their entries. Always
		/// returns 0.
		/// </summary>
		public int ClearServiceCmd()
		{
			this.cmdList.Clear();
			return this.cmdList.Count;
		}
        /// <summary>
        /// Builds the port name from the number, so 3 gives "COM3", and sets 115200 baud, 8 data
        /// bits, no parity, one stop bit; parity 0 and stop bits 1 are later cast straight to the
        /// Parity and StopBits enums. The second group of assignments repeats the first, so the
        /// later values are the ones that hold.
        /// </summary>
        public ComPort(short portNum)
        {
            this.cmdList = new System.Collections.ArrayList();
            this.ioList = new System.Collections.ArrayList();
            this.cmd8KList = new System.Collections.ArrayList();
            this.io8KList = new System.Collections.ArrayList();
            this.gLongData = new int[8, 16];
            this._baudRate = 115200;
            this._stopBits = 1;
            this._dataBits = 8;
            this._portName = "";
            this.CanSendCmd = true;
            this.recString = "";
            recBuf = new byte[1024];
            SMLog = new StatusManager(false);
            memOperator = new SharedMemOperator();
            this.cmdList.Clear();
            // Port number 1 is the backplane.
            if (portNum == this.BACKPLANE)
            {
                this.IsBackPlane = true;
            }
            this._baudRate = 115200;
            this._parity = 0;
            this._stopBits = 1;
            this._dataBits = 8;
            this._portName = "COM" + portNum.ToString();
        }
		//二代IO处理
		private void Do8K()
		{
			// scanMode is fixed at 1, so every call takes the loop branch below and reads all of
			// cmd8KList.
			short scanMode = 1;

			this.scan8KLoopCnt++;

			// GetTickCount counts milliseconds, so the loop count is saved about every 10 s,
			// truncated to its low 16 bits, and the window restarts. The unsigned subtraction
			// stays correct across a tick-counter wrap.
			if (GetTickCount() - this.scan8KTime > 10000)
			{
				this.SMLog.SaveScanCNT(this.interfaceIndex, 0, (UInt16)(this.scan8KLoopCnt & 0xFFFF));
				this.scan8KTime = GetTickCount();
				this.scan8KLoopCnt = 0;
			}

			if (scanMode == 0)
			{
				// One command per call, round-robin through cmd8KList by cmd8KIndex.
				CmdInfo curCmd = (CmdInfo)(cmd8KList[cmd8KIndex]);

				DeviceIO curIO = (DeviceIO)ioList[curCmd.searchIndex];
				if (curIO.IOType == 0)
				{
					switch (curCmd.serviceType)
					{
						// Only service type 0 is handled; any other service type does nothing.
						case 0: // DI
							if (curCmd.cmdStr.Length >= 3)
							{
								// The first three characters of cmdStr choose the module handler;
								// for "0P2" and "0P4" the fourth character is also read, so such
								// commands need at least four characters or Substring throws.
								switch (curCmd.cmdStr.Substring(0, 3))
								{
									case "0P0":
										UInt32 diVal = 0, ioVal = 0;
										// A handle is opened for each read and closed right after
										// it.
										IntPtr hCom = WinPacNet.WinPAC.uart_Open("");

										// With no DO channels a plain DI read is made; otherwise
										// pac_ReadDIO is used and only the DI value is kept.
										if (curIO.DOCh == 0)
											WinPAC.pac_ReadDI(hCom, curIO.SlotLocate, curIO.DICh, ref diVal);
										else
											WinPAC.pac_ReadDIO(hCom, curIO.SlotLocate, curIO.DICh, curIO.DOCh, ref diVal, ref ioVal);
										WinPAC.uart_Close(hCom);

										// The bit array is sized by the DI channel count, filled
										// from diVal by MISC.ToBinary, then written as
										// requestCount bits at regOffset.
										byte[] bits = new byte[curIO.DICh];
										MISC.ToBinary(curIO.DICh, diVal, ref bits);
										memOperator.WriteBits((_RegType)curCmd.regType, curCmd.regOffset, curCmd.requestCount, bits);
										break;
									case "0P2": // 8017H
										if (curIO.ID == "8017H")
										{
											short aiVal = 0;
											short isSE = -1;
											// The jumper reading decides the channel count: 1
											// means 16 channels, anything else 8.
											pac8017HW.SingleEndJumper(curIO.SlotLocate, ref isSE);
											short MAX_CH = 0;
											// The channel is one hex digit, so "0P2A" gives 10,
											// which is read only when the jumper reports 16
											// channels.
											short ch = Convert.ToInt16(curCmd.cmdStr.Substring(3, 1), 16);

											if (isSE == 1)
												MAX_CH = 16;
											else
												MAX_CH = 8;

											if (ch < MAX_CH)
											{
												short[] wReadData = new short[1];
												pac8017HW.ReadAIHex(curIO.SlotLocate, ch, curCmd.readTypeCode, ref aiVal);
												wReadData[0] = aiVal;
												memOperator.WriteInt16Regs((_RegType)curCmd.regType, curCmd.regOffset, curCmd.requestCount, wReadData);
											}
										}
										break;
									case "0P4": // 8084W
										if (curIO.ID == "8084W")
										{
											short chVal = 0;
											ushort uiSIG_InLevel = 0;
											uint pdCnt = 0;
											int cntVal = 0;
											// Only the first two words are filled, with the low
											// word first: a count of 0x00012345 gives
											// shortValue[0] = 0x2345 and shortValue[1] = 0x0001.
											short[] shortValue = new short[16];
											Int32 sch = Convert.ToInt16(curCmd.cmdStr.Substring(3, 1), 16);
											// readTypeCode picks the counter mode; any other code
											// leaves both words 0 but still writes them.
											switch (curCmd.readTypeCode)
											{
												case 0: // PluseDir
													pac8084W.ReadPulseDir(curIO.SlotLocate, sch, ref cntVal, ref chVal);
													this.gLongData[curIO.SlotLocate, sch] = cntVal;
													shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
													shortValue[0] = (short)(cntVal & 0xFFFF);
													break;
												case 1: //UpDown
													pac8084W.ReadUpDown(curIO.SlotLocate, sch, ref cntVal, ref chVal);
													this.gLongData[curIO.SlotLocate, sch] = cntVal;
													shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
													shortValue[0] = (short)(cntVal & 0xFFFF);
													break;
												case 2: //Freq
													pac8084W.ReadFreq(curIO.SlotLocate, sch, ref pdCnt);
													// The unsigned period count is kept as Int32, so
													// values above Int32.MaxValue are stored as negative
													// numbers.
													this.gLongData[curIO.SlotLocate, sch] = (Int32)pdCnt;
													shortValue[1] = (short)((pdCnt >> 16) & 0xFFFF);
													shortValue[0] = (short)(pdCnt & 0xFFFF);
													break;
												case 3: // UpCNT
													pac8084W.ReadUpCnt(curIO.SlotLocate, sch, ref pdCnt, ref uiSIG_InLevel);
													this.gLongData[curIO.SlotLocate, sch] = (Int32)pdCnt;
													shortValue[1] = (short)((pdCnt >> 16) & 0xFFFF);
													shortValue[0] = (short)(pdCnt & 0xFFFF);
													break;
												case 4: //ABPhase
													pac8084W.ReadABPhase(curIO.SlotLocate, sch, ref cntVal, ref chVal);
													this.gLongData[curIO.SlotLocate, sch] = cntVal;
													shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
													shortValue[0] = (short)(cntVal & 0xFFFF);
													break;
											}

											memOperator.WriteInt16Regs((_RegType)curCmd.regType, curCmd.regOffset, curCmd.requestCount, shortValue);
										}
										break;
									// These module codes are accepted but nothing is read for
									// them.
									case "0P6": // 8024H

										break;
									case "0P7": // 8024H_DAC

										break;
									default:
										Console.WriteLine("Found an error in Scan A Module");
										break;
								}
								// Moves on to the next command and wraps to 0 after the last one.
								this.cmd8KIndex++;
								if (cmd8KIndex >= this.cmd8KList.Count)
								{
									cmd8KIndex = 0;
								}
							}
							break;
					}
				}
			}
			else
			{
				// Reads every IOType 0 command in a single call; cmd8KIndex is only checked for
				// wrap here.
				foreach (CmdInfo cmd in cmd8KList)
				{
					DeviceIO io = (DeviceIO)this.ioList[cmd.searchIndex];
					if (io.IOType == 0)
					{
						switch (cmd.serviceType)
						{
							case 0: // DI
								if (cmd.cmdStr.Length >= 3)
								{
									switch (cmd.cmdStr.Substring(0, 3))
									{
										case "0P0":
											UInt32 diVal = 0, ioVal = 0;
											IntPtr hCom = WinPacNet.WinPAC.uart_Open("");

											if (io.DOCh == 0)
												WinPAC.pac_ReadDI(hCom, io.SlotLocate, io.DICh, ref diVal);
											else
												WinPAC.pac_ReadDIO(hCom, io.SlotLocate, io.DICh, io.DOCh, ref diVal, ref ioVal);
											WinPAC.uart_Close(hCom);

											byte[] bits = new byte[io.DICh];
											MISC.ToBinary(io.DICh, diVal, ref bits);
											memOperator.WriteBits((_RegType)cmd.regType, cmd.regOffset, cmd.requestCount, bits);
											break;
										case "0P2": // 8017H
											if (io.ID == "8017H")
											{
												short aiVal = 0;
												short isSE = -1;
												pac8017HW.SingleEndJumper(io.SlotLocate, ref isSE);
												short MAX_CH = 0;
												short ch = Convert.ToInt16(cmd.cmdStr.Substring(3, 1), 16);

												if (isSE == 1)
													MAX_CH = 16;
												else
													MAX_CH = 8;

												if (ch < MAX_CH)
												{
													short[] wReadData = new short[1];
													pac8017HW.ReadAIHex(io.SlotLocate, ch, cmd.readTypeCode, ref aiVal);
													wReadData[0] = aiVal;
													memOperator.WriteInt16Regs((_RegType)cmd.regType, cmd.regOffset, cmd.requestCount, wReadData);
												}
											}
											break;
										case "0P4": // 8084W
											if (io.ID == "8084W")
											{
												short chVal = 0;
												ushort uiSIG_InLevel = 0;
												uint pdCnt = 0;
												int cntVal = 0;
												short[] shortValue = new short[16];
												Int32 sch = Convert.ToInt16(cmd.cmdStr.Substring(3, 1), 16);
												switch (cmd.readTypeCode)
												{
													case 0: // PluseDir
														pac8084W.ReadPulseDir(io.SlotLocate, sch, ref cntVal, ref chVal);
														this.gLongData[io.SlotLocate, sch] = cntVal;
														shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
														shortValue[0] = (short)(cntVal & 0xFFFF);
														break;
													case 1: //UpDown
														pac8084W.ReadUpDown(io.SlotLocate, sch, ref cntVal, ref chVal);
														this.gLongData[io.SlotLocate, sch] = cntVal;
														shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
														shortValue[0] = (short)(cntVal & 0xFFFF);
														break;
													case 2: //Freq
														pac8084W.ReadFreq(io.SlotLocate, sch, ref pdCnt);
														this.gLongData[io.SlotLocate, sch] = (Int32)pdCnt;
														shortValue[1] = (short)((pdCnt >> 16) & 0xFFFF);
														shortValue[0] = (short)(pdCnt & 0xFFFF);
														break;
													case 3: // UpCNT
														pac8084W.ReadUpCnt(io.SlotLocate, sch, ref pdCnt, ref uiSIG_InLevel);
														this.gLongData[io.SlotLocate, sch] = (Int32)pdCnt;
														shortValue[1] = (short)((pdCnt >> 16) & 0xFFFF);
														shortValue[0] = (short)(pdCnt & 0xFFFF);
														break;
													case 4: //ABPhase
														pac8084W.ReadABPhase(io.SlotLocate, sch, ref cntVal, ref chVal);
														this.gLongData[io.SlotLocate, sch] = cntVal;
														shortValue[1] = (short)((cntVal >> 16) & 0xFFFF);
														shortValue[0] = (short)(cntVal & 0xFFFF);
														break;
												}

												memOperator.WriteInt16Regs((_RegType)cmd.regType, cmd.regOffset, cmd.requestCount, shortValue);
											}
											break;
										case "0P6": // 8024H

											break;
										case "0P7": // 8024H_DAC

											break;
										default:
											Console.WriteLine("Found an error in Scan A Module");
											break;
									}
									if (cmd8KIndex >= this.cmd8KList.Count)
									{
										cmd8KIndex = 0;
									}
								}
								break;


						}
					}
				}
			}
		}
		/// <summary>
		/// One step of the port state machine per call: send a forced or scanned command, or read
		/// reply bytes and check the timeout.
		/// </summary>
		public void DoScan()
		{
			// Nothing happens until OpenPort has succeeded.
			if (!Opened)
			{
				return;
			}
			if (this.CanSendCmd)
			{
				if (this.HiQ.Count > 0)
				{
					CurCmdInfo = (CmdInfo)HiQ.Dequeue();
					// Forced commands are writes, so their reply conversions use writeTypeCode.
					CurCmdInfo.useTypeCode = CurCmdInfo.writeTypeCode;
					// Slot -1 means the command needs no slot switch.
					if (this.preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
					{
						WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
						this.preSlotIndex = CurCmdInfo.slotIndex;
					}
					if (_IOPort.IsOpen)
					{
						// Every command ends with carriage return (13).
						_IOPort.Write(CurCmdInfo.forwardCmd + ((char)13));
						CanSendCmd = false;
					}
					else
					{
						// With the port closed the dequeued command is not sent and CanSendCmd
						// stays true, so the next call moves on.
						CanSendCmd = true;
					}
					// Marks the pending reply as belonging to a write, so its status is saved
					// under kind 1 and its payload is not parsed.
					CurCmdInfo.ifForceCmd = true;
					scanTime = GetTickCount();
				}
				else
				{
					if (this.cmdList.Count > 0)
					{
						// Scanned commands come from the cmdArr snapshot, not from cmdList.
						CurCmdInfo = ((CmdInfo)cmdArr[cmdListIndex]);
						CurCmdInfo.useTypeCode = CurCmdInfo.readTypeCode;

						DeviceIO ioarr = (DeviceIO)ioList[CurCmdInfo.searchIndex];
						// IOType 0 modules are read through the local bus libraries in Do8K,
						// not over the serial port, so no reply is awaited.
						if (ioarr.IOType == 0)
						{
							// Do8K reads every cmd8KList entry in one call, so each IOType 0 entry
							// reached in the scan list triggers a full read of all of them.
							Do8K();
							cmdListIndex++;
							CanSendCmd = true;
						}
						else
						{
							if (StartUpdate)
							{
								// After the first pass, service types 1, 3 and 10 are skipped here
								// and are not sent.
								if (CurCmdInfo.serviceType != 1 && CurCmdInfo.serviceType != 3 && CurCmdInfo.serviceType != 10)
								{
									if (CurCmdInfo.cmdStr.Length >= 3)
									{
										string cmdStr = CurCmdInfo.cmdStr;
										CurCmdInfo.ifForceCmd = false;
										scanTime = GetTickCount();
										if (this.preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
										{
											WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
											this.preSlotIndex = CurCmdInfo.slotIndex;
										}
										if (_IOPort.IsOpen)
										{
											// A command is resent only once updateInterval ticks
											// have passed: with an interval of 500, last update
											// 1000 and now 1300, 300 < 500, so it is skipped this
											// pass and the port stays free.
											if ((GetTickCount() - CurCmdInfo.lastUpdateTime) >= (CurCmdInfo.updateInterval))
											{
												_IOPort.Write(cmdStr + ((char)13));
												this.cmdArr[cmdListIndex].lastUpdateTime = GetTickCount();
												this.CanSendCmd = false;
											}
											else
											{
												this.CanSendCmd = true;
											}
										}
										else
										{
											this.CanSendCmd = true;
										}
										this.cmdListIndex++;
									}
									else
									{
										// A command shorter than three characters is logged and
										// skipped; CanSendCmd is already true, so the next call
										// goes on.
										Print("CmdStr Not Found" + CurCmdInfo.cmdStr + "Not Found");
										this.cmdListIndex++;
									}
								}
								else
								{
									cmdListIndex++;
									CanSendCmd = true;
								}

							}
							else
							{
								// During the first pass every command is sent regardless of
								// service type or interval, and its lastUpdateTime is stamped.
								if (CurCmdInfo.cmdStr.Length >= 3)
								{
								string chars = CurCmdInfo.cmdStr;
								CurCmdInfo.ifForceCmd = false;
								scanTime = GetTickCount();
								CurCmdInfo.lastUpdateTime = GetTickCount();
								if (this.preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
								{
									WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
									this.preSlotIndex = CurCmdInfo.slotIndex;
								}
								if (_IOPort.IsOpen)
								{
									_IOPort.Write(chars + ((char)13));
									CanSendCmd = false;
								}
								else
								{
									CanSendCmd = true;
								}
								cmdListIndex++;
								}
							}
						}
						// End of a pass: the pass duration is published to the interface and
						// StatusManager, the index rewinds, and the first finished pass turns on
						// StartUpdate.
						if (cmdListIndex >= cmdList.Count)
						{
							this.pInterface.InterfaceScanTime = GetTickCount() - this.interfaceScanTime;
							this.interfaceScanTime = GetTickCount();
							this.SMLog.SaveInterfaceScanTime(this.interfaceIndex, (Int32)this.pInterface.InterfaceScanTime, true);
							cmdListIndex = 0;
							if (this.IsMaster)
							{
								if (!StartUpdate)
								{
									StartUpdate = true;
								}
							}
						}
						if (StartUpdate)
						{
							// StartUPFlag is cleared in the same call that ends the first pass, so
							// the reply to that pass's last command is already handled as a
							// steady-state reply.
							if (StartUPFlag)
							{
								StartUPFlag = false;
							}
						}
					}
					else
					{
						// With no commands the caller is blocked for 3000 ms per call.
						Console.WriteLine("Warning Port {0} Cmd is 0", cmdList.Count);
						System.Threading.Thread.Sleep(3000);
						this.CanSendCmd = true;
					}
				}
			}
			else
			{
				if (_IOPort.IsOpen)
				{
					int readByteCount = 0;
					// The reply is matched against the command that was last sent.
					CmdInfo cInfo = CurCmdInfo;
					DeviceIO io = (DeviceIO)ioList[cInfo.searchIndex];
					try
					{
						// An IOException here is treated as no bytes waiting.
						readByteCount = _IOPort.BytesToRead;
					}
					catch (System.IO.IOException)
					{
					}
					byte[] temp = new byte[readByteCount];
					// The try also covers UpdateIOData, so an exception from parsing a short or
					// malformed reply is swallowed; by then CanSendCmd may already be true.
					try
					{
						if (readByteCount > 0)
						{
							_IOPort.Read(temp, 0, readByteCount);
							for (int i = 0; i < temp.Length; i++)
							{
								// Zero bytes are skipped and never stored.
								if (temp[i] != 0)
								{
									recBuf[recLen] = temp[i];
									// Carriage return ends the reply; it is replaced by 0 so the
									// buffer holds only the reply text.
									if (temp[i] == 13) //Checking that Data End or not
									{
										recBuf[recLen] = 0;
										// A reply starting with '?' or a lone "!" with nothing
										// after it gets status 12. CanSendCmd stays false, so only
										// the timeout check below frees the port.
										if (recBuf[0] == 0x3f || (recLen == 1 && recBuf[0] == 0x21))
										{
											if (!cInfo.ifForceCmd)
											{
												cInfo.readStatus = 12;
												SMLog.SaveInterfaceDeviceCmdStatus(this.interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
											}
											else
											{
												cInfo.writeStatus = 12;
												SMLog.SaveInterfaceDeviceCmdStatus(this.interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 1, 12);
												// For a forced write the timer restarts and the flag
												// marks the command as no longer forced, and the
												// retry flag asks for the next read-back to be
												// applied.
												this.CurCmdInfo = cInfo;
												CurCmdInfo.ifForceCmd = false;
												scanTime = GetTickCount();
												RetryOutputReadBack = true;
											}
											recLen = 0;
											// Leaving the loop drops any further bytes read in
											// this call, since temp is local.
											break;
										}
										else
										{
											// Only the first recLen characters are kept: a reply
											// "!00FF" followed by carriage return gives recLen 5
											// and recString "!00FF".
											this.recString = AscArr2Str(recBuf).Substring(0, recLen);
											cInfo.recLen = recLen;
											cInfo.recStr = this.recString;
											recLen = 0;
											recBuf[0] = 0;
											CanSendCmd = true;
											if (!cInfo.ifForceCmd)
											{
												cInfo.readStatus = 0;
												// The retry read-back is applied only for service
												// types 1 and 3.
												if (RetryOutputReadBack)
												{
													if (cInfo.serviceType == 3 || cInfo.serviceType == 1)
													{
														RetryOutputReadBack = false;
														UpdateIOData(memOperator, this.SMLog, this.interfaceIndex, io, cInfo);
													}
												}
											    // In steady state, types 1 and 3 are applied, type 8
											    // only records success, and every other type resets
											    // retryCount before being applied.
											    if (StartUpdate && !StartUPFlag)
												{
													if (cInfo.serviceType == 1 || cInfo.serviceType == 3 || cInfo.serviceType == 8)
													{
														if (cInfo.serviceType == 3 || cInfo.serviceType == 1)
														{
															UpdateIOData(memOperator, this.SMLog, this.interfaceIndex, io, cInfo);
														}
														else if (cInfo.serviceType == 8)
														{
															SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
														}
													}
													else
													{
														cInfo.retryCount = 0;
														UpdateIOData(memOperator, this.SMLog, this.interfaceIndex, io, cInfo);
													}
												}
												else
												{
													// During the first pass every type except 8 is
													// applied.
													if (cInfo.serviceType != 8)
														UpdateIOData(memOperator, this.SMLog, this.interfaceIndex, io, cInfo);	
												}
											}
											else
											{
												// A good reply to a forced write only records write
												// status 0; its payload is not parsed.
												SMLog.SaveInterfaceDeviceCmdStatus(this.interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 1, 0);
												cInfo.writeStatus = 0;
											}
											break;
									}
									}
									else
									{
										// Before the terminator, a reply must start with '!', '>'
										// or '?'; any other first byte resets the buffer and drops
										// the rest of this chunk.
										if (recBuf[0] != 0x21 && recBuf[0] != 0x3E && recBuf[0] != 0x3f)
										{
											recBuf[0] = 0;
											recLen = 0;
											break;
										}
										else
										{
											recLen++;
										}
									}
								}
							}
						}
					}
					catch (System.Exception)
					{
					}
				}
				// The tick difference is unsigned, so it stays correct across a wrap: with
				// scanTime 4294967000 and now 200 it is 496.
				if (((Int64)(GetTickCount() - scanTime)) >= CurCmdInfo.timeOut)
				{
					DeviceIO ioarr = (DeviceIO)ioList[CurCmdInfo.searchIndex];
					// A forced write that times out gets write status 15.
					if (CurCmdInfo.ifForceCmd)
					{
						CurCmdInfo.writeStatus = 15;
						SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, CurCmdInfo.searchIndex, ioarr.CmdCnt, CurCmdInfo.serviceIndex, 1, 15);
					}
					else
					{
						// Service type 11 timeouts are neither counted as retries nor recorded.
						if (CurCmdInfo.serviceType != 11)
						{
							CurCmdInfo.retryCount++;
							SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, CurCmdInfo.searchIndex, ioarr.CmdCnt, CurCmdInfo.serviceIndex, 0, 15);
						}
					}
					CanSendCmd = true;
				}
			}
			
		}

		/// <summary>
		/// True once a pass has finished with IsMaster set, or if a caller set StartUpdate.
		/// </summary>
		public bool FinishUpdateData()
		{
			return StartUpdate;
		}

		/// <summary>
		/// The command is sent ahead of the scan list on the next DoScan call that is free to send.
		/// </summary>
		public void ForceCmd(CmdInfo cInfo)
		{
			this.HiQ.Enqueue(cInfo);
		}

		/// <summary>
		/// Each reply is handed out once; a second call returns an empty string.
		/// </summary>
		public string GetRecStr()
		{
			string sReturn = this.recString;
			this.recString = "";
			return sReturn;
		}

		/// <summary>
		/// Snapshots cmdList into cmdArr, then reopens the port with the stored settings and
		/// empties both buffers. Returns false on any exception, after recording open status -1.
		/// </summary>
		public bool OpenPort()
		{
			try
			{
				cmdArr = new CmdInfo[cmdList.Count];
				for (int i = 0; i < cmdList.Count; i++)
				{
					cmdArr[i] = (CmdInfo)cmdList[i];
				}

				amountTime = GetTickCount();
				scan8KTime = GetTickCount();
				doScanTime = GetTickCount();

				_IOPort.PortName = _portName;

				// The port is closed first so the new settings take effect on a port that was
				// already open.
				if (_IOPort.IsOpen)
					_IOPort.Close();

				_IOPort.BaudRate = _baudRate;
				_IOPort.DataBits = _dataBits;
				_IOPort.StopBits = (StopBits)_stopBits;
				_IOPort.Parity = (Parity)_parity;


				_IOPort.Open();
				_IOPort.DiscardInBuffer();
				_IOPort.DiscardOutBuffer();
				this.Opened = true;
				IsMaster = true;

				// This setup runs only the first time, or after ClosePort has cleared threadRun.
				if (!threadRun)
				{
					this.CanSendCmd = true;
					threadRun = true;
					scanTime = GetTickCount();
					this.interfaceScanTime = GetTickCount();

					this.SMLog.Set8KScanType(0);
					this.SMLog.SaveInterfaceOpenStatus(this.interfaceIndex, 1, true);
				}
				return true;
			}
			catch (Exception ex)
			{
				this.Print(ex.Message + ex.StackTrace);
				// ClosePort acts only if Opened is still true from an earlier successful open.
				this.ClosePort();
				this.SMLog.SaveInterfaceOpenStatus(this.interfaceIndex, -1, true);
				return false;
			}
		}
		/// <summary>
		/// Milliseconds since the Windows CE system started, as an unsigned value that wraps after
		/// about 49.7 days.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("coredll.dll")]
		static extern UInt32 GetTickCount();

		/// <summary>
		/// Returns true only when the port was open and closed without an exception; false when it
		/// was not open or the close threw. Both paths reset StartUpdate and StartUPFlag, so the
		/// next open repeats a first pass.
		/// </summary>
		public bool ClosePort()
		{
			bool CloseFlag = false;
			if (this.Opened)
			{
				try
				{
					threadRun = false;
					_IOPort.DiscardInBuffer();
					_IOPort.DiscardOutBuffer();
					_IOPort.Close();
					this.Opened = false;
					SMLog.SaveInterfaceOpenStatus(this.interfaceIndex, 0, true);
					StartUpdate = false;
					StartUPFlag = true;
					CloseFlag = true;
				}
				catch (System.Exception ex)
				{
					this.threadRun = false;
					_IOPort.DiscardInBuffer();
					_IOPort.DiscardOutBuffer();
					_IOPort.Close();
					SMLog.SaveInterfaceOpenStatus(this.interfaceIndex, 0, true);
					this.Opened = false;
					StartUpdate = false;
					StartUPFlag = true;
					this.Print(ex.Message);
					CloseFlag = false;
				}
			}
			else
				return false;
			return CloseFlag;
		}

		/// <summary>
		/// Chooses the reply layout from the register type, the service type and the sent command
		/// text in cInfo.cmdStr (named revData here), then parses cInfo.recStr. Characters 1 and 2
		/// of the command form cmdStr, so the command needs at least three characters. Status 0
		/// means applied, 12 a reply without '!' or with the wrong length, 13 a mismatch with the
		/// command.
		/// </summary>
		public void UpdateIOData(SharedMemOperator memOperator, StatusManager SMLog, short interfaceIndex, DeviceIO io, CmdInfo cInfo)
		{
			string revData = cInfo.cmdStr.Trim();
			string cmdStr = revData.Substring(1, 2);
			if (revData.Substring(0, 1) == "?")
			{
				SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 13);
				Console.WriteLine("Error! got slot@{0} cmd:{1} recStr:{2}", cInfo.slotIndex, revData, cInfo.recStr);
			}
			else
			{
				if (cInfo.regType == (short)_RegType.tDI)
				{
					// Byte counts come from MISC.getByte; each byte is two hex digits in the
					// reply.
					short packInValLen = MISC.getByte(io.DICh);
					short packOutValLen = MISC.getByte(io.DOCh);

					if ((cInfo.useProtocol == 0) && io.DICh > 0)
					{
						if (revData == "!" + cmdStr && revData.Length == 3)
						{
							if (cInfo.recStr.Substring(0, 1) == "!")
							{
								// The DI field follows the DO field: if getByte gives 1 for both,
								// "!12AB" yields "AB", so diVal is 0xAB.
								UInt32 diVal = System.Convert.ToUInt32(cInfo.recStr.Substring(1 + (packOutValLen * 2), (packInValLen * 2)), 16);

								byte[] bits = new byte[io.DICh];
								MISC.ToBinary(io.DICh, diVal, ref bits);
								memOperator.WriteBits((_RegType)cInfo.regType, cInfo.regOffset, cInfo.requestCount, bits);
								SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
							}
							else
							{
								SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
								Console.WriteLine("Error! raw data {0}", cInfo.recStr);
							}
						}
					}
				}
				else if (cInfo.regType == (short)_RegType.tDO)
				{
					short packInValLen = MISC.getByte(io.DICh);
					short packOutValLen = MISC.getByte(io.DOCh);
					if (cInfo.useProtocol == 0)
					{
						if (cInfo.serviceType == 1 && io.DOCh > 0 && revData == "!" + cmdStr && revData.Length == 3)
						{
							if (cInfo.recStr.Substring(0, 1) == "!")
							{
								byte[] bits = new byte[io.DOCh];
								// The DO field is the first packOutValLen*2 hex digits after '!';
								// the value is also kept in io.PreDOVal.
								UInt32 ioVal = System.Convert.ToUInt32(cInfo.recStr.Substring(1, packOutValLen * 2), 16);
								io.PreDOVal = ioVal;
								MISC.ToBinary(io.DOCh, ioVal, ref bits);
								memOperator.WriteBits((_RegType)cInfo.regType, cInfo.regOffset, cInfo.requestCount, bits);
								SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
							}
							else
							{
								SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
								Console.WriteLine("Error! raw data {0}", cInfo.recStr);
							}
						}
						// Only bits that read 1 are written, one at a time, so zero bits leave the
						// earlier shared-memory value as it was.
						if (cInfo.serviceType == 6 || cInfo.serviceType == 7)
						{
							if (io.DICh > 0)
							{
								if (revData == "!" + cmdStr + "0P" && revData.Length == 5)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										byte[] bits = new byte[io.DICh];
										byte[] bTemp = new byte[1];
										UInt32 ioVal = System.Convert.ToUInt32(cInfo.recStr.Substring(1 + packOutValLen * 2, packInValLen * 2), 16);
										MISC.ToBinary(io.DICh, ioVal, ref bits);
										for (short i = 0; i < io.DICh; i++)
										{
											if (bits[i] == 1)
											{
												bTemp[0] = 1;
												memOperator.WriteBits((_RegType)cInfo.regType, (short)(cInfo.regOffset + i), 1, bTemp);
											}
										}
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
										Console.WriteLine("Error! raw data");
									}
								}
								else if (revData == "!" + cmdStr + "7E" && revData.Length == 5)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										byte[] bits = new byte[io.DICh];
										byte[] bTemp = new byte[1];
										uint ioVal = System.Convert.ToUInt32(cInfo.recStr.Substring(1 + packOutValLen * 2, packInValLen * 2), 16);
										MISC.ToBinary(io.DICh, ioVal, ref bits);
										for (short i = 0; i < io.DICh; i++)
										{
											if (bits[i] == 1)
											{
												bTemp[0] = 1;
												memOperator.WriteBits((_RegType)cInfo.regType, (short)(cInfo.regOffset + i), 1, bTemp);
											}
										}
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
										Console.WriteLine("Error! raw data");
									}
								}

							}
						}

						// Type 9 takes one hex byte from reply characters 3 and 4; 0x04 sets the
						// device watchdog status to 1 and any other value to 0. The whole byte is
						// passed as the single value written.
						if (cInfo.serviceType == 9 && (io.DOCh > 0 || io.AOCh > 0))
						{
							if (revData == "!" + cmdStr + "0" && revData.Length == 4)
							{
								if (cInfo.recStr.Substring(0, 1) == "!")
								{
									byte[] bTemp = new byte[1];
									bTemp[0] = System.Convert.ToByte(cInfo.recStr.Substring(3, 2), 16);
									if (bTemp[0] == 0x04)
									{
										SMLog.SetDeviceWDTStatus(interfaceIndex, cInfo.searchIndex, 1, true);
									}
									else
									{
										SMLog.SetDeviceWDTStatus(interfaceIndex, cInfo.searchIndex, 0, true);
									}
									memOperator.WriteBits((_RegType)cInfo.regType, cInfo.regOffset, 1, bTemp);
								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
									Console.WriteLine("Error! raw data");
								}
							}
							else if (revData == "!" + cmdStr + "7E" && revData.Length == 5)
							{
								if (cInfo.recStr.Substring(0, 1) == "!")
								{
									byte[] bits = new byte[io.DICh];
									byte[] bTemp = new byte[1];
									uint ioVal = System.Convert.ToUInt32(cInfo.recStr.Substring(1 + packOutValLen * 2, packInValLen * 2), 16);
									MISC.ToBinary(io.DICh, ioVal, ref bits);
									for (short i = 0; i < io.DICh; i++)
									{
										if (bits[i] == 1)
										{
											bTemp[0] = 1;
											memOperator.WriteBits((_RegType)cInfo.regType, (short)(cInfo.regOffset + i), 1, bTemp);
										}
									}
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
									Console.WriteLine("Error! raw data");
								}
							}

						}
					}
				}
				else if (cInfo.regType == (short)_RegType.tAO)
				{
					// hexData must have at least two entries for the DI branches below, and at
					// least AICh entries for the AI branch.
					short[] hexData = new short[(cInfo.requestCount * (cInfo.dataSize / 2))];
					if (cInfo.useProtocol == 0)
					{
						if (io.DICh > 0)
						{
							if (io.DICh <= 16)
							{
								if (revData.Substring(0, 3) == "!" + cmdStr && revData.Length == 4)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										// Five decimal digits parsed as UInt16 and cast to short,
										// so "40000" is stored as -25536.
										hexData[0] = (short)System.Convert.ToUInt16(cInfo.recStr.Substring(3, 5));
										hexData[1] = 0;
										memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, cInfo.dataSize / 2, hexData);
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
										Console.WriteLine("Data Format is Wrong!! {0}", cInfo.recStr);
									}
								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 13);
									Console.WriteLine("Cmd Error! wrong respond with Sent cmd {0}", cInfo.cmdStr);
								}
							}
							else if (io.DICh > 16 && io.DICh <= 32)
							{
								if (revData.Substring(0, 3) == "!" + cmdStr && revData.Length == 5)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										hexData[0] = (short)System.Convert.ToUInt16(cInfo.recStr.Substring(3, 5));
										hexData[1] = 0;
										memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, cInfo.dataSize / 2, hexData);
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
										Console.WriteLine("Data Format is Wrong!! {0}", cInfo.recStr);
									}
								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 13);
									Console.WriteLine("Cmd Error! wrong respond with Sent cmd {0}", cInfo.cmdStr);
								}
							}
						}
						else
						{
							
							if (io.CFCh > 0)
							{
								if (revData.Substring(0, 3) == "!" + cmdStr && revData.Length == 4)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										// The reply carries the high word first but the low word
										// is stored first: "!0001E240" gives hexData[1] = 0x0001
										// and hexData[0] = 0xE240.
										hexData[1] = System.Convert.ToInt16(cInfo.recStr.Substring(1, 4), 16);
										hexData[0] = System.Convert.ToInt16(cInfo.recStr.Substring(5, 4), 16);
										memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, cInfo.dataSize / 2, hexData);
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
										Console.WriteLine("Data Format is Wrong!! {0}", cInfo.recStr);
									}
								}
								else
								{
									Console.WriteLine("Cmd Error! wrong respond with Sent cmd {0}", cInfo.cmdStr);
								}
							}
							else if (io.AICh > 0)
							{
								if (revData == "!" + cmdStr && revData.Length == 3)
								{
									if (cInfo.recStr.Substring(0, 1) == "!")
									{
										// The length must be '!' plus four hex digits per channel,
										// so 8 channels need 33 characters; each group is read as
										// a signed 16-bit value.
										if (cInfo.recLen == (1 + (io.AICh * 4)))
										{
											for (int i = 0; i < io.AICh; i++)
											{
												hexData[i] = System.Convert.ToInt16(cInfo.recStr.Substring(1 + (i * 4), 4), 16);
											}
											memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, ((cInfo.dataSize / 2) * cInfo.requestCount), hexData);
											SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
										}
										else
										{
											SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
											Console.WriteLine("Data Length is not match Cmd=: {0}, raw data! {1}, {2} ", cInfo.cmdStr, cInfo.recLen, cInfo.recStr);
										}
									}
									else
									{
										SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 13);
										Console.WriteLine("Cmd Error! wrong respond with Sent cmd : {0} raw data! {1}", cInfo.cmdStr, cInfo.recStr);
									}
								}
							}
						}
					}
				}
				else if (cInfo.regType == (short)_RegType.tAI)
				{
					short[] hexData = new short[1];
					float[] outFValue = new float[1];
					// IOType 0 devices are read by Do8K, so their replies are not parsed here.
					if (io.IOType != 0)
					{
						if (cInfo.serviceType == 3) //AO Out Data
						{
							if (revData.Substring(0, 4) == "#" + cmdStr + "0" && revData.Length == 5)
							{
								if (cInfo.recStr.Substring(0, 1) == "!")
								{
									// The fifth command character is the AO channel as one hex
									// digit; it indexes io.PreAOVal.
									short ch = System.Convert.ToInt16(revData.Substring(4, 1), 16);
									if (io.AOCh == 2)
									{
										// The value is decimal text parsed with the current
										// culture's number format: six characters when the device
										// has two AO channels, seven otherwise.
										outFValue[0] = System.Convert.ToSingle(cInfo.recStr.Substring(3, 6));
									}
									else
									{
										outFValue[0] = System.Convert.ToSingle(cInfo.recStr.Substring(3, 7));
									}
									io.PreAOVal[ch] = outFValue[0];
									// useTypeCode is readTypeCode for scanned commands, so the AO
									// range of the read type scales the value.
									hexData[0] = ToAOHex(cInfo.useTypeCode, outFValue[0]);
									memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, ((cInfo.dataSize / 2) * cInfo.requestCount), hexData);
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 0);
								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
									Console.WriteLine("Data Format is Wrong!! (AO)");
								}
							}
						} //Read Watchd TimeOut Data
						else if (cInfo.serviceType == 10)
						{
							short[] hexDataWDT = new short[2];
							if (revData.Substring(0, 3) == "#" + cmdStr && revData.Length == 4)
							{
								if (cInfo.recStr.Substring(0, 1) == "!")
								{
									hexDataWDT[0] = System.Convert.ToInt16(cInfo.recStr.Substring(3, 1), 16); //ch: 0~7
									// For example "1A" is 26, which is stored as 2600.
									hexDataWDT[1] = (short)(System.Convert.ToInt16(cInfo.recStr.Substring(4, 2), 16) * 100); // timeOut data unit 100ms
									memOperator.WriteInt16Regs((_RegType)cInfo.regType, cInfo.regOffset, ((cInfo.dataSize / 2) * cInfo.requestCount), hexDataWDT);
									SMLog.SetDeviceWDTInfo(interfaceIndex, cInfo.searchIndex, hexDataWDT[0], hexDataWDT[1]);

								}
								else
								{
									SMLog.SaveInterfaceDeviceCmdStatus(interfaceIndex, cInfo.searchIndex, io.CmdCnt, cInfo.serviceIndex, 0, 12);
									Console.WriteLine("Data Format is Wrong!! (WDT)");
								}
							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Picks the physical range for an AO type code and scales the value into 16-bit counts; an
		/// unknown code returns 0.
		/// </summary>
		short ToAOHex(short typeCode, float rawData)
		{
			short rObj = 0;
			switch (typeCode)
			{
				case 0: // 0~20mA
					aoFloatToHex(rawData, 0, 20, 0, Int16.MaxValue, ref rObj);
					break;
				case 1: // 4~20mA
					aoFloatToHex(rawData, 4, 20, 0, Int16.MaxValue, ref rObj);
					break;
				case 2: // 0~10V
					aoFloatToHex(rawData, 0, 10, 0, Int16.MaxValue, ref rObj);
					break;
				case 0x30:
					aoFloatToHex(rawData, 0, 20, 0, Int16.MaxValue, ref rObj);
					break;
				case 0x31:
					aoFloatToHex(rawData, 4, 20, 0, Int16.MaxValue, ref rObj);
					break;
				case 0x32:
					aoFloatToHex(rawData, 0, 10, 0, Int16.MaxValue, ref rObj);
					break;
				case 0x33:
					// The bipolar ranges map to the full signed range: 0 V gives 32767 - 65535*0.5
					// = -0.5, which truncates to 0.
					aoFloatToHex(rawData, -10, 10, Int16.MinValue, Int16.MaxValue, ref rObj);
					break;
				case 0x34:
					aoFloatToHex(rawData, 0, 5, 0, Int16.MaxValue, ref rObj);
					break;
				case 0x35:
					aoFloatToHex(rawData, -5, 5, Int16.MinValue, Int16.MaxValue, ref rObj);
					break;
			}

			return rObj;
		}

		void aoFloatToHex(float rawData, float refBegin, float refEnd, Int16 targetBegin, Int16 targetEnd, ref short ResultData)
		{
			// Maps rawData linearly from refBegin..refEnd onto targetBegin..targetEnd, and the
			// cast truncates toward zero. With 4~20mA and 12 mA: 32767 - 32767*(8/16) = 16383.5,
			// which becomes 16383. Values outside the range are kept inside the target range.
			ResultData = (Int16)Math.Max(targetBegin, Math.Min(targetEnd, targetEnd - ((targetEnd - targetBegin) * ((refEnd - rawData) / (refEnd - refBegin)))));
		}

		private byte[] HexToByte(string msg)
		{
			msg = msg.Replace(" ", "");
			byte[] comBuffer = new byte[msg.Length / 2];
			for (int i = 0; i < msg.Length; i += 2)
				comBuffer[i / 2] = (byte)Convert.ToByte(msg.Substring(i, 2), 16);
			return comBuffer;
		}
		private string ByteToHex(byte[] comByte)
		{
			StringBuilder builder = new StringBuilder(comByte.Length * 3);
			foreach (byte data in comByte)
				builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));
			return builder.ToString().ToUpper();
		}

		/// <summary>
		/// An empty message prints nothing; anything else is printed on its own line.
		/// </summary>
		public void Print(string msg)
		{
			if (msg.Length == 0)
			{
				Console.Write("");
			}
			else
				Console.WriteLine(msg);
		}

		/// <summary>
		/// The string's UTF-16 bytes are re-encoded as ASCII, and the ASCII encoder replaces
		/// characters it cannot encode with '?'.
		/// </summary>
		public byte[] Str2AscArr(string s)
		{
			return System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, Str2Arr(s));
		}
		public byte[] Str2Arr(string s)
		{
			return (new System.Text.UnicodeEncoding()).GetBytes(s);
		}
		private string AscArr2Str(byte[] b)
		{
			System.Text.Encoding unicode = System.Text.Encoding.Unicode;
			System.Text.Encoding ascii = System.Text.Encoding.ASCII;
			// The receive buffer holds ASCII bytes, so they are widened to UTF-16 before decoding.
			// Bytes after the reply's terminator may be left from an earlier, longer reply, so the
			// caller keeps only the reply's recLen characters.
			byte[] unicodeBytes = System.Text.Encoding.Convert(ascii, unicode, b);
			// The first b.Length bytes of the doubled array are decoded, which gives b.Length/2
			// characters: 512 for the 1024-byte recBuf.
			return unicode.GetString(unicodeBytes, 0, b.Length);
		}
	}
}
