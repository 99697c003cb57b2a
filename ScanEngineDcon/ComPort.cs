/*
 * Polls devices on one serial interface and mirrors their data into shared-memory registers,
 * logging per-command status through SMLog. Devices and commands are registered with AddDeviceIO
 * and AddServiceCmd. OpenPort then copies the commands into cmdArr and opens the port, and the
 * caller invokes DoScan repeatedly. DoScan alternates, gated by CanSendCmd, between sending one
 * CR-terminated ASCII command and assembling its reply, which UpdateIOData decodes; ForceCmd
 * entries go out ahead of the round-robin rotation. Devices with IOType 0 are read by Do8K through
 * the WinPAC module libraries instead. After the first full pass, StartUpdate switches sending to
 * per-command intervals.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

namespace ScanEngine
{
    /// <summary>
    /// Scan state lives in instance fields shared by the send phase, the receive phase and
    /// UpdateIOData. CurCmdInfo, scanTime, recBuf and recLen carry one exchange across successive
    /// DoScan calls until CanSendCmd is set true again. One instance owns one SerialPort.
    /// </summary>
    class ComPort
    {
        /// <summary>
        /// OS call
        /// </summary>
        /// <returns></returns>
        [DllImport("coredll.dll")]
        private static extern UInt32 GetTickCount();

        #region "global variable declare"

        /// <summary>
        /// Slot last selected with pac_ChangeSlot. The starting value -1 means none yet, so the
        /// first command carrying a slot index always switches. Later commands switch only when
        /// their slot differs, which saves the call when consecutive commands share a slot.
        /// </summary>
        short preSlotIndex = -1;
        /// <summary>
        /// True until the end of the first full pass after opening. The receive phase uses it
        /// together with StartUpdate to tell the startup pass from steady polling, and ClosePort
        /// sets it back to true.
        /// </summary>
        public bool StartUPFlag = true;
       
        /// <summary>
        /// Commands queued by ForceCmd. Whenever DoScan may send, it dequeues one from here before
        /// touching the rotation, so queued commands go out ahead of the next rotation entry.
        /// </summary>
        Queue HiQ = new Queue();
        /// <summary>
        /// Every registered command, in registration order. OpenPort copies it into cmdArr, which
        /// the rotation in DoScan indexes, and its Count marks the end of a pass.
        /// </summary>
        public ArrayList cmdList = new ArrayList();
        /// <summary>
        /// Registered devices. CmdInfo.searchIndex is a position in this list, so a command's
        /// device is found as ioList[searchIndex]. Devices must therefore be added in the order
        /// their commands refer to.
        /// </summary>
        public ArrayList ioList = new ArrayList();
        /// <summary>
        /// Subset of commands added with ioType 0. Do8K walks this list instead of sending anything
        /// over the port.
        /// </summary>
        public ArrayList cmd8KList = new ArrayList();
        /// <summary>
        /// Subset of devices whose IOType is 0, kept alongside ioList by AddDeviceIO.
        /// </summary>
        public ArrayList io8KList = new ArrayList();
        /// <summary>
        /// Serial port configured and opened only by OpenPort. DoScan checks IsOpen before each
        /// write and read, and sleeps while the port is closed.
        /// </summary>
        SerialPort _IOPort = new SerialPort();
        private const string lib = "SharedMemory_CE6.dll";
        /// <summary>
        /// Last 32-bit counter or frequency read from each 8084 channel, indexed by slot and
        /// channel. SlotLocate must be 0 to 7 and the channel 0 to 15; any other index makes the
        /// store throw IndexOutOfRangeException.
        /// </summary>
        int[,] gLongData = new int[8, 16];

        /// <summary>
        /// Line settings applied by OpenPort; the constructor sets the same values again. The
        /// stop-bit value 0x01 and parity 0 are cast to the StopBits and Parity enums, giving
        /// StopBits.One and Parity.None.
        /// </summary>
        private int _baudRate = 115200;
        private int _stopBits = 0x01;
        private int _dataBits = 8;
        private string _portName = string.Empty;

        /// <summary>
        /// enable/disable the command list update
        /// </summary>
        /// <remarks>
        /// when a command has been sent out, then disable send another command  until
        ///     a response string received
        /// </remarks>
        public bool CanSendCmd = true;

        /// <summary>
        /// string buffer for received 
        /// </summary>
        string recString = string.Empty;
        /// <summary>
        /// all characters from the port
        /// </summary>
        byte[] recBuf = new byte[1024];

        /// <summary>
        /// Status sink for scan counts, scan times, open status and per-command status codes. Every
        /// record is keyed by interfaceIndex.
        /// </summary>
        public StatusManager SMLog = new StatusManager(false);
        /// <summary>
        /// False during the first full pass after OpenPort and true afterwards. Once it is true,
        /// DoScan skips DO, Output and WDTSet commands and sends the others only when their
        /// updateInterval has elapsed. FinishUpdateData reports it.
        /// </summary>
        public bool StartUpdate;
        /// <summary>
        /// Writes decoded values into shared-memory registers, addressed by the register type,
        /// offset and count carried in each CmdInfo.
        /// </summary>
        public SharedMemory.SharedMemOperator memOperator = new SharedMemory.SharedMemOperator();

       
        /// <summary>
        /// Set by the constructor when the port number equals BACKPLANE.
        /// </summary>
        public bool IsBackPlane;
        /// <summary>
        /// Copied from the installed PortInterface. It identifies this interface in every SMLog
        /// call.
        /// </summary>
        public short interfaceIndex;

        /// <summary>
        /// Guards the one-time reset in OpenPort. OpenPort sets it and ClosePort clears it, so
        /// reopening after a close runs the reset again.
        /// </summary>
        private bool threadRun;
        /// <summary>
        /// Array copy of cmdList made by OpenPort. The send phase reads commands from it by
        /// cmdListIndex and stamps lastUpdateTime on its entries.
        /// </summary>
        private CmdInfo[] cmdArr;

        /// <summary>
        /// Set by OpenPort. Only when it is set does finishing a pass turn StartUpdate on.
        /// </summary>
        private bool IsMaster = false;
        private Thread thread8K;
        /// <summary>
        /// Installed by InstallInterface. DoScan writes the measured pass time into it, so it must
        /// be set before the first pass completes.
        /// </summary>
        private PortInterface pInterface;
        /// <summary>
        /// Never assigned here, so it holds the default 0 and only port number 0 sets IsBackPlane.
        /// </summary>
        short BACKPLANE;
        /// <summary>
        /// Position of the next command in cmdArr. The send phase advances it, and it resets to 0
        /// when it reaches cmdList.Count, which ends a pass.
        /// </summary>
        int cmdListIndex = 0;
        int cmd8KIndex = 0;
        /// <summary>
        /// Command whose reply is awaited. It is set when a command is sent and is read by the
        /// receive phase and the timeout check.
        /// </summary>
        CmdInfo CurCmdInfo;
        private int _parity = 0;
        /// <summary>
        /// True between a successful OpenPort and ClosePort. While it is false, ClosePort does
        /// nothing and returns false.
        /// </summary>
        public bool Opened = false;

        /// <summary>
        /// current flag of waiting responsing
        /// </summary>
        public bool WaitToSend = false;

        /// <summary>
        /// Number of reply bytes stored in recBuf so far. It is also the write position for the
        /// next byte and returns to 0 after each CR or discarded reply.
        /// </summary>
        short recLen = 0;
        /// <summary>
        /// Set when a forced write gets an error reply. The next successful read reply of a DO or
        /// Output command clears it and updates shared memory from that reply, whether or not the
        /// startup pass has finished.
        /// </summary>
        bool RetryOutputReadBack = false;

        /// <summary>
        /// Tick of the last send or timeout reset. The receive phase times out when GetTickCount()
        /// minus this reaches CurCmdInfo.timeOut.
        /// </summary>
        UInt32 scanTime;
        /// <summary>
        /// Start of the current 10-second window over which Do8K counts its calls.
        /// </summary>
        UInt32 scan8KTime;
        /// <summary>
        /// Tick at which the current pass began. At the end of a pass, the difference from the
        /// current tick is stored as the interface scan time.
        /// </summary>
        UInt32 interfaceScanTime;
        UInt32 interface8KTime;
        /// <summary>
        /// Number of Do8K calls counted in the current 10-second window.
        /// </summary>
        UInt32 scan8KLoopCnt = 0;
        UInt32 scan87KLoopCnt = 0;
        UInt32 amountTime;
        UInt32 doScanCnt = 0;
        UInt32 doScanTime;

        #endregion

        # region "publiccomport  functions"
        /// <summary>
        /// Builds the port name from the number, so 3 gives "COM3". The port is not opened here;
        /// OpenPort applies these settings.
        /// </summary>
        public ComPort(short portNum)
        {
            cmdList.Clear();
           
            if (portNum == BACKPLANE)
            {
                IsBackPlane = true;
            }
             
            _baudRate = 115200;
            _parity = 0;
            _stopBits = 0x01;
            _dataBits = 8;
            _portName = "COM" + portNum.ToString();
        }

        /// <summary>
        /// Registers a command for the rotation. An ioType of 0 also places it in cmd8KList for
        /// Do8K. Returns the new total, so the first call returns 1. Call it before OpenPort, which
        /// copies cmdList.
        /// </summary>
        public int AddServiceCmd(CmdInfo cmd,short ioType)
        {
            cmdList.Add(cmd);
            if(ioType == 0)//8K
                cmd8KList.Add(cmd);
            return cmdList.Count;
        }

        /// <summary>
        /// Appends a device and returns the new count. The device's position, which is the count
        /// minus one, is what its commands use as searchIndex. Devices with IOType 0 are also kept
        /// in io8KList.
        /// </summary>
        public int AddDeviceIO(DeviceIO io)
        {
            ioList.Add(io);
            if (io.IOType == 0)
                io8KList.Add(io);
            return ioList.Count;
        }

        /// <summary>
        /// Binds the interface object, copies its index for status logging and restarts scanTime.
        /// </summary>
        public void InstallInterface(PortInterface pI)
        {
            pInterface = pI;
            interfaceIndex = pI.interfaceIndex;
            scanTime = GetTickCount();
        }

        /// <summary>
        /// Empties cmdList and returns 0. cmd8KList and the cmdArr copy are left as they are.
        /// </summary>
        public int ClearServiceCmd()
        {
            cmdList.Clear();
            return cmdList.Count;
        }

        #endregion

        /// <summary>
        /// Reads IOType 0 devices directly through the WinPAC, pac8017HW and pac8084W libraries,
        /// with no serial exchange, and writes the results to shared memory. Each call walks the
        /// whole cmd8KList once, pausing 3 ms after each entry. It also counts its own calls and
        /// saves that count to SMLog every 10 seconds.
        /// </summary>
        void Do8K()
        {
            short pass8k = 1;
            scan8KLoopCnt++;
            // Every 10000 ms the call count is saved and restarted. Only the low 16 bits fit the
            // ushort, so 70000 calls would be stored as 4464.
            if (GetTickCount() - scan8KTime > 10000)
            {
                SMLog.SaveScanCNT(interfaceIndex, 0, (ushort)(scan8KLoopCnt & 0xFFFF));
                scan8KTime = GetTickCount();
                scan8KLoopCnt = 0;
            }
                if (pass8k == 0)
                {
                    CmdInfo curCmd = (CmdInfo)cmd8KList[cmd8KIndex];
                    DeviceIO curIO = (DeviceIO)ioList[curCmd.searchIndex];
                    if (curIO.IOType == 0)
                    {
                        switch (curCmd.serviceType)
                        {
                            case (short)PacParameter.ServiceType.DIScan:
                                {
                                    UInt32 pIData = 0;
                                    UInt32 pIOData = 0;
                                    IntPtr uartCtx = WinPacNet.WinPAC.uart_Open("");
                                    if (curIO.DOCh == 0)
                                    {
                                        bool result = WinPacNet.WinPAC.pac_ReadDI(uartCtx, (byte)curIO.SlotLocate, curIO.DICh, ref pIData);
                                    }
                                    else
                                    {
                                        bool result = WinPacNet.WinPAC.pac_ReadDIO(uartCtx, (byte)curIO.SlotLocate, curIO.DICh, curIO.DOCh, ref pIData, ref pIOData);
                                    }
                                    WinPacNet.WinPAC.uart_Close(uartCtx);
                                    curIO.PreDIVal = pIData;
                                    switch (curIO.AOCh)
                                    {
                                        case 2:
                                            curIO.PreAOVal = new float[curIO.AOCh];
                                            break;
                                        case 4:
                                            curIO.PreAOVal = new float[curIO.AOCh];
                                            break;
                                    }
                                    byte[] data = new byte[curIO.DICh];
                                    MISC.ToBinary(curIO.DICh, pIData, ref data);
                                    memOperator.WriteBits((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                }
                                break;
                            case 2:
                                //"#ss[Ci]"
                                {
                                    if (curIO.ID == "8017H")
                                    {
                                        short rawData = 0;
                                        short singleEnd = -1;
                                        pac8017HNet.pac8017HW.SingleEndJumper((int)curIO.SlotLocate,ref singleEnd);
                                        short AIJ1 = 0;
                                        short curCh = System.Convert.ToInt16(curCmd.cmdStr.Substring(3, 1),16);
                                        if (singleEnd == 1)
                                        {
                                            AIJ1 = 16;
                                        }
                                        else
                                        {
                                            AIJ1 = 8;
                                        }
                                        if (curCh < AIJ1)
                                        {
                                            short[] data = new short[1];
                                            pac8017HNet.pac8017HW.ReadAIHex((int)curIO.SlotLocate, curCh, curCmd.readTypeCode, ref rawData);
                                            data[0] = rawData;
                                            memOperator.WriteInt16Regs((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                        }
                                    }
                                }
                                break;

                            case 4: // read  8084 counter
                                {
                                    if (curIO.ID == "8084")
                                    {
                                        short curCh = System.Convert.ToInt16(curCmd.cmdStr.Substring(3, 1),16);

                                        short rawData = 0;

                                        ushort low16 = 0;

                                        int updown = 0;

                                        UInt32 freq = 0;

                                        short[] data = new short[16];

                                        switch (curCmd.readTypeCode)
                                        {
                                            case 0:
                                                pac8084WNet.pac8084W.ReadPulseDir((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                gLongData[curIO.SlotLocate, curCh] = updown;
                                                data[1] = (short)((rawData >> 16) & 0xFFFF);
                                                data[0] = (short)(rawData & 0xFFFF);
                                                break;
                                            case 1:
                                                pac8084WNet.pac8084W.ReadUpDown((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                gLongData[curIO.SlotLocate, curCh] = updown;
                                                data[1] = (short)((rawData >> 16) & 0xFFFF);
                                                data[0] = (short)(rawData & 0xFFFF);
                                                break;
                                            case 2:
                                                pac8084WNet.pac8084W.ReadFreq((int)curIO.SlotLocate, curCh, ref freq);
                                                gLongData[curIO.SlotLocate, curCh] = (int)freq;
                                                data[1] = (short)((freq >> 16) & 0xFFFF);
                                                data[0] = (short)(freq & 0xFFFF);
                                                break;
                                            case 3:
                                                pac8084WNet.pac8084W.ReadUpCnt((int)curIO.SlotLocate, curCh, ref freq, ref low16);
                                                gLongData[curIO.SlotLocate, curCh] = (int)freq;
                                                data[1] = (short)((freq >> 16) & 0xFFFF);
                                                data[0] = (short)(freq & 0xFFFF);
                                                break;
                                            case 4:
                                                pac8084WNet.pac8084W.ReadABPhase((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                gLongData[curIO.SlotLocate, curCh] = updown;
                                                data[1] = (short)((rawData >> 16) & 0xFFFF);
                                                data[0] = (short)(rawData & 0xFFFF);
                                                break;
                                        }
                                        memOperator.WriteInt16Regs((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                    }
                                }
                                break;
                            case (short)PacParameter.ServiceType.DO:
                            case (short)PacParameter.ServiceType.Output:
                                break;
                            default:
                                Console.WriteLine("Not Support I/O Function\n");
                                break;
                        }
                        cmd8KIndex++;
                        if (cmd8KIndex >= cmd8KList.Count)
                            cmd8KIndex = 0;

                    }
                }

                else
                {
                    // Runs every 8K command in one call. Because of the 3 ms pause after each
                    // entry, a list of 10 commands keeps DoScan busy for at least 30 ms.
                    foreach (CmdInfo curCmd in cmd8KList)
                    {
                        DeviceIO curIO = (DeviceIO)ioList[curCmd.searchIndex];
                        // Commands whose device is not IOType 0 are skipped, but they still incur
                        // the 3 ms pause.
                        if (curIO.IOType == 0)
                        {
                            switch (curCmd.serviceType)
                            {
                                // A fresh UART context is opened and closed around each read.
                                // Devices without outputs use pac_ReadDI; otherwise pac_ReadDIO,
                                // which also fills pIOData. pIData becomes the device's PreDIVal
                                // and is expanded by MISC.ToBinary into the DICh-byte array passed
                                // to WriteBits.
                                case (short)PacParameter.ServiceType.DIScan:
                                    {
                                        UInt32 pIData = 0;
                                        UInt32 pIOData = 0;
                                        IntPtr uartCtx = WinPacNet.WinPAC.uart_Open("");
                                        if (curIO.DOCh == 0)
                                        {
                                            bool result = WinPacNet.WinPAC.pac_ReadDI(uartCtx, (byte)curIO.SlotLocate, curIO.DICh, ref pIData);
                                        }
                                        else
                                        {
                                            bool result = WinPacNet.WinPAC.pac_ReadDIO(uartCtx, (byte)curIO.SlotLocate, curIO.DICh, curIO.DOCh, ref pIData, ref pIOData);
                                        }
                                        WinPacNet.WinPAC.uart_Close(uartCtx);
                                        curIO.PreDIVal = pIData;
                                        // Devices with 2 or 4 analog outputs get a fresh,
                                        // zero-filled PreAOVal array of that size on every scan.
                                        // Any other AOCh value leaves PreAOVal unchanged.
                                        switch (curIO.AOCh)
                                        {
                                            case 2:
                                                curIO.PreAOVal = new float[curIO.AOCh];
                                                break;
                                            case 4:
                                                curIO.PreAOVal = new float[curIO.AOCh];
                                                break;
                                        }
                                        byte[] data = new byte[curIO.DICh];
                                        MISC.ToBinary(curIO.DICh, pIData, ref data);
                                        memOperator.WriteBits((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                    }
                                    break;
                                case 2:
                                    //"#ss[Ci]"
                                    {
                                        // Only modules whose ID is "8017H" are read. The jumper
                                        // query sets the channel count: 16 when it reports 1,
                                        // otherwise 8. The channel is the hex digit at position 3
                                        // of cmdStr, so "#01A" gives 10. That channel is skipped
                                        // when the count is 8, and nothing is written for it.
                                        if (curIO.ID == "8017H")
                                        {
                                            short rawData = 0;
                                            short singleEnd = -1;
                                            pac8017HNet.pac8017HW.SingleEndJumper((int)curIO.SlotLocate, ref singleEnd);
                                            short AIJ1 = 0;
                                            short curCh = System.Convert.ToInt16(curCmd.cmdStr.Substring(3, 1), 16);
                                            if (singleEnd == 1)
                                            {
                                                AIJ1 = 16;
                                            }
                                            else
                                            {
                                                AIJ1 = 8;
                                            }
                                            if (curCh < AIJ1)
                                            {
                                                short[] data = new short[1];
                                                // ReadAIHex returns the raw value as one short,
                                                // which is written as a single register.
                                                pac8017HNet.pac8017HW.ReadAIHex((int)curIO.SlotLocate, curCh, (int)curCmd.readTypeCode, ref rawData);
                                                data[0] = rawData;
                                                memOperator.WriteInt16Regs((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                            }
                                        }
                                    }
                                    break;

                                case 4: // read  8084 counter
                                    {
                                        // Only "8084" modules are handled. Every read mode keeps a
                                        // 32-bit value in gLongData and splits it into two
                                        // registers, with the high half in data[1] and the low
                                        // half in data[0]. For 0x00012345, data[1] is 1 and
                                        // data[0] is 0x2345. A readTypeCode outside 0 to 4 still
                                        // writes the zero-filled array.
                                        if (curIO.ID == "8084")
                                        {
                                            short curCh = System.Convert.ToInt16(curCmd.cmdStr.Substring(3, 1), 16);

                                            short rawData = 0;

                                            ushort low16 = 0;

                                            int updown = 0;

                                            UInt32 freq = 0;

                                            short[] data = new short[16];

                                            // Modes 0, 1 and 4 report the value through updown;
                                            // modes 2 and 3 report it through freq. rawData and
                                            // low16 receive second outputs that are not stored.
                                            switch (curCmd.readTypeCode)
                                            {
                                                case 0:
                                                    pac8084WNet.pac8084W.ReadPulseDir((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                    gLongData[curIO.SlotLocate, curCh] = updown;
                                                    data[1] = (short)((updown >> 16) & 0xFFFF);
                                                    data[0] = (short)(updown & 0xFFFF);
                                                    break;
                                                case 1:
                                                    pac8084WNet.pac8084W.ReadUpDown((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                    gLongData[curIO.SlotLocate, curCh] = updown;
                                                    data[1] = (short)((updown >> 16) & 0xFFFF);
                                                    data[0] = (short)(updown & 0xFFFF);
                                                    break;
                                                case 2:
                                                    pac8084WNet.pac8084W.ReadFreq((int)curIO.SlotLocate, curCh, ref freq);
                                                    gLongData[curIO.SlotLocate, curCh] = (int)freq;
                                                    data[1] = (short)((freq >>16) &0xFFFF);
                                                    data[0] = (short)(freq &0xFFFF);
                                                    break;
                                                case 3:
                                                    pac8084WNet.pac8084W.ReadUpCnt((int)curIO.SlotLocate, curCh, ref freq, ref low16);
                                                    gLongData[curIO.SlotLocate, curCh] = (int)freq;
                                                    data[1] = (short)((freq >> 16) & 0xFFFF);
                                                    data[0] = (short)(freq & 0xFFFF);
                                                    break;
                                                case 4:
                                                    pac8084WNet.pac8084W.ReadABPhase((int)curIO.SlotLocate, curCh, ref updown, ref rawData);
                                                    gLongData[curIO.SlotLocate, curCh] = updown;
                                                    data[1] = (short)((updown >> 16) & 0xFFFF);
                                                    data[0] = (short)(updown & 0xFFFF);
                                                    break;
                                            }
                                            memOperator.WriteInt16Regs((SharedMemory._RegType)(int)curCmd.regType, (int)curCmd.regOffset, (int)curCmd.requestCount, data);
                                        }
                                    }
                                    break;
                                // DO and Output commands need no read here, so they end without
                                // writing anything.
                                case (short)PacParameter.ServiceType.DO:
                                case (short)PacParameter.ServiceType.Output:
                                    break;
                                default:
                                    Console.WriteLine("Not Support I/O Function\n");
                                    break;
                            }
                            if (cmd8KIndex >= cmd8KList.Count)
                                cmd8KIndex = 0;
                        }
                        Thread.Sleep(3);
                    }

                }
        }
        /// <summary>
        /// Performs one step of the serial exchange per call, so the caller must call it in a loop.
        /// With CanSendCmd true it sends one command, or runs Do8K for an IOType 0 entry. With
        /// CanSendCmd false it drains received bytes into recBuf, completes and decodes the reply
        /// on CR, and ends the wait on timeout.
        /// </summary>
        public void DoScan()
        {
            if (_IOPort.IsOpen)
            {

                if (CanSendCmd)
                {

                    // Forced commands use writeTypeCode and are marked with ifForceCmd. Their
                    // reply is therefore logged as a write result instead of being decoded.
                    if (HiQ.Count > 0)
                    {
                        CurCmdInfo = (CmdInfo)HiQ.Dequeue();
                        CurCmdInfo.useTypeCode = CurCmdInfo.writeTypeCode;
                        // The slot changes only when it differs from the last one, and a slotIndex
                        // of -1 skips the switch entirely.
                        if (preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
                        {
                            WinPacNet.WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
                            preSlotIndex = CurCmdInfo.slotIndex;
                        }
                        if (_IOPort.IsOpen)
                        {
                            // Every command is terminated with a carriage return. CanSendCmd then
                            // stays false until a CR-terminated reply arrives or the timeout
                            // expires.
                            _IOPort.Write(CurCmdInfo.forwardCmd + "\r");
                            CanSendCmd = false;
                        }
                        else
                        {
                            CanSendCmd = true;
                        }
                        CurCmdInfo.ifForceCmd = true;
                        scanTime = GetTickCount();
                    }
                    else if (cmdList.Count > 0)
                    {
                        // This branch can only be reached with the port open, which only OpenPort
                        // provides, so cmdArr has already been built. Rotation commands use
                        // readTypeCode.
                        CurCmdInfo = (CmdInfo)cmdArr[(int)cmdListIndex];
                        CurCmdInfo.useTypeCode = CurCmdInfo.readTypeCode;
                        DeviceIO curIO = (DeviceIO)ioList[CurCmdInfo.searchIndex];
                        // IOType 0 entries have no serial reply to wait for, so CanSendCmd stays
                        // true and the next call moves straight on.
                        if (curIO.IOType == 0)//8K
                        {
                            Do8K();
                            cmdListIndex++;
                            CanSendCmd = true;
                        }
                        else
                        {
                            // In steady polling, DO, Output and WDTSet commands are skipped. Other
                            // commands are sent only when updateInterval has elapsed since their
                            // lastUpdateTime.
                            if (StartUpdate)
                            {
                                if (CurCmdInfo.serviceType != (short)PacParameter.ServiceType.DO &&
                                    CurCmdInfo.serviceType != (short)PacParameter.ServiceType.Output &&
                                    CurCmdInfo.serviceType != (short)PacParameter.ServiceType.WDTSet)
                                {
                                    // Commands need at least three characters, because
                                    // UpdateIOData reads the address from positions 1 and 2.
                                    if (CurCmdInfo.cmdStr.Length >= 3)
                                    {
                                        string forwardCmd = CurCmdInfo.cmdStr;
                                        CurCmdInfo.ifForceCmd = false;
                                        scanTime = GetTickCount();
                                        if (preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
                                        {
                                            WinPacNet.WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
                                            preSlotIndex = CurCmdInfo.slotIndex;
                                        }
                                        if (_IOPort.IsOpen)
                                        {

                                            // With updateInterval 500, lastUpdateTime 1000 and a
                                            // current tick of 1300, 300 < 500, so the command is
                                            // skipped this pass and CanSendCmd stays true. At tick
                                            // 1500 it is sent and restamped.
                                            if ((GetTickCount() - CurCmdInfo.lastUpdateTime) >= CurCmdInfo.updateInterval)
                                            {
                                                _IOPort.Write(forwardCmd + "\r");
                                                cmdArr[cmdListIndex].lastUpdateTime = GetTickCount();
                                                CanSendCmd = false;
                                            }
                                            else
                                            {
                                                CanSendCmd = true;

                                            }
                                        }
                                        else
                                        {
                                            CanSendCmd = true;
                                        }
                                        cmdListIndex++;
                                    }
                                    else
                                    {
                                        // Commands shorter than three characters are reported and
                                        // skipped. CanSendCmd stays true, so the next call
                                        // continues with the following entry.
                                        Print("Cmd format error [" + CurCmdInfo.cmdStr + " ]");
                                        cmdListIndex++;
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
                                // During the startup pass every command with at least three
                                // characters is sent, including DO, Output and WDTSet, with no
                                // interval check. lastUpdateTime is stamped so that steady polling
                                // measures its first interval from this send.
                                if (CurCmdInfo.cmdStr.Length >= 3)
                                {
                                    string forwardCmd = CurCmdInfo.cmdStr;
                                    CurCmdInfo.ifForceCmd = false;
                                    scanTime = GetTickCount();
                                    CurCmdInfo.lastUpdateTime = GetTickCount();
                                    if (preSlotIndex != CurCmdInfo.slotIndex && CurCmdInfo.slotIndex != -1)
                                    {
                                        WinPacNet.WinPAC.pac_ChangeSlot((byte)CurCmdInfo.slotIndex);
                                        preSlotIndex = CurCmdInfo.slotIndex;
                                    }
                                    if (_IOPort.IsOpen)
                                    {
                                        _IOPort.Write(forwardCmd + "\r");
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
                        // A pass ends when the index reaches cmdList.Count. The ticks elapsed
                        // since the previous end become the interface scan time, and the first
                        // completed pass after OpenPort turns StartUpdate on.
                        if (cmdListIndex >= cmdList.Count)
                        {
                            pInterface.InterfaceScanTime = GetTickCount() - interfaceScanTime;
                            interfaceScanTime = GetTickCount();
                            SMLog.SaveInterfaceScanTime(interfaceIndex, (int)pInterface.InterfaceScanTime, true);
                            cmdListIndex = 0;
                            if (IsMaster && StartUpdate == false)
                            {
                                StartUpdate = true;
                            }

                        }
                        // Both flags flip in the same call that completes the first pass. From the
                        // next reply on, the receive phase treats replies as steady polling.
                        if (StartUpdate && StartUPFlag)
                        {
                            StartUPFlag = false;
                        }
                    }
                    else
                    {
                        // With no commands registered, each call waits 3 s before returning.
                        Console.WriteLine("No Cmd In List={0}", cmdList.Count);
                        Thread.Sleep(3000);
                        CanSendCmd = true;
                    }

                }
                else
                {
                    // Reads whatever bytes have arrived. A reply may span several calls, with
                    // recBuf and recLen keeping the partial reply between them.
                    int toCount = 0;
                    CmdInfo ci = CurCmdInfo;
                    // CurCmdInfo is the command last sent. Its device is looked up here because
                    // status logging needs its CmdCnt.
                    DeviceIO curIO = ((DeviceIO)ioList[ci.searchIndex]);
                    if (_IOPort.IsOpen)
                    {
                        try
                        {
                            // An IOException from BytesToRead leaves toCount at 0, so this call
                            // only checks the timeout.
                            toCount = _IOPort.BytesToRead;
                        }
                        catch (System.IO.IOException e)
                        {
                        }
                        byte[] buf = new byte[toCount];
                        try
                        {
                            if (toCount > 0)
                            {
                                _IOPort.Read(buf, 0, toCount);
                                for (int i = 0; i < buf.Length; i++)
                                {
                                    // NUL bytes are dropped without being stored.
                                    if (buf[i] != 0)
                                    {
                                        // A reply that fills all 1024 bytes without a CR is
                                        // discarded, and the rest of this read is dropped.
                                        if (recLen >= recBuf.Length)
                                        {
                                            recBuf[0] = 0;
                                            recLen = 0;
                                            break;
                                        }
                                        recBuf[recLen] = buf[i];
                                        // On CR the reply ends. The CR slot is overwritten with a
                                        // 0 terminator, and recLen equals the reply length, so for
                                        // "!01" followed by CR it is 3.
                                        if (buf[i] == 0x0d)//0x0d = <CR>
                                        {
                                            recBuf[recLen] = 0;
                                            // A reply starting with '?', or consisting only of
                                            // '!', is logged with status 12 as a read or write
                                            // result and is not decoded. CanSendCmd stays false,
                                            // so the wait ends at the timeout check. For a forced
                                            // write, ifForceCmd is cleared and the timer
                                            // restarted, so the wait ends as a read timeout.
                                            // RetryOutputReadBack then makes the next successful
                                            // DO or Output read update shared memory.
                                            if (recBuf[0] == '?' || (recLen == 1 && recBuf[0] == '!'))
                                            {
                                                // auto retry read operation of output register
                                                if (ci.ifForceCmd == false)
                                                {
                                                    ci.readStatus = 12;
                                                    SMLog.SaveInterfaceDeviceCmdStatus(
                                                        interfaceIndex,
                                                        ci.searchIndex,
                                                        curIO.CmdCnt,
                                                        ci.serviceIndex,
                                                        0,
                                                        12);
                                                }
                                                else// output write cmd
                                                {
                                                    ci.writeStatus = 12;
                                                    SMLog.SaveInterfaceDeviceCmdStatus(
                                                        interfaceIndex,
                                                        ci.searchIndex,
                                                        curIO.CmdCnt,
                                                        ci.serviceIndex,
                                                        1,
                                                        12);
                                                    CurCmdInfo = ci;
                                                    CurCmdInfo.ifForceCmd = false;
                                                    scanTime = GetTickCount();
                                                    RetryOutputReadBack = true;
                                                }
                                                recLen = 0;
                                                break;
                                            }
                                            // The decode runs over the whole 1024-byte buffer.
                                            // Bytes beyond recLen may be left over from an
                                            // earlier, longer reply, so only the reply's recLen
                                            // characters are kept.
                                            recString = AscArr2Str(recBuf).Substring(0, recLen);
                                            // The reply is attached to the command for
                                            // UpdateIOData, and the receiver is reset so the next
                                            // reply starts at recBuf[0]. CanSendCmd is set true at
                                            // once, so the next call may send.
                                            ci.recLen = recLen;
                                            ci.recStr = recString;
                                            recLen = 0;
                                            recBuf[0] = 0;
                                            CanSendCmd = true;
                                            // Read replies are decoded by UpdateIOData. In steady
                                            // polling, DO and Output replies are decoded, ChkSum
                                            // replies only log success, and all others are decoded
                                            // after their retryCount is reset. During the startup
                                            // pass, every reply except ChkSum is decoded.
                                            if (ci.ifForceCmd == false)
                                            {
                                                ci.readStatus = 0;
                                                // auto retry read back of output register and update to share memory
                                                if (RetryOutputReadBack)
                                                {
                                                    if (ci.serviceType == (short)PacParameter.ServiceType.DO ||
                                                        ci.serviceType == (short)PacParameter.ServiceType.Output)
                                                    {
                                                        RetryOutputReadBack = false;
                                                        UpdateIOData(memOperator, SMLog, interfaceIndex, curIO, ci);
                                                    }
                                                }
                                                if (StartUpdate && StartUPFlag == false)
                                                {
                                                    if (ci.serviceType == (short)PacParameter.ServiceType.Output ||
                                                    ci.serviceType == (short)PacParameter.ServiceType.DO ||
                                                    ci.serviceType == (short)PacParameter.ServiceType.ChkSum)
                                                    {
                                                        if (ci.serviceType == (short)PacParameter.ServiceType.DO ||
                                                            ci.serviceType == (short)PacParameter.ServiceType.Output)
                                                        {
                                                            UpdateIOData(memOperator, SMLog, interfaceIndex, curIO, ci);
                                                        }
                                                        else
                                                        {
                                                            if (ci.serviceType == (short)PacParameter.ServiceType.ChkSum)
                                                            {
                                                                SMLog.SaveInterfaceDeviceCmdStatus(
                                                                    interfaceIndex,
                                                                    ci.searchIndex,
                                                                    curIO.CmdCnt,
                                                                    ci.serviceIndex,
                                                                    0,     //0 =>Read Success,1=>Write Success
                                                                    0);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ci.retryCount = 0;
                                                        UpdateIOData(memOperator, SMLog, interfaceIndex, curIO, ci);
                                                    }
                                                }
                                                else
                                                {
                                                    if (ci.serviceType != (short)PacParameter.ServiceType.ChkSum)
                                                    {
                                                        UpdateIOData(memOperator, SMLog, interfaceIndex, curIO, ci);
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // A reply to a forced write is not decoded; it only
                                                // records write success for the command.
                                                SMLog.SaveInterfaceDeviceCmdStatus(
                                                    interfaceIndex,
                                                    ci.searchIndex,
                                                    curIO.CmdCnt,
                                                    ci.serviceIndex,
                                                    1,     //0 =>Read Success,1=>Write Success
                                                    0);
                                                ci.writeStatus = 0;
                                            }
                                            break;
                                        }
                                        else// Not feedback whole of 0x0D
                                        {
                                            // Bytes are kept only when the reply begins with '!',
                                            // '>' or '?'. Any other first byte clears the buffer
                                            // and drops the rest of this read.
                                            if (recBuf[0] == '!' || recBuf[0] == '>' || recBuf[0] == '?')
                                            {
                                                recLen++;
                                            }
                                            else
                                            {
                                                recBuf[0] = 0;
                                                recLen = 0;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    // Checked on every receive call, even one that has just completed a reply.
                    // With timeOut 200, a send at tick 5000 and a check at 5250, 250 >= 200, so
                    // the command is logged with status 15. It counts as a write, or, unless it is
                    // CMDSet, as a read with retryCount incremented. The next send is then
                    // allowed.
                    if ((GetTickCount() - scanTime) >= CurCmdInfo.timeOut)
                    {
                        DeviceIO timeoutIO = (DeviceIO)ioList[CurCmdInfo.searchIndex];
                        if (CurCmdInfo.ifForceCmd)
                        {
                            CurCmdInfo.writeStatus = 15;
                            SMLog.SaveInterfaceDeviceCmdStatus(
                                interfaceIndex,
                                CurCmdInfo.searchIndex,
                                timeoutIO.CmdCnt,
                                CurCmdInfo.serviceIndex,
                                1,     //0 =>Read Success,1=>Write Success
                                15);                            
                        }
                        else if (CurCmdInfo.serviceType != (short)PacParameter.ServiceType.CMDSet)
                        {
                            Console.WriteLine("cmd=[{0}]={1},t[{2}]={3}\n", cmdListIndex, CurCmdInfo.cmdStr, CurCmdInfo.timeOut, GetTickCount() - scanTime);
                            CurCmdInfo.retryCount++;
                            SMLog.SaveInterfaceDeviceCmdStatus(
                                interfaceIndex,
                                CurCmdInfo.searchIndex,
                                timeoutIO.CmdCnt,
                                CurCmdInfo.serviceIndex,
                                0,     //0 =>Read Success,1=>Write Success
                                15);     //0 =>Normal,1=>Err,
                        }

                        scanTime = GetTickCount();
                        CanSendCmd = true;

                    }
                }
            }
            else
            {
                // The port is closed: sleep so that a caller looping on DoScan does not spin.
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Reports whether StartUpdate is on. It turns true at the end of the first full pass after
        /// OpenPort and false again in ClosePort.
        /// </summary>
        public bool FinishUpdateData()
        {
            return StartUpdate;
        }

        /// <summary>
        /// Queues a command to go out ahead of the rotation at the next send step. Its reply is
        /// logged as a write result, not decoded.
        /// </summary>
        public void ForceCmd(CmdInfo cInfo)
        {
            HiQ.Enqueue(cInfo);
        }

        /// <summary>
        /// Returns the last decoded reply string and replaces it with "Empty", so a second call
        /// before another reply returns "Empty". Before any reply has arrived it returns an empty
        /// string.
        /// </summary>
        public string GetRecStr()
        {
            string str = recString;
            recString = "Empty";
            return str;
        }
        /// <summary>
        /// Call this after registering commands. It copies cmdList into cmdArr, restarts the
        /// timers, applies the line settings and opens the port. Returns true on success. On any
        /// exception it prints the message, calls ClosePort, records open status -1 and returns
        /// false.
        /// </summary>
        public bool OpenPort()
        {
            try
            {
                // Create Cmd Array
                cmdArr = new CmdInfo[cmdList.Count];
                for (int x = 0; x < cmdList.Count; x++)
                {
                    cmdArr[x] = (CmdInfo)cmdList[x];
                }
                amountTime = GetTickCount();
                scan8KTime = GetTickCount();
                doScanTime = GetTickCount();
                _IOPort.PortName = this._portName;
                if (_IOPort.IsOpen)
                    _IOPort.Close();
                _IOPort.BaudRate = _baudRate;
                _IOPort.DataBits = _dataBits;
                _IOPort.StopBits = (StopBits)_stopBits;
                _IOPort.Parity = (Parity)_parity;
                _IOPort.Open();

                // Discarding both buffers drops bytes left over from before the open, so the first
                // reply is assembled from a clean buffer.
                _IOPort.DiscardInBuffer();
                _IOPort.DiscardOutBuffer();
                Opened = true;

                // Marks this port as master. DoScan turns StartUpdate on at the end of a pass only
                // when this is set.
                IsMaster = true;
                
                // The reset runs only while threadRun is false, which is on the first open and
                // after each ClosePort. It lets the first DoScan call send immediately and records
                // open status 1.
                if (!threadRun)
                {
                    CanSendCmd = true;
                    threadRun = true;
                    scanTime = GetTickCount();
                    interfaceScanTime = GetTickCount();
                    SMLog.Set8KScanType(0);
                    SMLog.SaveInterfaceOpenStatus(interfaceIndex, 1, true);
                }

                return true;
            }
            catch (Exception ex)
            {
                Print(ex.Message);
                ClosePort();
                
                SMLog.SaveInterfaceOpenStatus(interfaceIndex, -1, true);
                return false;
            }
        }

        
        /// <summary>
        /// Closes an opened port and records status 0. StartUpdate and StartUPFlag are reset so the
        /// next OpenPort starts with a new startup pass. The catch path repeats the same steps,
        /// prints the error and returns false. If the port was never opened, it returns false
        /// without doing anything.
        /// </summary>
        public bool ClosePort()
        {
            if (Opened)
            {
                try
                {
                    threadRun = false;
                    _IOPort.DiscardInBuffer();
                    _IOPort.DiscardOutBuffer();
                    _IOPort.Close();
                    Opened = false;
                    SMLog.SaveInterfaceOpenStatus(interfaceIndex, 0, true);
                    StartUpdate = false;
                    StartUPFlag = true;
                    return true;
                }
                catch (Exception ex)
                {
                    threadRun = false;
                    _IOPort.DiscardInBuffer();
                    _IOPort.DiscardOutBuffer();
                    _IOPort.Close();
                    SMLog.SaveInterfaceOpenStatus(interfaceIndex, 0, true);
                    Opened = false;
                    StartUpdate = false;
                    StartUPFlag = true;
                    Print(ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Decodes the reply in cInfo.recStr according to cInfo.regType and the command text,
        /// writes the values to shared memory and logs status. Each branch checks the command's
        /// shape and the reply's first character; a mismatch logs status 12 or 13 and writes
        /// nothing. Parse errors throw out of this method, and when called from DoScan they land in
        /// the catch-all around its receive loop.
        /// </summary>
        public void UpdateIOData(SharedMemory.SharedMemOperator memOperator, 
            StatusManager SMLog, 
            short interfaceIndex,
            DeviceIO io, 
            CmdInfo cInfo)
        {   
            // destCh is the two-character address after the command's first character, so "@01"
            // gives "01". Each branch rebuilds the expected command from it. The trimmed command
            // needs at least three characters.
            string cmd = cInfo.cmdStr.Trim();
            string destCh = cmd.Substring(1, 2);
            // A command whose own text starts with '?' is logged with status 13 and not decoded.
            if (cmd.Substring(0, 1) == "?")
            {
                SMLog.SaveInterfaceDeviceCmdStatus(
                  interfaceIndex,
                  cInfo.searchIndex,
                  io.CmdCnt,
                  cInfo.serviceIndex,
                  0,     //0 =>Read Success,1=>Write Success
                  13);     //0 =>Normal,1=>Err,
                Console.WriteLine("response error at slot {0} , cmd={1}, rec={2}\n",cInfo.slotIndex,cmd,cInfo.recStr);
                return;
            }
            switch (cInfo.regType)
            {
                case (short)SharedMemory._RegType.tDI://Counter
                    {
                        // For "@"+destCh, the '>' reply is followed by DOLen*2 hex digits of
                        // outputs and then DILen*2 hex digits of inputs, and only the input part
                        // is parsed. With DOLen 1 and DILen 1, ">0F3C" yields 0x3C, which
                        // MISC.ToBinary expands into the DICh-byte array for WriteBits.
                        short DILen = MISC.getByte(io.DICh);
                        short DOLen = MISC.getByte(io.DOCh);
                        if (cInfo.useProtocol == 0)//ASCII
                        {
                            if (io.DICh > 0)
                            {
                                if (cmd == ("@" + destCh) && cmd.Length == 3)
                                {
                                    if (cInfo.recStr.Substring(0, 1) == ">")
                                    {
                                        byte[] Str = new byte[(int)io.DICh];

                                        uint data = Convert.ToUInt32(cInfo.recStr.Substring(1 + DOLen * 2, DILen * 2), 16);
                                        MISC.ToBinary(io.DICh, data, ref Str);
                                        memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)cInfo.regOffset, (int)cInfo.requestCount, Str);
                                        SMLog.SaveInterfaceDeviceCmdStatus(
                                                interfaceIndex,
                                                cInfo.searchIndex,
                                                io.CmdCnt,
                                                cInfo.serviceIndex,
                                                0,     //0 =>Read Success,1=>Write Success
                                                0);     //0 =>Normal,1=>Err,
                                    }
                                    else
                                    {
                                        SMLog.SaveInterfaceDeviceCmdStatus(
                                                interfaceIndex,
                                                cInfo.searchIndex,
                                                io.CmdCnt,
                                                cInfo.serviceIndex,
                                                0,     //0 =>Read Success,1=>Write Success
                                                12);     //0 =>Normal,1=>Err,
                                        Console.WriteLine("\n DI Counter String Check Error= {0}\n", cInfo.recStr);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case (short)SharedMemory._RegType.tDO://Coil
                    {
                        short DILen = MISC.getByte(io.DICh);
                        short DOLen = MISC.getByte(io.DOCh);
                        if (cInfo.useProtocol == 0)//ASCII
                        {
                            #region "DO read/write operation"
                            // For "@"+destCh under the DO service, the output state is the first
                            // DOLen*2 hex digits after '>'. It is kept in PreDOVal and expanded
                            // into the DOCh-byte array written from regOffset.
                            if (cInfo.serviceType == (int)PacParameter.ServiceType.DO)
                            {
                                if (io.DOCh > 0)
                                {
                                    if (cmd == ("@" + destCh) && cmd.Length == 3)
                                    {
                                        if (cInfo.recStr.Substring(0, 1) == ">")
                                        {
                                            byte[] doStatus = new byte[(int)io.DOCh];

                                            uint data = Convert.ToUInt32(cInfo.recStr.Substring(1, DOLen * 2), 16);
                                            io.PreDOVal = data;
                                            MISC.ToBinary(io.DOCh, data, ref doStatus);
                                            memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)cInfo.regOffset, (int)cInfo.requestCount, doStatus);
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                                    interfaceIndex,
                                                    cInfo.searchIndex,
                                                    io.CmdCnt,
                                                    cInfo.serviceIndex,
                                                    0,     //0 =>Read Success,1=>Write Success
                                                    0);     //0 =>Normal,1=>Err,
                                        }
                                        else
                                        {
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                            interfaceIndex,
                                            cInfo.searchIndex,
                                            io.CmdCnt,
                                            cInfo.serviceIndex,
                                            0,     //0 =>Read Success,1=>Write Success
                                            12);     //0 =>Normal,1=>Err,
                                            Console.WriteLine("\n DI Counter String Check Error= {0}\n", cInfo.recStr);
                                        }
                                    }
                                }
                            }
#endregion
                            #region "Latched DI/DO read/write operation"

                           // For "$"+destCh+"L1" or "L0" with a '!' reply, each input channel
                           // whose bit is set writes a 1 at regOffset plus its channel number.
                           // Cleared channels are not written, so a 1 already in shared memory
                           // stays until something else overwrites it.
                           if (cInfo.serviceType == (int)PacParameter.ServiceType.DI ||
                                cInfo.serviceType == (int)PacParameter.ServiceType.Input)
                            {
                                if (io.DICh > 0)
                                {
                                    if (cmd == ("$" + destCh + "L1") && cmd.Length == 5)
                                    {
                                        if (cInfo.recStr.Substring(0, 1) == "!")
                                        {
                                            byte[] dataArr = new byte[(int)io.DICh];
                                            byte[] DIL_Str = new byte[1];

                                            uint data = Convert.ToUInt32(cInfo.recStr.Substring(1 + DOLen * 2, DILen * 2), 16);
                                            MISC.ToBinary(io.DICh, data, ref dataArr);
                                            for (int x = 0; x < io.DICh; x++) //Check Digital Input Channel Event
                                            {
                                                if (dataArr[x] == 1)  //Detect Digital Input Channel Event
                                                {
                                                    DIL_Str[0] = 1;
                                                    memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset + x), 1, DIL_Str);
                                                }
                                            }
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                                    interfaceIndex,
                                                    cInfo.searchIndex,
                                                    io.CmdCnt,
                                                    cInfo.serviceIndex,
                                                    0,     //0 =>Read Success,1=>Write Success
                                                    0);     //0 =>Normal,1=>Err,
                                        }
                                        else
                                        {
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                            interfaceIndex,
                                            cInfo.searchIndex,
                                            io.CmdCnt,
                                            cInfo.serviceIndex,
                                            0,     //0 =>Read Success,1=>Write Success
                                            12);     //0 =>Normal,1=>Err,
                                            Console.WriteLine("\nDIO HLatch Result String Check Error");
                                        }

                                    }
                                    else if (cmd == ("$" + destCh + "L0") && cmd.Length == 5)
                                    {

                                        if (cInfo.recStr.Substring(0, 1) == "!")
                                        {
                                            byte[] dataArr = new byte[(int)io.DICh];
                                            byte[] DIL_Str = new byte[1];

                                            uint data = Convert.ToUInt32(cInfo.recStr.Substring(1 + DOLen * 2, DILen * 2), 16);
                                            MISC.ToBinary(io.DICh, data, ref dataArr);
                                            for (int x = 0; x < io.DICh; x++) //Check Digital Input Channel Event
                                            {
                                                if (dataArr[x] == 1)  //Detect Digital Input Channel Event
                                                {
                                                    DIL_Str[0] = 1;
                                                    memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset + x), 1, DIL_Str);
                                                }
                                            }
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                                    interfaceIndex,
                                                    cInfo.searchIndex,
                                                    io.CmdCnt,
                                                    cInfo.serviceIndex,
                                                    0,     //0 =>Read Success,1=>Write Success
                                                    0);     //0 =>Normal,1=>Err,
                                        }
                                        else
                                        {
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                            interfaceIndex,
                                            cInfo.searchIndex,
                                            io.CmdCnt,
                                            cInfo.serviceIndex,
                                            0,     //0 =>Read Success,1=>Write Success
                                            12);     //0 =>Normal,1=>Err,
                                            Console.WriteLine("\nDIO LLatch Result String Check Error");
                                        }

                                    }
                                }
                            }
                            #endregion
                            // For "~"+destCh+"0" with a '!' reply, the value is the two hex digits
                            // at positions 3 and 4. A value of 4 sets the device watchdog status
                            // to 1 and any other value sets it to 0, and the byte is written at
                            // regOffset. Each outcome returns at once without logging success.
                            if (cInfo.serviceType == (int)PacParameter.ServiceType.WDTReset && (io.DOCh >0 || io.AOCh > 0))
                            {
                                if (cmd == ("~" + destCh + "0") && cmd.Length == 4)
                                {
                                    if (cInfo.recStr.Substring(0, 1) == "!")
                                    {
                                        byte[] doStatus = new byte[1];
                                        doStatus[0] = Convert.ToByte(cInfo.recStr.Substring(3, 2), 16);
                                        if (doStatus[0] == (byte)(4))
                                        {
                                            SMLog.SetDeviceWDTStatus(interfaceIndex, cInfo.searchIndex, 1, true);
                                        }
                                        else
                                        {
                                            SMLog.SetDeviceWDTStatus(interfaceIndex, cInfo.searchIndex, 0, true);
                                        }
                                        memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)cInfo.regOffset, (int)(1), doStatus);
                                            return;
                                    }
                                    else
                                    {
                                        SMLog.SaveInterfaceDeviceCmdStatus(
                                                interfaceIndex,
                                                cInfo.searchIndex,
                                                io.CmdCnt,
                                                cInfo.serviceIndex,
                                                0,     //0 =>Read Success,1=>Write Success
                                                12);     //0 =>Normal,1=>Err,
                                            Console.WriteLine("\nDIO HLatch Result String Check Error");
                                            return;
                                    }
                                }
                                else if (cmd == ("$" + destCh + "L0") && cmd.Length == 5)
                                {
                                    // A "$"+destCh+"L0" command under WDTReset is decoded the same
                                    // way as in the latched branch, writing only the set channels,
                                    // and then returns.
                                    if (cInfo.recStr.Substring(0, 1) == "!")
                                    {
                                        byte[] dataArr = new byte[(int)io.DICh];
                                        byte[] DIL_Str = new byte[1];

                                        uint data = Convert.ToUInt32(cInfo.recStr.Substring(1 + DOLen * 2, DILen * 2), 16);
                                        MISC.ToBinary(io.DICh, data, ref dataArr);
                                        for (int x = 0; x < io.DICh; x++) //Check Digital Input Channel Event
                                        {
                                            if (dataArr[x] == 1)  //Detect Digital Input Channel Event
                                            {
                                                DIL_Str[0] = 1;
                                                memOperator.WriteBits((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset + x), 1, DIL_Str);
                                            }
                                        }
                                        SMLog.SaveInterfaceDeviceCmdStatus(
                                                interfaceIndex,
                                                cInfo.searchIndex,
                                                io.CmdCnt,
                                                cInfo.serviceIndex,
                                                0,     //0 =>Read Success,1=>Write Success
                                                0);     //0 =>Normal,1=>Err,
                                        return;
                                    }
                                    else
                                    {
                                        SMLog.SaveInterfaceDeviceCmdStatus(
                                        interfaceIndex,
                                        cInfo.searchIndex,
                                        io.CmdCnt,
                                        cInfo.serviceIndex,
                                        0,     //0 =>Read Success,1=>Write Success
                                        12);     //0 =>Normal,1=>Err,
                                        Console.WriteLine("\nDIO LLatch Result String Check Error");
                                        return;
                                    }

                                }

                            }
                        }
                    }
                    break;
                case (short)SharedMemory._RegType.tAI:
                   {
                       // The buffer holds requestCount times dataSize/2 registers. The counter
                       // branches write value[1], so it needs at least two; the analog branch
                       // needs AICh.
                       short[] value = new short[cInfo.requestCount * (cInfo.dataSize / 2)];
                       if (cInfo.useProtocol == 0)//ASCII
                       {
                          if (io.DICh > 0)
                          {
                              if (io.DICh <= 16)
                              {
                                  // Counter devices with up to 16 inputs expect a four-character
                                  // command starting with "#"+destCh. The '!' reply holds a
                                  // five-digit decimal count at positions 3 to 7, parsed as UInt16
                                  // into value[0] with value[1] zeroed, so "!0112345" gives 12345.
                                  if (cmd.Substring(0,3) == ("#" + destCh) && cmd.Length == 4)
                                  {
                                      if (cInfo.recStr.Substring(0, 1) == "!")
                                      {
                                          value[0] = (short)Convert.ToUInt16(cInfo.recStr.Substring(3, 5));
                                          value[1] = 0;
                                          memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, 
                                            (int)(cInfo.regOffset),
                                             cInfo.dataSize/2,
                                             value);
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  0);     //0 =>Normal,1=>Err,
                                         
                                      }
                                      else
                                      {
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  12);     //0 =>Normal,1=>Err,
                                          Console.WriteLine("\n DI Counter String Check Error= {0}\n", cInfo.recStr);
                                      }
                                  }
                                  else
                                  {
                                      SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  13);     //0 =>Normal,1=>Err,
                                      Console.WriteLine("\n DI Counter Cmd Error= {0}\n", cInfo.cmdStr);
                                  }
                              }
                              else if (io.DICh > 16 && io.DICh <=32)
                              {
                                  if (cmd.Substring(0,3) == ("#" + destCh) && cmd.Length == 5)
                                  {

                                      if (cInfo.recStr.Substring(0, 1) == "!")
                                      {
                                          value[0] = (short)Convert.ToUInt16(cInfo.recStr.Substring(3, 5));
                                          value[1] = 0;
                                          
                                          memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset), cInfo.dataSize / 2, value);
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  0);     //0 =>Normal,1=>Err,
                                      }
                                      else
                                      {
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  12);     //0 =>Normal,1=>Err,
                                          Console.WriteLine("\n DI Counter String Check Error= {0}\n", cInfo.recStr);
                                      }
                                  }
                                  else
                                  {
                                      SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  13);     //0 =>Normal,1=>Err,
                                      Console.WriteLine("\n DI Counter Cmd Error= {0}\n", cInfo.cmdStr);
                                  }
                              }

                          }
                          else
                          {
                              // Devices with CFCh channels expect a '>' reply carrying two 4-digit
                              // hex words, high word first. ">0001ABCD" stores 1 in value[1] and
                              // 0xABCD in value[0], read as the signed short -21555.
                              if (io.CFCh > 0)
                              {
                                  if (cmd.Substring(0, 3) == ("#" + destCh) && cmd.Length == 4)
                                  {
                                      if (cInfo.recStr.Substring(0, 1) == ">")
                                      {
                                          value[1] = Convert.ToInt16(cInfo.recStr.Substring(1, 4), 16);
                                          value[0] = Convert.ToInt16(cInfo.recStr.Substring(5, 4), 16); 
                                          memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset), cInfo.dataSize / 2, value);
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  0);     //0 =>Normal,1=>Err,
                                      }
                                      else
                                      {
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  12);     //0 =>Normal,1=>Err,
                                          Console.WriteLine("\n CF Counter String Check Error= {0}\n", cInfo.recStr);
                                      }
                                  }
                                  else
                                  {
                                      Console.WriteLine("\n CF Counter Cmd Error= {0}\n", cInfo.cmdStr);
                                  }
                              }
                              else if (io.AICh > 0)
                              {
                                  if (cmd == ("#" + destCh) && cmd.Length == 3)
                                  {
                                      if (cInfo.recStr.Substring(0, 1) == ">")
                                      {
                                          // A '>' reply must be exactly 1 + AICh*4 characters, one
                                          // 4-digit hex word per channel, so 8 channels need 33.
                                          // Each word becomes one signed register, and
                                          // dataSize/2*requestCount registers are written.
                                          if (cInfo.recLen == 1 + io.AICh * 4)
                                          {//Scale mode and AI input only
                                              for (int i = 0; i < io.AICh; i++)
                                              {
                                                  value[i] = Convert.ToInt16(cInfo.recStr.Substring(1 + i * 4, 4), 16);
                                              }
                                              memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset), 
                                                    cInfo.dataSize / 2 * cInfo.requestCount,
                                                    value);
                                              SMLog.SaveInterfaceDeviceCmdStatus(
                                                      interfaceIndex,
                                                      cInfo.searchIndex,
                                                      io.CmdCnt,
                                                      cInfo.serviceIndex,
                                                      0,     //0 =>Read Success,1=>Write Success
                                                      0);     //0 =>Normal,1=>Err,
                                          }
                                          else
                                          {
                                              SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  12);     //0 =>Normal,1=>Err,
                                              Console.WriteLine("Cmd ={0} ,Rec Len ={1}  Rec ={2}\n", 
                                                  cInfo.cmdStr,                                                  
                                                  cInfo.recLen,
                                                  cInfo.recStr);
                                          }
                                      }
                                      else
                                      {
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  13);     //0 =>Normal,1=>Err,
                                          Console.WriteLine("\nAI Result String Check Error= {0}   [{1}]\n", cInfo.cmdStr, cInfo.recStr);
                                      }
                                  }

                              }
                          }
                       }
                    }
                    break;
                case (short)SharedMemory._RegType.tAO:
                    {
                        short[] value = new short[1];
                        float[] aoValue = new float[1];
                        // Only devices whose IOType is not _8K are decoded here.
                        if (io.IOType != (int)PacParameter.IOType._8K)//iXM xxx series
                        {   
                            switch(cInfo.serviceType)
                            {
                                case (short)PacParameter.ServiceType.Output:
                                    // For "$"+destCh+"8" followed by a channel hex digit, the '!'
                                    // reply carries that channel's output as decimal text from
                                    // position 3: six characters for 2-channel devices and seven
                                    // otherwise. PreAOVal must already have an element for the
                                    // channel. The value is kept there and written as one register
                                    // encoded by ToAOHex with the command's useTypeCode.
                                    if (cmd.Substring(0, 4) == ("$" + destCh + "8") && cmd.Length == 5)
                                    {
                                        if (cInfo.recStr.Substring(0, 1) == "!")
                                        {
                                            short preAOCh = Convert.ToInt16(cmd.Substring(4, 1), 16);
                                            if (io.AOCh == 2)
                                            {
                                                aoValue[0] = Convert.ToSingle(cInfo.recStr.Substring(3, 6));
                                            }
                                            else
                                            {
                                                aoValue[0] = Convert.ToSingle(cInfo.recStr.Substring(3, 7));
                                            }
                                            io.PreAOVal[preAOCh] = aoValue[0];
                                            value[0] = ToAOHex(cInfo.useTypeCode, aoValue[0]);
                                            memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset),
                                                cInfo.dataSize / 2 * cInfo.requestCount, value);
                                            SMLog.SaveInterfaceDeviceCmdStatus(
                                                    interfaceIndex,
                                                    cInfo.searchIndex,
                                                    io.CmdCnt,
                                                    cInfo.serviceIndex,
                                                    0,     //0 =>Read Success,1=>Write Success
                                                    0);     //0 =>Normal,1=>Err,
                                      }
                                      else
                                      {
                                          SMLog.SaveInterfaceDeviceCmdStatus(
                                                  interfaceIndex,
                                                  cInfo.searchIndex,
                                                  io.CmdCnt,
                                                  cInfo.serviceIndex,
                                                  0,     //0 =>Read Success,1=>Write Success
                                                  12);     //0 =>Normal,1=>Err,
                                          Console.WriteLine("\nAO Result String Check Error");
                                      }
                                    }
                                    break;
                                case (int)PacParameter.ServiceType.WDTSet:
                                    {
                                        short [] data = new short[2];
                                        // For "~"+destCh+"2", the '!' reply gives one hex digit at
                                        // position 3 and two hex digits at positions 4 and 5, the
                                        // second multiplied by 100. "!0111E" gives 1 and 3000, and
                                        // both go to shared memory and to SetDeviceWDTInfo.
                                        if (cmd.Substring(0, 4) == ("~" + destCh + "2") && cmd.Length == 4)
                                        {
                                            if (cInfo.recStr.Substring(0, 1) == "!")
                                            {
                                                data[0] = Convert.ToInt16(cInfo.recStr.Substring(3, 1),16);
                                                data[1] = (short)(Convert.ToInt16(cInfo.recStr.Substring(4, 2),16) * 100);
                                                memOperator.WriteInt16Regs((SharedMemory._RegType)(int)cInfo.regType, (int)(cInfo.regOffset),
                                                    cInfo.dataSize / 2 * cInfo.requestCount, data);
                                                SMLog.SetDeviceWDTInfo(interfaceIndex, cInfo.searchIndex, data[0],data[1]);
                                            }
                                            else
                                            {
                                                SMLog.SaveInterfaceDeviceCmdStatus(
                                                        interfaceIndex,
                                                        cInfo.searchIndex,
                                                        io.CmdCnt,
                                                        cInfo.serviceIndex,
                                                        0,     //0 =>Read Success,1=>Write Success
                                                        12);     //0 =>Normal,1=>Err,
                                                Console.WriteLine("\nAO Result String Check Error");
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    break;

            }
        }

        /// <summary>
        /// Maps an engineering value to a register value for the given type code through
        /// aoFloatToHex. Unipolar codes target 0 to 0x7FFF; an unlisted code returns 0. With code
        /// 0x02, 2.5 V gives 32767 - 32767*0.75 = 8191.75, truncated to 8191.
        /// </summary>
        short ToAOHex(short typeCode,float rawData)
        {
            short hex = 0;
            switch (typeCode)
            {
                case 0x00: //0 ~20 mA
                    aoFloatToHex(rawData, 0.0f, 20.0f, 0, 0x7FFF, ref hex);
                    break;
                case (short)0x01: //4 ~20 mA
                    aoFloatToHex(rawData, 4.0f, 20.0f, 0, 0x7FFf, ref hex);
                    break;
                case (short)0x02://0~10V
                    aoFloatToHex(rawData, 0.0f, 10.0f, 0, 0x7FFF, ref hex);
                    break;
                case (short)0x30: //FS = 0 ~ 20mA
                    aoFloatToHex(rawData, 0.0f, 20.0f, 0x0000, 0x7FFF, ref hex);  //4CC : 0x0000 ~0x7FF  / 7KC : 0x0000 ~0x7FFF
                    break;
                case (short)0x31: //FS = 4 ~ 20mA
                    aoFloatToHex(rawData, 4.0f, 20.0f, 0x0000, 0x7FFF, ref hex);  //4CC : 0x0000 ~0x7FF  / 7KC : 0x0000 ~0x7FFF
                    break;
                case (short)0x32: //FS = 0 ~ 10V
                    aoFloatToHex(rawData, 0.0f, 10.0f, 0x0000, 0x7FFF, ref hex);  //4CC : 0x0000 ~0x7FF  / 7KC : 0x0000 ~0x7FFF
                    break;
                case (short)0x33: //FS = -10 ~ 10V
                    // Bipolar codes pass -32768 and 32767, so the span inside aoFloatToHex is
                    // 65535. Here 10 V maps to 32767 and -10 V to -32768.
                    aoFloatToHex(rawData, -10.0f, 10.0f, -32768, 32767, ref hex);
                    break;
                case (short)0x34: //FS = 0 ~ 5V
                    aoFloatToHex(rawData, 0.0f, 5.0f, 0, 0x7FFF, ref hex);  //4CC : 0x0000 ~0x7FF  / 7KC : 0x0000 ~0x7FFF
                    break;
                case (short)0x35: //FS = -5 ~ 5V
                    aoFloatToHex(rawData, -5.0f, 5.0f, -32768, 32767, ref hex);
                    break;
            }
            return (hex);
        }

        /// <summary>
        /// Math.Min against targetEnd and then Math.Max against targetBegin bound the float before
        /// the short cast. For example, 25 mA on the 0~20 mA range computes 40958.75, which is cut
        /// to 32767.
        /// </summary>
        void aoFloatToHex(float rawData, float refBegin, float refEnd, short targetBegin, short targetEnd,ref short ResultData)
        {
            // Linear map from the engineering range onto the target range, measured down from
            // refEnd. For 4~20 mA into 0..0x7FFF with 12 mA: 32767 - 32767 * (8/16) = 16383.5, and
            // the cast truncates it to 16383. For -10~10 V into -32768..32767, the span is
            // computed as the int 65535, so 0 V gives 32767 - 32767.5 = -0.5, which truncates to
            // 0. Values outside the range are kept inside the target range.
            ResultData = (short)Math.Max(targetBegin, Math.Min(targetEnd, targetEnd - ((targetEnd - targetBegin) * ((refEnd - rawData) / (refEnd - refBegin)))));
        }

        /// <summary>
        /// Spaces are removed first, then each pair of hex digits becomes one byte, so "0A 1B"
        /// gives {0x0A, 0x1B}. The text must have an even number of digits, because an odd count
        /// makes the final Substring throw.
        /// </summary>
        private byte[] HexToByte(string msg)
        {
            msg = msg.Replace(" ", "");
            byte[] comBuffer = new byte[msg.Length / 2];
            for (int i = 0; i < msg.Length; i += 2)
                comBuffer[i / 2] = (byte)Convert.ToByte(msg.Substring(i, 2), 16);
            return comBuffer;
        }

        /// <summary>
        /// Each byte becomes two hex digits plus a space, upper-cased, so {0x0A, 0xFF} gives "0A FF
        /// " with a trailing space. The builder is pre-sized to three characters per byte.
        /// </summary>
        private string ByteToHex(byte[] comByte)
        {
            StringBuilder builder = new StringBuilder(comByte.Length * 3);
            foreach (byte data in comByte)
                builder.Append(Convert.ToString(data, 16).PadLeft(2, '0').PadRight(3, ' '));
            return builder.ToString().ToUpper();
        }

        /// <summary>
        /// An empty message prints a single dot with no newline, so repeated empty calls show as a
        /// row of dots.
        /// </summary>
        public void Print(string msg)
        {
            if (msg.Length == 0)
            {
                Console.Write(".");
            }
            else
            {
                Console.WriteLine(msg);
            }
        }

        /// <summary>
        /// Encodes the string as UTF-16 through Str2Arr and converts those bytes to ASCII, one byte
        /// per character. Under the default ASCII fallback, characters outside ASCII become '?'.
        /// </summary>
        public Byte[] Str2AscArr(string s)
        {

            return System.Text.Encoding.Convert(System.Text.Encoding.Unicode,
                System.Text.Encoding.ASCII, Str2Arr(s));
        }


        /// <summary>
        /// string to byte array
        /// </summary>
        /// <param name="s">string</param>
        /// <returns></returns>
        public Byte[] Str2Arr(string s)
        {
            // UnicodeEncoding here is little-endian UTF-16, and GetBytes adds no byte-order mark,
            // so "AB" gives 41 00 42 00.
            UnicodeEncoding converter = new UnicodeEncoding();
            return converter.GetBytes(s);
        }

        /// <summary>
        /// ascii byte buffer to string
        /// </summary>
        /// <param name="b">buffer</param>
        /// <returns></returns>
        private string AscArr2Str(byte[] b)
        {   
            // Widens the ASCII bytes to UTF-16 with Encoding.Convert and decodes b.Length bytes of
            // the converted buffer. DoScan then cuts the resulting string to the reply length.
            return Encoding.Unicode.GetString(Encoding.Convert(Encoding.ASCII, Encoding.Unicode, b), 0, b.Length);
        }

    }
}
