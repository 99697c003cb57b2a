using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>A socat pty pair: the port the program opens, linked as name in the folder, and the device's end, name + ".device".</summary>
    public sealed class SerialPair : IDisposable
    {
        readonly Process socat;
        public readonly string Port, Device;

        public SerialPair(string folder, string name)
        {
            Port = Path.Combine(folder, name);
            Device = Port + ".device";
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + Device) { UseShellExecute = false });
            if (!Programs.WaitFor(() => File.Exists(Port) && File.Exists(Device), 5000))
                throw new IOException("socat made no pty pair");
        }

        public void Dispose()
        {
            Programs.Stop(socat);
        }
    }
}
