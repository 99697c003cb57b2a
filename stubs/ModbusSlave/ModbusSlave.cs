// Stand-in for a Modbus slave device on a serial line (the far end of a pty pair): answers read
// coils/inputs/holding/input registers (functions 1-4) and write single coil/register (5, 6) in RTU
// or ASCII framing, for the slave ids given. Each id has 1000 points of each table.
//
//   mono ModbusSlave.exe PORT RTU|ASCII ID[,ID...]
//
// On standard input, "TABLE ID ADDRESS VALUE" sets a point and "TABLE ID ADDRESS" prints
// "TABLE ID ADDRESS = VALUE" (TABLE: coil, input, holding, inputreg); every write received from
// the master is printed as "write TABLE ID ADDRESS VALUE".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Modbus.IO;

namespace ModbusSlave
{
    class Device
    {
        public readonly Dictionary<string, ushort[]> Tables = new Dictionary<string, ushort[]>
        {
            { "coil", new ushort[1000] }, { "input", new ushort[1000] }, { "holding", new ushort[1000] }, { "inputreg", new ushort[1000] },
        };
    }

    class Program
    {
        static readonly string[] TableOfFunction = { null, "coil", "input", "holding", "inputreg", "coil", "holding" };
        static readonly Dictionary<byte, Device> devices = new Dictionary<byte, Device>();
        static readonly object sync = new object();

        static void Main(string[] args)
        {
            bool ascii = args[1].ToUpperInvariant() == "ASCII";
            foreach (string id in args[2].Split(','))
                devices[byte.Parse(id)] = new Device();
            // separate streams: a FileStream that reads and writes a tty writes its read-ahead back
            var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            var output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            var server = new Thread(() => Serve(input, output, ascii)) { IsBackground = true };
            server.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Device device;
                ushort[] table;
                if (words.Length < 3 || !devices.TryGetValue(byte.Parse(words[1]), out device) || !device.Tables.TryGetValue(words[0], out table))
                {
                    Print("usage: TABLE ID ADDRESS [VALUE]");
                    continue;
                }
                int address = int.Parse(words[2]);
                lock (sync)
                {
                    if (words.Length > 3)
                        table[address] = (ushort)int.Parse(words[3]);
                    else
                        Print(words[0] + " " + words[1] + " " + address + " = " + table[address]);
                }
            }
        }

        static void Print(string text)
        {
            lock (Console.Out)
            {
                Console.WriteLine(text);
                Console.Out.Flush();
            }
        }

        static void Serve(Stream input, Stream port, bool ascii)
        {
            while (true)
            {
                byte[] request = ascii ? ReadAscii(input) : ReadRtu(input);
                Device device;
                if (request == null || !devices.TryGetValue(request[0], out device))
                    continue;
                byte[] answer = ModbusSerialTransport.Encode(Answer(device, request), ascii);
                port.Write(answer, 0, answer.Length);
                port.Flush();
            }
        }

        /// <summary>The 6 bytes id, function, address, count or value of a request; null when its check fails.</summary>
        static byte[] ReadRtu(Stream port)
        {
            // Every request is taken as exactly 8 bytes, which fits functions 1 to 6 only, whereas
            // a Modbus RTU slave finds frame ends by silence on the line.
            byte[] frame = new byte[8];
            for (int read = 0; read < 8;)
            {
                int n = port.Read(frame, read, 8 - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            ushort crc = ModbusSerialTransport.Crc16(frame, 6);
            if (frame[6] != (byte)crc || frame[7] != (byte)(crc >> 8))
                return null;
            Array.Resize(ref frame, 6);
            return frame;
        }

        static byte[] ReadAscii(Stream port)
        {
            var line = new StringBuilder();
            int c;
            while ((c = port.ReadByte()) != '\n')
            {
                if (c < 0) throw new EndOfStreamException();
                if (c == ':') line.Clear();
                line.Append((char)c);
            }
            byte[] frame = ModbusSerialTransport.DecodeAscii(line.ToString());
            return frame != null && frame.Length == 6 ? frame : null;
        }

        static byte[] Answer(Device device, byte[] request)
        {
            byte id = request[0], function = request[1];
            int address = (request[2] << 8) | request[3];
            int value = (request[4] << 8) | request[5];
            if (function < 1 || function > 6)
                return new byte[] { id, (byte)(function | 0x80), 1 };
            ushort[] table = device.Tables[TableOfFunction[function]];
            int count = function <= 4 ? value : 1;
            // A count of zero gets exception 2 here, whereas the Modbus specification answers a
            // quantity outside its allowed range with exception 3, and this stub sets no upper
            // bound such as 2000 coils or 125 registers.
            if (address + count > table.Length || count < 1)
                return new byte[] { id, (byte)(function | 0x80), 2 };
            lock (sync)
            {
                if (function == 5 || function == 6)
                {
                    // Any value other than 0xFF00 clears the coil here, whereas a Modbus slave
                    // answers any value but 0xFF00 and 0x0000 with exception 3 and leaves the coil
                    // unchanged.
                    table[address] = function == 5 ? (ushort)(value == 0xFF00 ? 1 : 0) : (ushort)value;
                    Print("write " + TableOfFunction[function] + " " + id + " " + address + " " + table[address]);
                    return request;
                }
                var answer = new List<byte> { id, function, 0 };
                if (function <= 2)
                    for (int i = 0; i < count; i += 8)
                    {
                        byte bits = 0;
                        for (int b = 0; b < 8 && i + b < count; b++)
                            if (table[address + i + b] != 0) bits |= (byte)(1 << b);
                        answer.Add(bits);
                    }
                else
                    for (int i = 0; i < count; i++)
                    {
                        answer.Add((byte)(table[address + i] >> 8));
                        answer.Add((byte)table[address + i]);
                    }
                answer[2] = (byte)(answer.Count - 3);
                return answer.ToArray();
            }
        }
    }
}
