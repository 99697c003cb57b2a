// Stand-in for the remote I/O modules on the scan engine's serial port (the far end of a pty
// pair): answers the text commands the engine's ComPort sends, each ended by a carriage return,
// from simulated module state: 013's commands ("!AA...", "#AA0c", ":AA...") here, the DCON
// commands of 014 in Dcon.cs.
//
//   mono ScanDevice.exe PORT ADDRESS:KIND[:CHANNELS] ...
//
// KIND is dio (8 DI, 8 DO), ai, counter or ao (CHANNELS channels, 4 when left out). On standard
// input: "di AA VALUE", "ai AA CH VALUE", "counter AA CH VALUE" set inputs; "do AA", "ao AA CH",
// "counter AA CH" print "NAME ... = VALUE"; "error AA 1|0" makes a module answer "?AA", "silent AA
// 1|0" makes it answer nothing. Outputs received are printed as "write do AA VALUE",
// "write ao AA CH VALUE", "reset counter AA CH".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace ScanDevice
{
    class Module
    {
        public string Kind;
        public int Channels;
        public uint DI, DO;
        public int[] AI, Counter;
        public double[] AO;
        public bool Error, Silent;
    }

    partial class Program
    {
        static readonly Dictionary<string, Module> modules = new Dictionary<string, Module>();
        static readonly object sync = new object();

        static void Main(string[] args)
        {
            for (int i = 1; i < args.Length; i++)
            {
                string[] spec = args[i].Split(':');
                int channels = spec.Length > 2 ? int.Parse(spec[2]) : spec[1] == "dio" ? 8 : 4;
                modules[spec[0]] = new Module { Kind = spec[1], Channels = channels, AI = new int[channels], Counter = new int[channels], AO = new double[channels] };
            }
            // separate streams: a FileStream that reads and writes a tty writes its read-ahead back
            var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            var output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(() => Serve(input, output)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Module m;
                if (w.Length < 2 || !modules.TryGetValue(w[1], out m))
                {
                    Print("usage: see the top of ScanDevice.cs");
                    continue;
                }
                lock (sync)
                {
                    switch (w[0] + " " + w.Length)
                    {
                        case "di 3": m.DI = uint.Parse(w[2]); break;
                        case "ai 4": m.AI[int.Parse(w[2])] = int.Parse(w[3]); break;
                        case "counter 4": m.Counter[int.Parse(w[2])] = int.Parse(w[3]); break;
                        case "error 3": m.Error = w[2] == "1"; break;
                        case "silent 3": m.Silent = w[2] == "1"; break;
                        case "do 2": Print("do " + w[1] + " = " + m.DO); break;
                        case "ao 3": Print("ao " + w[1] + " " + w[2] + " = " + m.AO[int.Parse(w[2])].ToString(CultureInfo.InvariantCulture)); break;
                        case "counter 3": Print("counter " + w[1] + " " + w[2] + " = " + m.Counter[int.Parse(w[2])]); break;
                        default: Print("usage: see the top of ScanDevice.cs"); break;
                    }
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

        static void Serve(Stream input, Stream port)
        {
            var command = new StringBuilder();
            int c;
            while ((c = input.ReadByte()) >= 0)
            {
                if (c != '\r')
                {
                    command.Append((char)c);
                    continue;
                }
                string text = command.ToString();
                command.Clear();
                if (text.Length < 3)
                    continue;
                Module m;
                if (!modules.TryGetValue(text.Substring(1, 2), out m) || m.Silent)
                    continue;
                string answer;
                lock (sync)
                    answer = m.Error ? "?" + text.Substring(1, 2) : Answer(text, text.Substring(1, 2), m);
                if (answer == null)
                    continue;
                byte[] bytes = Encoding.ASCII.GetBytes(answer + "\r");
                port.Write(bytes, 0, bytes.Length);
                port.Flush();
            }
        }

        /// <summary>The DO then the DI of a dio module, 2 hex digits each.</summary>
        static string DioHex(Module m)
        {
            return m.DO.ToString("X2") + m.DI.ToString("X2");
        }

        static string CounterHex(Module m, int channel)
        {
            return ((uint)m.Counter[channel]).ToString("X8");
        }

        static void WriteDO(Module m, string address, uint value)
        {
            m.DO = value;
            Print("write do " + address + " " + m.DO);
        }

        static void WriteAO(Module m, string address, int channel, string value)
        {
            m.AO[channel] = double.Parse(value, CultureInfo.InvariantCulture);
            Print("write ao " + address + " " + channel + " " + m.AO[channel].ToString(CultureInfo.InvariantCulture));
        }

        static void ResetCounter(Module m, string address, int channel)
        {
            m.Counter[channel] = 0;
            Print("reset counter " + address + " " + channel);
        }

        /// <summary>The AI channels as 4 hex digits each.</summary>
        static string AIHex(Module m)
        {
            var values = new StringBuilder();
            foreach (int v in m.AI) values.Append(((ushort)v).ToString("X4"));
            return values.ToString();
        }

        /// <summary>An AO channel's value as read back: 6 characters on a 2-channel module, else 7.</summary>
        static string AOText(Module m, int channel)
        {
            return m.AO[channel].ToString(m.Channels == 2 ? "+00.00;-00.00" : "+00.000;-00.000", CultureInfo.InvariantCulture);
        }

        /// <summary>The answer to a command of the scan engine's text protocol, null when there is none.</summary>
        static string Answer(string command, string address, Module m)
        {
            string body = command.Substring(3);
            if (command[0] == '!')
            {
                if (body == "" && m.Kind == "dio")
                    return "!" + DioHex(m);
                if (body == "" && m.Kind == "ai")
                    return "!" + AIHex(m);
                if (body.Length == 1 && m.Kind == "counter")
                    return "!" + CounterHex(m, Convert.ToInt32(body, 16));
            }
            else if (command[0] == '#' && body.Length == 2 && m.Kind == "ao")
            {
                return "!" + address + AOText(m, Convert.ToInt32(body.Substring(1), 16));
            }
            else if (command[0] == ':')
            {
                if (body.StartsWith("CW") && m.Kind == "dio")
                {
                    WriteDO(m, address, uint.Parse(body.Substring(4)));
                    return ">";
                }
                if (body.StartsWith("CW") && m.Kind == "ao")
                {
                    WriteAO(m, address, body[3] - '0', body.Substring(4));
                    return ">";
                }
                if (body.StartsWith("CCR") && m.Kind == "counter")
                {
                    ResetCounter(m, address, int.Parse(body.Substring(3)));
                    return ">";
                }
                if (body.StartsWith("CFR") || body.StartsWith("WDT") || body == "ADL")
                    return ">";
            }
            return DconAnswer(command, address, m);
        }
    }
}
