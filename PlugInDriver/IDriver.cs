using Project;

namespace PlugInDriver
{
    /// <summary>
    /// A driver plug-in of ControlCenter: the host hands it the four shared-memory offsets, then
    /// the project, then starts it.
    /// </summary>
    public interface IDriver
    {
        int InputRegisterOffset { set; }
        int HoldingRegisterOffset { set; }
        int InputStatusOffset { set; }
        int CoilStatusOffset { set; }
        XMLProject Project { set; }
        void Start();
        void Stop();
        int GetLastError();
    }
}
