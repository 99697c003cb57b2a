using System;
using System.IO;
using System.Windows.Forms;
using ListDriver;
using ModbusTcp;
using Project;

namespace ModbusTcpExample
{
    /// <summary>
    /// The designer program's part for the ModbusTcp device dialog: an MDI parent that lists the
    /// project's ModbusTcp devices and shows DeviceForm as its child, in the "New" state, or in
    /// "Modify" on the device key given as the argument. The project is ModbusTcp.xml beside the
    /// program.
    /// </summary>
    class Designer : Form, IListDriver
    {
        readonly XMLProject project = new XMLProject();
        readonly ListBox devices = new ListBox { Dock = DockStyle.Left, Width = 220 };

        Designer(string deviceKey)
        {
            Text = "ModbusTcp devices";
            IsMdiContainer = true;
            ClientSize = new System.Drawing.Size(760, 580);
            Controls.Add(devices);
            project.ProjectFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModbusTcp.xml");
            RefreshDriver();

            DeviceForm form = new DeviceForm();
            form.MdiParent = this;
            form.Project = project;
            if (deviceKey == null)
            {
                form.SetDeviceState("New");
            }
            else
            {
                form.DeviceKey = deviceKey;
                form.SetDeviceState("Modify");
            }
            form.Show();
        }

        /// <summary>Saves the project (DeviceForm's Remove changes it without saving) and lists its devices.</summary>
        public void RefreshDriver()
        {
            project.Save();
            project.DriverKey = "ModbusTcp";
            string[] keys = new string[project.DeviceNum];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = project.GetDeviceKey(i);
            devices.Items.Clear();
            devices.Items.AddRange(keys);
            Console.WriteLine("Devices: " + string.Join(", ", keys));
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Designer(args.Length > 0 ? args[0] : null));
        }
    }
}
