/*
 * Entry point that runs frmOpenDataBase as the application's main window.
 */
using System;
using System.Windows.Forms;
namespace OpenDatabase
{
	static class Program
	{
		[MTAThread]
		static void Main()
		{
			Application.Run(new frmOpenDataBase());
		}
	}
}
