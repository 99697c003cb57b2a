// Stand-in for the 8024W analog output module library (pac8024WNet), a device that can't be had
// here. The outputs are kept, and written to the file "pac8024W.outputs" in the working folder,
// one line "SLOT CHANNEL V|I RAW" per output set, so a test or a user can see them.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pac8024WNet
{
    public static class pac8024W
    {
        public const string OutputFile = "pac8024W.outputs";

        static readonly SortedDictionary<string, string> outputs = new SortedDictionary<string, string>();

        static int Set(int slot, int channel, string kind, short value)
        {
            lock (outputs)
            {
                outputs[slot + " " + channel] = kind + " " + value;
                File.WriteAllLines(OutputFile, outputs.Select(o => o.Key + " " + o.Value).ToArray());
            }
            return 0;
        }

        public static int VoltageOut_Hex(int slot, int channel, short value)
        {
            return Set(slot, channel, "V", value);
        }

        public static int CurrentOut_Hex(int slot, int channel, short value)
        {
            return Set(slot, channel, "I", value);
        }
    }
}
