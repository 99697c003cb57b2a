// Stand-in for the NModbus library (not served here): a working Modbus master over a serial port,
// RTU (CRC-16) or ASCII (LRC) framing, with only the members the project calls. An exception
// response, a bad check or a timeout throws.
using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using Modbus.IO;

namespace Modbus
{
    /// <summary>The slave answered with an exception response.</summary>
    public class SlaveException : Exception
    {
        public byte SlaveExceptionCode { get; private set; }

        public SlaveException(byte function, byte code)
            : base("Function " + function + ": slave exception code " + code)
        {
            SlaveExceptionCode = code;
        }
    }
}

namespace Modbus.IO
{
    /// <summary>Sends a request frame and reads the answer, in RTU or ASCII framing.</summary>
    public class ModbusSerialTransport
    {
        private readonly SerialPort port;
        private readonly bool ascii;

        internal ModbusSerialTransport(SerialPort port, bool ascii)
        {
            this.port = port;
            this.ascii = ascii;
        }

        /// <summary>Milliseconds to wait for an answer.</summary>
        public int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }

        /// <summary>Sends slave id + pdu and returns the answer's pdu (function code first).</summary>
        internal byte[] Request(byte slave, byte[] pdu)
        {
            // This stub sends each request once, so the first timeout, exception response or bad
            // answer throws. NModbus retries a failed request before throwing, three times by
            // default through its Transport.Retries setting.
            byte[] frame = new byte[pdu.Length + 1];
            frame[0] = slave;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            port.DiscardInBuffer();
            byte[] message = Encode(frame, ascii);
            port.Write(message, 0, message.Length);
            byte[] answer = ascii ? ReadAscii() : ReadRtu();
            if (answer[0] != slave)
                throw new IOException("Answer from slave " + answer[0] + " to a request for slave " + slave);
            byte function = answer[1];
            if (function == (pdu[0] | 0x80))
                throw new SlaveException(pdu[0], answer[2]);
            if (function != pdu[0])
                throw new IOException("Answer with function " + function + " to function " + pdu[0]);
            byte[] result = new byte[answer.Length - 1];
            Array.Copy(answer, 1, result, 0, result.Length);
            return result;
        }

        /// <summary>The bytes on the line for a frame: with its CRC (RTU), or ':', hex with the LRC, CR LF (ASCII).</summary>
        internal static byte[] Encode(byte[] frame, bool ascii)
        {
            if (ascii)
            {
                byte[] withLrc = new byte[frame.Length + 1];
                frame.CopyTo(withLrc, 0);
                withLrc[frame.Length] = Lrc(frame, frame.Length);
                return Encoding.ASCII.GetBytes(":" + BitConverter.ToString(withLrc).Replace("-", "") + "\r\n");
            }
            ushort crc = Crc16(frame, frame.Length);
            byte[] message = new byte[frame.Length + 2];
            frame.CopyTo(message, 0);
            message[frame.Length] = (byte)crc;
            message[frame.Length + 1] = (byte)(crc >> 8);
            return message;
        }

        /// <summary>The frame of an ASCII line, without its LRC; null when the line is malformed or the LRC is wrong.</summary>
        internal static byte[] DecodeAscii(string line)
        {
            string hex = line.Trim();
            if (!hex.StartsWith(":") || hex.Length % 2 != 1 || hex.Length < 7)
                return null;
            byte[] bytes = new byte[(hex.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(1 + 2 * i, 2), 16);
            if (Lrc(bytes, bytes.Length - 1) != bytes[bytes.Length - 1])
                return null;
            Array.Resize(ref bytes, bytes.Length - 1);
            return bytes;
        }

        private byte[] ReadRtu()
        {
            var answer = new System.Collections.Generic.List<byte>(ReadExactly(2));
            if ((answer[1] & 0x80) != 0)
                answer.AddRange(ReadExactly(1));
            else if (answer[1] <= 4)
            {
                byte count = ReadExactly(1)[0];
                answer.Add(count);
                answer.AddRange(ReadExactly(count));
            }
            else
                answer.AddRange(ReadExactly(4));
            byte[] result = answer.ToArray();
            byte[] crcBytes = ReadExactly(2);
            ushort check = Crc16(result, result.Length);
            if (crcBytes[0] != (byte)(check & 0xFF) || crcBytes[1] != (byte)(check >> 8))
                throw new IOException("CRC error in the answer");
            return result;
        }

        private byte[] ReadAscii()
        {
            StringBuilder line = new StringBuilder();
            while (line.Length == 0 || line[line.Length - 1] != '\n')
            {
                char c = (char)ReadExactly(1)[0];
                if (c == ':')
                    line.Clear();
                line.Append(c);
            }
            byte[] answer = DecodeAscii(line.ToString());
            if (answer == null)
                throw new IOException("Malformed ASCII answer or LRC error");
            return answer;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
                read += port.Read(buffer, read, count - read);
            return buffer;
        }

        internal static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        internal static byte Lrc(byte[] data, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length; i++)
                sum += data[i];
            return (byte)(-sum);
        }
    }
}

namespace Modbus.Device
{
    public interface IModbusMaster
    {
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
    }

    public interface IModbusSerialMaster : IModbusMaster
    {
        ModbusSerialTransport Transport { get; }
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly ModbusSerialTransport transport;

        private ModbusSerialMaster(ModbusSerialTransport transport)
        {
            this.transport = transport;
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(new ModbusSerialTransport(serialPort, false));
        }

        public static ModbusSerialMaster CreateAscii(SerialPort serialPort)
        {
            return new ModbusSerialMaster(new ModbusSerialTransport(serialPort, true));
        }

        public ModbusSerialTransport Transport
        {
            get { return transport; }
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(1, slaveAddress, startAddress, numberOfPoints);
        }

        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadBits(2, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Write(5, slaveAddress, coilAddress, value ? (ushort)0xFF00 : (ushort)0);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Write(6, slaveAddress, registerAddress, value);
        }

        private static byte[] Pdu(byte function, ushort address, ushort value)
        {
            return new byte[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
        }

        private byte[] Read(byte function, byte slave, ushort start, ushort count, int dataBytes)
        {
            byte[] answer = transport.Request(slave, Pdu(function, start, count));
            if (answer.Length < 2 || answer[1] != dataBytes || answer.Length != 2 + dataBytes)
                throw new IOException("Answer of the wrong length");
            return answer;
        }

        private bool[] ReadBits(byte function, byte slave, ushort start, ushort count)
        {
            // This stub makes no range check on count. NModbus throws ArgumentException for a coil
            // or input read of fewer than 1 or more than 2000 points.
            byte[] answer = Read(function, slave, start, count, (count + 7) / 8);
            bool[] bits = new bool[count];
            for (int i = 0; i < count; i++)
                bits[i] = (answer[2 + i / 8] & (1 << (i % 8))) != 0;
            return bits;
        }

        private ushort[] ReadRegisters(byte function, byte slave, ushort start, ushort count)
        {
            // This stub also makes no range check here and sends the request as given. NModbus
            // throws ArgumentException for a register read of fewer than 1 or more than 125
            // points.
            byte[] answer = Read(function, slave, start, count, count * 2);
            ushort[] registers = new ushort[count];
            for (int i = 0; i < count; i++)
                registers[i] = (ushort)((answer[2 + 2 * i] << 8) | answer[3 + 2 * i]);
            return registers;
        }

        private void Write(byte function, byte slave, ushort address, ushort value)
        {
            byte[] request = Pdu(function, address, value);
            byte[] answer = transport.Request(slave, request);
            if (answer.Length != request.Length)
                throw new IOException("Answer of the wrong length");
            for (int i = 0; i < request.Length; i++)
                if (answer[i] != request[i])
                    throw new IOException("The write was not echoed");
        }
    }
}
