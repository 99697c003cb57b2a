/*
 * Launches the project's executables as mono child processes with redirected streams and helps
 * tests drive them. A program can be run to completion with its output captured, or started,
 * polled until some condition holds or time runs out, and then killed. Fresh folders under the
 * system temp path give each run its own working folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>Starts the project's programs from bin/ under mono, as the README's run command does.</summary>
    public static class Programs
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(Programs).Assembly.Location);

        public static Process Start(string name, string workingFolder, params string[] args)
        {
            var info = new ProcessStartInfo("mono", "--debug \"" + Path.Combine(Bin, name + ".exe") + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = workingFolder ?? Bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes Mono match file paths without regard to case and accept backslashes as
            // separators, as on Windows.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>Runs a program to its end and returns what it printed.</summary>
        public static string Run(string name, string workingFolder, params string[] args)
        {
            using (var p = Start(name, workingFolder, args))
            {
                // Output is read to its end before waiting, so the child never stalls on a full
                // output pipe while this waits for it.
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(60000)) p.Kill();
                return output;
            }
        }

        public static void Stop(Process p)
        {
            try { if (!p.HasExited) p.Kill(); } catch (InvalidOperationException) { }
            p.WaitForExit(5000);
            p.Dispose();
        }

        /// <summary>Waits up to the given time for a condition to hold.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            // One last check after time runs out counts a condition that became true during the
            // final sleep; with 0 ms it is the only check.
            return condition();
        }

        public static string TempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "embedded-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
