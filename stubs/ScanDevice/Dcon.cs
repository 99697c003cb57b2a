using System;

namespace ScanDevice
{
    partial class Program
    {
        /// <summary>
        /// The answer to a DCON command (014's ComPort and MemoryLoop): "@AA" reads DO and DI,
        /// "@AA" + hex writes DO; "#AA" reads the AI channels, "#AAc" a counter, "#AAc" + value
        /// writes an AO channel; "$AA8c" reads an AO channel back, "$AA6c" resets a counter,
        /// "$AACc" clears a latch, "$AAL0"/"$AAL1" read the latched DI; "~AA..." is the watchdog.
        /// </summary>
        static string DconAnswer(string command, string address, Module m)
        {
            string body = command.Substring(3);
            switch (command[0])
            {
                case '@':
                    if (m.Kind != "dio")
                        return null;
                    if (body == "")
                        return ">" + DioHex(m);
                    WriteDO(m, address, Convert.ToUInt32(body, 16));
                    return ">";
                case '#':
                    if (body == "" && m.Kind == "ai")
                        return ">" + AIHex(m);
                    if (body.Length == 1 && m.Kind == "counter")
                        return ">" + CounterHex(m, Convert.ToInt32(body, 16));
                    if (body.Length > 1 && m.Kind == "ao")
                    {
                        WriteAO(m, address, body[0] - '0', body.Substring(1));
                        return ">";
                    }
                    return null;
                case '$':
                    if (body.Length == 2 && body[0] == '8' && m.Kind == "ao")
                        return "!" + address + AOText(m, Convert.ToInt32(body.Substring(1), 16));
                    if (body.Length == 2 && body[0] == '6' && m.Kind == "counter")
                    {
                        ResetCounter(m, address, Convert.ToInt32(body.Substring(1), 16));
                        return "!" + address;
                    }
                    if ((body == "L0" || body == "L1") && m.Kind == "dio")
                        return "!" + DioHex(m);
                    return body.StartsWith("C") ? "!" + address : null;
                case '~':
                    return "!" + address;
            }
            return null;
        }
    }
}
