namespace ScanDevice
{
    partial class Program
    {
        /// <summary>The answer to a DCON command (014's ComPort); none yet.</summary>
        static string DconAnswer(string command, string address, Module m)
        {
            return null;
        }
    }
}
