// Stand-in for the 8084W counter/frequency module library (pac8084WNet), a device that can't be
// had here. Its input is a simulated pulse signal: the frequency in Hz is read from the text file
// "pac8084W.signal" in the working folder (a missing or unreadable file means 0 Hz); the count
// grows by that frequency over the time that passes, and ClrCnt clears it.
using System;
using System.Diagnostics;
using System.IO;

namespace pac8084WNet
{
    public static class pac8084W
    {
        public const string SignalFile = "pac8084W.signal";

        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double count;
        static double lastSeconds;

        static uint Frequency()
        {
            uint freq;
            try { uint.TryParse(File.ReadAllText(SignalFile).Trim(), out freq); }
            catch (IOException) { freq = 0; }
            return freq;
        }

        static void Advance()
        {
            double now = clock.Elapsed.TotalSeconds;
            count += Frequency() * (now - lastSeconds);
            lastSeconds = now;
        }

        public static int ReadFreq(int slot, int chip, ref uint freq)
        {
            Advance();
            freq = Frequency();
            return 0;
        }

        public static int ClrCnt(int slot, int chip)
        {
            Advance();
            count = 0;
            return 0;
        }
    }
}
