/*
 * Builds per-serial-port Modbus polling configurations from the project settings and runs one
 * scanning thread per port. Setting Project walks every configured COM port and gathers the
 * devices assigned to it along with their register blocks. Each block gets a consecutive slot in
 * shared memory from four running offsets, one per register kind. Start creates a DriverScan for
 * each port, initializes it (opening the port and seeding its shadows), and starts the threads
 * only after all ports are initialized; Stop aborts each thread and closes its port. The offset
 * setters must run before Project, because the setter consumes and advances those offsets.
 */
using System;
using System.Collections.Generic;
using PlugInDriver;
using Modbus;
using Modbus.Device;
using System.IO.Ports;
using System.Threading;
using SharedMemory;
using Project;

namespace ModbusSerial
{
    public class Driver : IDriver
    {
        #region private variable
        /// <summary>
        /// Next free shared-memory index for each register kind, -1 until set through the matching
        /// property. Project advances each offset by the length of every block of that kind, so
        /// blocks of the same kind sit back to back.
        /// </summary>
        private int _inputRegisterOffset = -1;
        private int _holdingRegisterOffset = -1;
        private int _inputStatusOffset = -1;
        private int _coilStatusOffset = -1;

        /// <summary>
        /// One entry per COM port that has at least one assigned device; filled by Project and read
        /// by Start.
        /// </summary>
        private List<ModbusCom> listModbusCom = new List<ModbusCom>();            //設備列表
        /// <summary>
        /// Start fills listThreadScan and listDriverScan in step, so index i in both refers to the
        /// same port; Stop relies on that pairing.
        /// </summary>
        private List<Thread> listThreadScan = new List<Thread>();                   //掃描執行緒列表
        private List<DriverScan> listDriverScan = new List<DriverScan>();           //掃描執行緒參數列表
        SharedMemOperator RegOperator = new SharedMemOperator();                        //共用記憶體寫入器，調用COM動態共用記憶體函數

        private XMLProject _project;
        #endregion

        #region public set function
        public int InputRegisterOffset { set { _inputRegisterOffset = value; } }
        public int HoldingRegisterOffset { set { _holdingRegisterOffset = value; } }
        public int InputStatusOffset { set { _inputStatusOffset = value; } }
        public int CoilStatusOffset { set { _coilStatusOffset = value; } }
        #endregion

        #region public project driver function
        /// <summary>
        /// 由專案設定讀取各COM port及其設備的通訊資訊
        /// </summary>
        public XMLProject Project
        {
            set
            {
                _project = value;

                string str;

                _project.DriverKey = "ModbusSerial";

                int comPortNum = ConvertToInt(_project.GetDriver("ComPortNumber"));

                // With no ports or no devices (empty text converts to 0), the setter returns
                // early, listModbusCom stays empty and Start does nothing.
                if (comPortNum <= 0)
                    return;

                int deviceNum = ConvertToInt(_project.GetDriver("DeviceNum"));
                if (deviceNum <= 0)
                    return;

                bool bExistThisComPort = false; //設備清單中有在此ComPort項目下

                string deviceComPort;

                // Every device is tested against every port. A device joins port i only when its
                // ComPort text equals ComPort{i} exactly, so a device naming no configured port is
                // skipped.
                for (int i = 0; i < comPortNum; i++)
                {
                    deviceComPort = _project.GetDriver("ComPort" + i.ToString());

                    List<ModbusDevice> listModbusDevice = new List<ModbusDevice>();
                    for (int j = 0; j < deviceNum; j++)
                    {
                        // Selects device j; the GetDevice reads below depend on this selection.
                        _project.DeviceKey = _project.GetDeviceKey(j);

                        if (deviceComPort.Equals(_project.GetDevice("ComPort")))
                        {
                            // Set even when the device has no registers, so such a port still gets
                            // a ModbusCom entry.
                            bExistThisComPort = true;

                            int registerNum = ConvertToInt(_project.GetDevice("RegisterNumber"));
                            // Devices with zero or negative RegisterNumber are not added to the
                            // port's device list.
                            if (registerNum > 0)
                            {
                                ModbusDevice modbusDevice;          //裝置資訊
                                // Convert.ToByte throws on text outside 0–255 or on non-numeric
                                // text, and the exception leaves the setter.
                                modbusDevice.ID = Convert.ToByte(_project.GetDevice("ID"));
                                modbusDevice.ListRegister = new List<ModbusDeviceRegister>();

                                for (int k = 0; k < registerNum; k++)
                                {
                                    ModbusDeviceRegister reg = new ModbusDeviceRegister();

                                    str = _project.GetDevice("RegisterType" + k.ToString());
                                    // Each case copies the running offset into MemoryStartAddress
                                    // before advancing it. Example: with the coil offset at 100, a
                                    // DO block of length 8 gets MemoryStartAddress 100 and moves
                                    // the offset to 108, so the next DO block starts at 108.
                                    switch (str)
                                    {
                                        case "DO":          //數位輸出
                                            reg.Type = RegType.CoilStatus;
                                            reg.StartAddress = ConvertToInt(_project.GetDevice("StartAddress" + k.ToString()));
                                            reg.DataLength = ConvertToInt(_project.GetDevice("RegisterLength" + k.ToString()));
                                            reg.MemoryStartAddress = _coilStatusOffset;
                                            _coilStatusOffset += reg.DataLength;
                                            break;
                                        case "DI":          //數位輸入
                                            reg.Type = RegType.InputStatus;
                                            reg.StartAddress = ConvertToInt(_project.GetDevice("StartAddress" + k.ToString()));
                                            reg.DataLength = ConvertToInt(_project.GetDevice("RegisterLength" + k.ToString()));
                                            reg.MemoryStartAddress = _inputStatusOffset;
                                            _inputStatusOffset += reg.DataLength;
                                            break;
                                        case "AI":          //類比輸入
                                            reg.Type = RegType.InputRegister;
                                            reg.StartAddress = ConvertToInt(_project.GetDevice("StartAddress" + k.ToString()));
                                            reg.DataLength = ConvertToInt(_project.GetDevice("RegisterLength" + k.ToString()));
                                            reg.MemoryStartAddress = _inputRegisterOffset;
                                            _inputRegisterOffset += reg.DataLength;
                                            break;
                                        case "AO":          //類比輸出
                                            reg.Type = RegType.HoldingRegister;
                                            reg.StartAddress = ConvertToInt(_project.GetDevice("StartAddress" + k.ToString()));
                                            reg.DataLength = ConvertToInt(_project.GetDevice("RegisterLength" + k.ToString()));
                                            reg.MemoryStartAddress = _holdingRegisterOffset;
                                            _holdingRegisterOffset += reg.DataLength;
                                            break;
                                    }
                                    modbusDevice.ListRegister.Add(reg);
                                }
                                listModbusDevice.Add(modbusDevice);
                            }
                        }
                    }
                    // The port's serial settings are read only when at least one device matched.
                    // The flag is reset afterwards so the next port is judged on its own devices.
                    if (bExistThisComPort)
                    {
                        ModbusCom modbusCom;                //Com資訊

                        modbusCom.COMPortName = _project.GetDriver("ComPort" + i.ToString());
                        modbusCom.Mode = _project.GetDriver("Mode" + i.ToString());
                        // Stored as Int64 and cast to int when DriverScan opens the port.
                        modbusCom.Baudrate = Convert.ToInt64(_project.GetDriver("BaudRate" + i.ToString()));
                        modbusCom.DataBit = ConvertToInt(_project.GetDriver("DataBit" + i.ToString()));
                        // Only the first character of the Parity text is converted, e.g. text
                        // starting with 1 gives 1. DriverScan maps 0 to none, 1 to odd and any
                        // other value to even.
                        modbusCom.Parity = ConvertToInt(_project.GetDriver("Parity" + i.ToString()).Substring(0, 1));
                        modbusCom.StopBit = ConvertToInt(_project.GetDriver("StopBit" + i.ToString()));
                        // Timeout becomes the Modbus transport read timeout; DelayBetweenPoll is
                        // the sleep in milliseconds after each polled block.
                        modbusCom.Timeout = ConvertToInt(_project.GetDriver("TimeOut" + i.ToString()));
                        modbusCom.DelayBetweenPoll = ConvertToInt(_project.GetDriver("DelayBetweenPoll" + i.ToString()));
                        modbusCom.ListDevice = listModbusDevice;

                        listModbusCom.Add(modbusCom);
                        bExistThisComPort = false;
                    }
                }
            }
        }
        #endregion

        #region public driver function
        /// <summary>
        /// 啟動Driver
        /// </summary>
        public void Start()
        {
            if (listModbusCom.Count > 0)
            {
                // Each port gets its own DriverScan, initialized here on the calling thread;
                // initialization opens the port and reads the current outputs before any scanning
                // begins.
                for (int i = 0; i < listModbusCom.Count; i++)
                {
                    DriverScan driverScan = new DriverScan();      //宣告掃描執行緒參數
                    driverScan.ModbusCom = listModbusCom[i];
                    driverScan.DriverInitial();                    //掃描執行緒初始化

                    ThreadStart threadProgram = new ThreadStart(driverScan.Scan);      //啟動掃描執行緒
                    Thread serialScanThread = new Thread(threadProgram);

                    listThreadScan.Add(serialScanThread);
                    listDriverScan.Add(driverScan);
                }

                // Threads start only after every port has been initialized, so no scan loop runs
                // while another port is still opening.
                if (listThreadScan.Count > 0)
                {
                    for (int i = 0; i < listThreadScan.Count; i++)
                    {
                        listThreadScan[i].Start();
                    }
                }
            }
        }

        public void Stop()
        {
            for (int i = 0; i < listThreadScan.Count; i++)
            {
                // Aborting first stops the scan loop before its port is closed under it.
                listThreadScan[i].Abort();
                listDriverScan[i].SerialClose();
            }
        }

        /// <summary>
        /// 取得Driver當前錯誤代碼
        /// </summary>
        /// <returns></returns>
        public int GetLastError()
        {
            // Always reports no error; scan failures are handled inside DriverScan.
            return 0;
        }
        #endregion

        #region protected data converter
        /// <summary>
        /// An empty string counts as 0. Values outside the Int32 range, or non-numeric text, throw
        /// instead of being clamped.
        /// </summary>
        public int ConvertToInt(string key)
        {
            // A null string is not caught by this test, but Convert.ToInt32 returns 0 for null.
            if (key == "")
                key = "0";

            return Convert.ToInt32(key);
        }
        #endregion
    }
}
