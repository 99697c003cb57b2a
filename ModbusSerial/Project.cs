/*
 * Plain configuration records that Driver.Project builds and DriverScan reads: one ModbusCom per
 * serial port, its devices, and each device's register blocks.
 */
using System;
using System.Collections.Generic;

namespace ModbusSerial
{
    internal struct ModbusCom
    {
        public string COMPortName;
        public string Mode;
        public Int64 Baudrate;
        public int DataBit;
        public int Parity;
        public int Timeout;
        public int StopBit;
        public int DelayBetweenPoll;
        /// <summary>
        /// A list reference, so copies of the struct share the same device list.
        /// </summary>
        public List<ModbusDevice> ListDevice;
    }

    internal struct ModbusDevice
    {
        public byte ID;
        public List<ModbusDeviceRegister> ListRegister;
    }

    internal struct ModbusDeviceRegister
    {
        public RegType Type;
        public int StartAddress;
        public int DataLength;
        /// <summary>
        /// Index of the block's first point in shared memory; StartAddress is its first Modbus
        /// address on the device.
        /// </summary>
        public int MemoryStartAddress;
    }

    internal enum RegType
    {
        CoilStatus,
        InputStatus,
        InputRegister,
        HoldingRegister
    }
}
