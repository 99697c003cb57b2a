// Stand-in for the 8084W counter/frequency module library (pac8084WNet), a device that can't be
// had here. Its input is a simulated pulse signal on every channel: the frequency in Hz is read
// from the text file "pac8084W.signal" in the working folder (a missing or unreadable file means
// 0 Hz); the count grows by that frequency over the time that passes, and ClrCnt clears it.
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

        /// <summary>Adds the pulses since the last call to the count; returns the frequency read.</summary>
        static uint Advance()
        {
            uint freq = Frequency();
            double now = clock.Elapsed.TotalSeconds;
            count += freq * (now - lastSeconds);
            lastSeconds = now;
            return freq;
        }

        public static int ReadFreq(int slot, int chip, ref uint freq)
        {
            freq = Advance();
            return 0;
        }

        public static int ClrCnt(int slot, int chip)
        {
            Advance();
            count = 0;
            return 0;
        }

        public static int Init(int slot)
        {
            return 0;
        }

        /// <summary>The count, and its low 16 bits as the channel value.</summary>
        public static int ReadPulseDir(int slot, int channel, ref int counter, ref short value)
        {
            Advance();
            counter = (int)count;
            value = (short)counter;
            return 0;
        }

        public static int ReadUpDown(int slot, int channel, ref int counter, ref short value)
        {
            return ReadPulseDir(slot, channel, ref counter, ref value);
        }

        public static int ReadABPhase(int slot, int channel, ref int counter, ref short value)
        {
            return ReadPulseDir(slot, channel, ref counter, ref value);
        }

        /// <summary>The count and the input level (high while the signal has a frequency).</summary>
        public static int ReadUpCnt(int slot, int channel, ref uint counter, ref ushort level)
        {
            uint freq = Advance();
            counter = (uint)count;
            level = (ushort)(freq > 0 ? 1 : 0);
            return 0;
        }
    }
}
