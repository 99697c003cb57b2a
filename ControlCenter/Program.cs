using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PlugInDriver;
using Project;

namespace ControlCenter
{
	internal static class Program
	{
		/// <summary>
		/// Starts the drivers on the project (the first argument, else Project.xml beside the
		/// program), then waits for projects sent from the PC and restarts the drivers on each one.
		/// With "web" as the first argument it receives web pages instead.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			bool web = args.Length > 0 && args[0] == "web";
			string projectFile = args.Length > 0 && !web ? args[0] : App.Path + "Project.xml";

			Loading loading = new Loading();
			loading.Show();
			Application.DoEvents();
			List<IDriver> drivers = StartDrivers(projectFile);
			loading.Close();
			Application.DoEvents();

			ReceiveFileWork receiveFileWork = new ReceiveFileWork();
			while (true)
			{
				if (web)
				{
					receiveFileWork.StandByToReceiveWP();
					continue;
				}
				receiveFileWork.StandByToReceiveProject();
				foreach (IDriver driver in drivers)
					driver.Stop();
				drivers = StartDrivers(receiveFileWork.sReceiveProjectFile);
			}
		}

		/// <summary>
		/// Hands each driver its offsets, read from its own driver section of the project, then
		/// the project, and starts it.
		/// </summary>
		static List<IDriver> StartDrivers(string projectFile)
		{
			XMLProject project = new XMLProject();
			project.ProjectFilePath = projectFile;
			List<IDriver> drivers = new List<IDriver>();
			drivers.Add(new MathCurve.Driver());
			drivers.Add(new ModbusSerial.Driver());
			foreach (IDriver driver in drivers)
			{
				project.DriverKey = driver.GetType().Namespace;
				driver.InputRegisterOffset = ToInt(project.GetDriver("InputRegisterOffset"));
				driver.HoldingRegisterOffset = ToInt(project.GetDriver("HoldingRegisterOffset"));
				driver.InputStatusOffset = ToInt(project.GetDriver("InputStatusOffset"));
				driver.CoilStatusOffset = ToInt(project.GetDriver("CoilStatusOffset"));
				driver.Project = project;
				driver.Start();
			}
			return drivers;
		}

		static int ToInt(string value)
		{
			return value == "" ? 0 : Convert.ToInt32(value);
		}
	}
}
