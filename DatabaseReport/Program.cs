/*
 * Runs frmMain as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace DatabaseReport
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
