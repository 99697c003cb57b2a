// Stand-in for the 8017H analog input module library (pac8017HNet), a device that can't be had
// here. Its inputs are simulated: the file "pac8017H.signal" in the working folder holds the raw
// value of each channel, separated by white space (channel 0 first; a missing value reads 0). The
// module reports single-ended wiring, so 16 channels.
using System;
using System.IO;

namespace pac8017HNet
{
    public static class pac8017HW
    {
        public const string SignalFile = "pac8017H.signal";

        public static int SingleEndJumper(int slot, ref short singleEnded)
        {
            singleEnded = 1;
            return 0;
        }

        public static int ReadAIHex(int slot, int channel, int typeCode, ref short value)
        {
            string[] values = new string[0];
            try { values = File.ReadAllText(SignalFile).Split((char[])null, StringSplitOptions.RemoveEmptyEntries); }
            catch (IOException) { }
            short parsed = 0;
            value = channel < values.Length && short.TryParse(values[channel], out parsed) ? parsed : (short)0;
            return 0;
        }
    }
}
