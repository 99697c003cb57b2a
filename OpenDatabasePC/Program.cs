/*
 * Starts the Windows Forms message loop on the database viewer form after enabling visual styles
 * and GDI+ text rendering defaults.
 */
using System;
using System.Windows.Forms;

namespace OpenDatabasePC
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmOpenDatabasePC());
        }
    }
}
