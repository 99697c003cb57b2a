/*
 * Polls every register block of one serial port in an endless loop and mirrors it with shared
 * memory in both directions. Input blocks (DI, AI) are only read from the devices and published.
 * For output blocks (DO, AO), each point in shared memory is compared with a shadow of the last
 * value read from the device, and any differing point is written to the device. The block is then
 * read back into both shared memory and the shadow. DriverInitial must run before Scan, since it
 * opens the port, creates the Modbus master and seeds the shadows.
 */
using System;
using System.Threading;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using Modbus.Device;
using SharedMemory;

namespace ModbusSerial
{
    class DriverScan
    {
        #region 回應常數
        /// <summary>
        /// Return codes of DriverInitial.
        /// </summary>
        const int _NoError = 0;
        const int _TimeOut = 1;
        const int _OpenComFail = 2;
        #endregion

        SharedMemOperator RegOperator = new SharedMemOperator();
        /// <summary>
        /// One SerialPort per instance; SerialConnect reconfigures and opens it, and SerialClose
        /// closes it.
        /// </summary>
        SerialPort comPort = new SerialPort();
        private ModbusCom modbusCom;
        IModbusSerialMaster serialMaster;
        /// <summary>
        /// Holds the same object as serialMaster; all polling goes through it.
        /// </summary>
        IModbusMaster master;
        public ModbusCom ModbusCom { set { modbusCom = value; } }

        public static Mutex mut = new Mutex();

        // The shadows hold the last value read from the device for each point, at the point's
        // shared-memory address, so every block compares against its own points.
        //DO、DI狀態暫存器
        byte[] tmpCoilStatus = new byte[1048576];
        //AO暫存器
        Int16[] tmpHoldingRegister = new Int16[1048576];

        public int DriverInitial()
        {
            //建立COM port之物件
            if (SerialConnect()) //若COM port初始化成功
            {
                // Shadows are cleared only after a successful open, then filled from the devices.
                // The first Scan pass therefore finds shared memory and shadow equal and writes no
                // stale shared-memory values back to the devices.
                Array.Clear(tmpCoilStatus, 0, tmpCoilStatus.Length);
                Array.Clear(tmpHoldingRegister, 0, tmpHoldingRegister.Length);
                ReadOutputOnce();

                return _NoError;
            }
            else
            {
                return _OpenComFail;
            }
        }

        /// <summary>
        /// Reads each DO and AO block once from its device and stores it in both the shadow and
        /// shared memory. DI and AI blocks are ignored here. A block whose read fails is skipped
        /// silently, which leaves its shadow at zero.
        /// </summary>
        void ReadOutputOnce()
        {
            byte id = 0x00;
            int startAddress = 0;
            int dataLength = 0;
            int memoryStartAddress = 0;
            RegType regType;

            for (int i = 0; i < modbusCom.ListDevice.Count; i++)
            {
                id = modbusCom.ListDevice[i].ID;

                for (int j = 0; j < modbusCom.ListDevice[i].ListRegister.Count; j++)
                {

                    try
                    {
                        regType = modbusCom.ListDevice[i].ListRegister[j].Type;
                        startAddress = modbusCom.ListDevice[i].ListRegister[j].StartAddress;
                        dataLength = modbusCom.ListDevice[i].ListRegister[j].DataLength;
                        memoryStartAddress = modbusCom.ListDevice[i].ListRegister[j].MemoryStartAddress;

                        switch (regType)
                        {
                            case RegType.CoilStatus:
                                bool[] coilStatus = master.ReadCoils(id, (ushort)startAddress, (ushort)dataLength);
                                for (int x = 0; x < dataLength; x++)
                                {
                                    // Stored as 1/0 bytes, the same encoding boolArrToByteArr
                                    // produces, so Scan can compare byte for byte.
                                    if (coilStatus[x])
                                        tmpCoilStatus[memoryStartAddress + x] = 0x01;
                                    else
                                        tmpCoilStatus[memoryStartAddress + x] = 0x00;
                                }

                                RegOperator.WriteBits(_RegType.tDO, memoryStartAddress, dataLength, boolArrToByteArr(coilStatus));
                                break;
                            case RegType.HoldingRegister:
                                ushort[] holdingRegisters = master.ReadHoldingRegisters(id, (ushort)startAddress, (ushort)dataLength);
                                for (int x = 0; x < dataLength; x++)
                                    tmpHoldingRegister[memoryStartAddress + x] = (Int16)holdingRegisters[x];

                                RegOperator.WriteInt16Regs(_RegType.tAO, memoryStartAddress, dataLength, ushortArrToShortArr(holdingRegisters));
                                break;
                        }
                    }
                    catch
                    {
                    }

                }
            }
        }

        //<summary>
        //Driver主要掃描函式，Driver主要迴圈
        //</summary>
        public void Scan()
        {
            // Runs until the thread is aborted. Each block is handled in turn, with a
            // DelayBetweenPoll sleep after it whether it succeeded or failed.
            byte id = 0x00;
            int startAddress = 0;
            int dataLength = 0;
            int memoryStartAddress = 0;
            RegType regType;

            // readCoil and readHolding take the shared-memory reads; they grow to the length of a
            // longer block.
            ushort[] readInputRegister = new ushort[256];           //AI暫存器
            bool[] readCoilStatus = new bool[256];                  //DO暫存器
            bool[] readInputStatus = new bool[256];                 //DI暫存器
            byte[] readCoil = new byte[256];                        //DO、DI暫存器回傳值
            Int16[] readHolding = new Int16[256];                   //AO暫存器回傳值
            Array.Clear(readInputRegister, 0, 256);
            Array.Clear(readCoilStatus, 0, 256);
            Array.Clear(readInputStatus, 0, 256);
            Array.Clear(readCoil, 0, 256);
            Array.Clear(readHolding, 0, 256);

            int readAICount = 0, readAOCount = 0, readDICount = 0, readDOCount = 0;
            while (true)
            {
                for (int i = 0; i < modbusCom.ListDevice.Count; i++)
                {
                    id = modbusCom.ListDevice[i].ID;
                    for (int j = 0; j < modbusCom.ListDevice[i].ListRegister.Count; j++)
                    {
                        try
                        {
                            regType = modbusCom.ListDevice[i].ListRegister[j].Type;
                            startAddress = modbusCom.ListDevice[i].ListRegister[j].StartAddress;
                            dataLength = modbusCom.ListDevice[i].ListRegister[j].DataLength;
                            memoryStartAddress = modbusCom.ListDevice[i].ListRegister[j].MemoryStartAddress;

                            switch (regType)
                            {
                                case RegType.CoilStatus:
                                    // The buffer only ever grows; only its first dataLength
                                    // entries are used for the block.
                                    if (readCoil.Length < dataLength)
                                        readCoil = new byte[dataLength];
                                    RegOperator.ReadBits(_RegType.tDO, memoryStartAddress, dataLength, readCoil);

                                    for (int x = 0; x < dataLength; x++)
                                    {
                                        // A point differs when shared memory was changed since the
                                        // last read-back. Example: shadow 0 and shared memory 1
                                        // trigger WriteSingleCoil(id, startAddress + x, true) (any
                                        // nonzero byte converts to true). After the read-back both
                                        // hold 1, so no further write happens.
                                        if(readCoil[x] != tmpCoilStatus[memoryStartAddress + x])
                                        {
                                            master.WriteSingleCoil(id, (ushort)(startAddress + x), Convert.ToBoolean(readCoil[x]));
                                        }
                                    }

                                    // Reading back after the writes makes shared memory and the
                                    // shadow show the device's actual state.
                                    readCoilStatus = master.ReadCoils(id, (ushort)startAddress, (ushort)dataLength);
                                    RegOperator.WriteBits(_RegType.tDO, memoryStartAddress, dataLength, boolArrToByteArr(readCoilStatus));
                                    // The shadow gets the same values just written to shared
                                    // memory, so the next pass writes only points changed after
                                    // this one.
                                    Array.Copy(boolArrToByteArr(readCoilStatus), 0, tmpCoilStatus, memoryStartAddress, dataLength);
                                    readDOCount++;

                                    break;
                                case RegType.InputStatus:
                                    // Inputs are read-only: no shadow and no comparison, just
                                    // device to shared memory.
                                    readInputStatus = master.ReadInputs(id, (ushort)startAddress, (ushort)dataLength);
                                    RegOperator.WriteBits(_RegType.tDI, memoryStartAddress, dataLength, boolArrToByteArr(readInputStatus));
                                    readDICount++;
                                    break;
                                case RegType.InputRegister:
                                    readInputRegister = master.ReadInputRegisters(id, (ushort)startAddress, (ushort)dataLength);
                                    RegOperator.WriteInt16Regs(_RegType.tAI, memoryStartAddress, dataLength, ushortArrToShortArr(readInputRegister));
                                    readAICount++;
                                    break;
                                case RegType.HoldingRegister:
                                    if (readHolding.Length < dataLength)
                                        readHolding = new Int16[dataLength];
                                    // Same compare-then-write scheme as coils, using the AO
                                    // shadow.
                                    RegOperator.ReadInt16Regs(_RegType.tAO, memoryStartAddress, dataLength, readHolding);

                                    for(int x = 0; x < dataLength; x++)
                                    {
                                        if (readHolding[x] != tmpHoldingRegister[memoryStartAddress + x])
                                        {
                                            // The Int16 is cast back to ushort bit for bit, so -1
                                            // in shared memory writes 65535 to the device.
                                            master.WriteSingleRegister(id, (ushort)(startAddress + x), (ushort)readHolding[x]);
                                        }
                                    }

                                    // readInputRegister is reused as the buffer for the
                                    // holding-register read-back.
                                    readInputRegister = master.ReadHoldingRegisters(id, (ushort)startAddress, (ushort)dataLength);
                                    RegOperator.WriteInt16Regs(_RegType.tAO, memoryStartAddress, dataLength, ushortArrToShortArr(readInputRegister));
                                    Array.Copy(ushortArrToShortArr(readInputRegister), 0, tmpHoldingRegister, memoryStartAddress, dataLength);
                                    readAOCount++;
                                    break;
                            }

                        }
                        catch
                        {
                            // Re-read so the catch knows which kind of block failed. When the
                            // exception came from a Modbus call, dataLength and memoryStartAddress
                            // still hold that block's values.
                            regType = modbusCom.ListDevice[i].ListRegister[j].Type;

                            // A failed block is cleared: zeros of its own length go to shared
                            // memory, and its points' shadows are zeroed.
                            switch (regType)
                            {
                                case RegType.CoilStatus:
                                    readCoilStatus = new bool[dataLength];
                                    // With both shadow and shared memory at zero, a nonzero value
                                    // later placed in shared memory for this block differs from
                                    // the shadow and is sent on the next successful pass.
                                    Array.Clear(tmpCoilStatus, memoryStartAddress, dataLength);
                                    RegOperator.WriteBits(_RegType.tDO, memoryStartAddress, dataLength, boolArrToByteArr(readCoilStatus));
                                    break;
                                case RegType.InputStatus:
                                    readInputStatus = new bool[dataLength];
                                    RegOperator.WriteBits(_RegType.tDI, memoryStartAddress, dataLength, boolArrToByteArr(readInputStatus));
                                    break;
                                case RegType.InputRegister:
                                    readInputRegister = new ushort[dataLength];
                                    RegOperator.WriteInt16Regs(_RegType.tAI, memoryStartAddress, dataLength, ushortArrToShortArr(readInputRegister));
                                    break;
                                case RegType.HoldingRegister:
                                    readInputRegister = new ushort[dataLength];
                                    Array.Clear(tmpHoldingRegister, memoryStartAddress, dataLength);
                                    RegOperator.WriteInt16Regs(_RegType.tAO, memoryStartAddress, dataLength, ushortArrToShortArr(readInputRegister));
                                    break;
                            }
                        }

                        // Paces traffic on the serial line after every block, including failed
                        // ones.
                        Thread.Sleep(modbusCom.DelayBetweenPoll);
                    }
                }
            }

        }

        /// <summary>
        /// Returns false instead of throwing when any step fails, for example an unknown or busy
        /// port name.
        /// </summary>
        private bool SerialConnect()
        {
            try
            {
                // Closing first lets a reopen apply new settings, since SerialPort throws when
                // PortName is set while the port is open.
                if (comPort != null)
                    comPort.Close();

                comPort.PortName = modbusCom.COMPortName;
                comPort.BaudRate = (int)modbusCom.Baudrate;
                comPort.DataBits = modbusCom.DataBit;

                // 0 gives None, 1 gives Odd, and any other value gives Even.
                if (modbusCom.Parity == 0)
                    comPort.Parity = Parity.None;
                else if (modbusCom.Parity == 1)
                    comPort.Parity = Parity.Odd;
                else
                    comPort.Parity = Parity.Even;

                // Only 1 gives one stop bit; every other value, including 0, gives two.
                if (modbusCom.StopBit == 1)
                    comPort.StopBits = StopBits.One;
                else
                    comPort.StopBits = StopBits.Two;

                comPort.Open();

                // Mode must be exactly "RTU" (case-sensitive) for RTU framing; anything else,
                // including empty text, selects ASCII.
                if (modbusCom.Mode == "RTU")
                    serialMaster = ModbusSerialMaster.CreateRtu(comPort);
                else
                    serialMaster = ModbusSerialMaster.CreateAscii(comPort);

                // Read timeout in milliseconds. A device that doesn't answer in time makes the
                // Modbus call throw, which Scan handles as a failed block.
                serialMaster.Transport.ReadTimeout = modbusCom.Timeout;
                master = serialMaster;

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Called by Driver.Stop after the scan thread is aborted.
        /// </summary>
        public void SerialClose()
        {
            if (comPort != null)
                comPort.Close();
        }

        //組件所在目錄的路徑
        static string _path = "";
        /// <summary>
        /// Resolved once per process and cached in the static _path. The value is the directory of
        /// this assembly's CodeBase, with the file:\\ prefix removed and a trailing backslash
        /// added.
        /// </summary>
        string Path
        {
            get
            {
                if (_path == "")
                {
                    string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
                    _path = path.Replace("file:\\", "") + "\\";
                }

                return _path;
            }
        }

        /// <summary>
        /// ushort陣列轉換為short陣列
        /// </summary>
        /// <param name="ushortArr"></param>
        /// <returns></returns>
        private Int16[] ushortArrToShortArr(ushort[] ushortArr)
        {
            Int16[] shortArr = new Int16[ushortArr.Length];
            for(int i = 0; i < ushortArr.Length; i++)
                shortArr[i] = (Int16)ushortArr[i];

            return shortArr;
        }

        /// <summary>
        /// bool陣列轉換為byte陣列
        /// </summary>
        /// <param name="boolArr"></param>
        /// <returns></returns>
        private byte[] boolArrToByteArr(bool[] boolArr)
        {

            byte[] byteArr = new byte[boolArr.Length];
            for (int i = 0; i < boolArr.Length; i++)
                byteArr[i] = Convert.ToByte(boolArr[i]);

            return byteArr;
        }
    }
}
