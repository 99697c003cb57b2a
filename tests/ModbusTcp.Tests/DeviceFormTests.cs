/*
 * Opens the ModbusTcp DeviceForm as an MDI child of a Host form that counts RefreshDriver calls.
 * The project file it works on is written by Start with two IPs. The tests check what adding,
 * modifying and removing a device write, reading the result back through a fresh XMLProject from
 * Saved and through the raw XML. Open builds a new XMLProject for every form, with the driver
 * preset. AddRanges fills the range dialog by control name and presses OK.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ListDriver;
using ModbusTcp;
using Project;
using Tests;
using Xunit;

public class DeviceFormTests
{
    /// <summary>The designer program's part: the MDI parent that DeviceForm asks to refresh.</summary>
    class Host : Form, IListDriver
    {
        /// <summary>
        /// Add, two modifies and a remove bring this to 4. A refused add leaves it unchanged.
        /// </summary>
        public int Refreshed;

        public Host()
        {
            IsMdiContainer = true;
        }

        public void RefreshDriver()
        {
            Refreshed++;
        }
    }

    Host host;
    XMLProject project;
    /// <summary>
    /// xUnit builds the class per test, so each test gets its own temp folder.
    /// </summary>
    readonly string file = Path.Combine(Programs.TempFolder(), "Project.xml");

    DeviceForm Open(string state, string deviceKey = null)
    {
        project = new XMLProject();
        project.ProjectFilePath = file;
        // the designer program has its driver selected
        project.DriverKey = "ModbusTcp";
        var form = new DeviceForm { MdiParent = host, Project = project };
        // DeviceKey is set before SetDeviceState, so that "Modify" loads that device's ranges into
        // the list.
        if (deviceKey != null) form.DeviceKey = deviceKey;
        form.SetDeviceState(state);
        form.Show();
        return form;
    }

    static void AddRanges(DeviceForm form, params string[] boxesAndValues)
    {
        Dialogs.Click(form, "btAddFC_Click", dialog =>
        {
            // The arguments alternate box name and text. Each box is searched for through nested
            // controls.
            for (int i = 0; i < boxesAndValues.Length; i += 2)
                dialog.Controls.Find(boxesAndValues[i], true)[0].Text = boxesAndValues[i + 1];
            ((Button)dialog.Controls.Find("btOK", true)[0]).PerformClick();
        });
    }

    static ListView Ranges(DeviceForm form)
    {
        return Dialogs.Field<ListView>(form, "lvFC");
    }

    XMLProject Saved(string deviceKey)
    {
        var project = new XMLProject();
        project.ProjectFilePath = file;
        project.DriverKey = "ModbusTcp";
        project.DeviceKey = deviceKey;
        return project;
    }

    void Start()
    {
        host = new Host();
        File.WriteAllText(file, "<Project><Driver Name=\"ModbusTcp\"><Value Name=\"ipNumber\">2</Value>" +
            "<Value Name=\"IP0\">127.0.0.1</Value><Value Name=\"IP1\">127.0.0.2</Value></Driver></Project>");
        host.Show();
    }

    [Fact]
    public void AddsADeviceWithItsRangesThenModifiesAndRemovesIt()
    {
        Start();
        var form = Open("New");
        // Index 1 picks the second IP from the file.
        Dialogs.Field<ComboBox>(form, "cmbIP").SelectedIndex = 1;
        Dialogs.Field<TextBox>(form, "txtID").Text = "3";
        AddRanges(form, "txtDIStart", "5", "txtDILength", "10", "txtAOStart", "0", "txtAOLength", "2");
        Dialogs.Click(form, "btDeviceAdd_Click");
        Assert.Equal(1, host.Refreshed);

        // The key is built from the IP with its dots written as 'o', followed by the ID.
        var saved = Saved("IP127o0o0o2ID3");
        Assert.Equal("1", saved.GetDriver("DeviceNum"));
        Assert.Equal("127.0.0.2", saved.GetDevice("IP"));
        Assert.Equal("3", saved.GetDevice("ID"));
        Assert.Equal("2", saved.GetDevice("RegisterNumber"));
        // The range text is 10001-based for DI. Start 5 gives 10006, and length 10 ends at 10015.
        // AO start 0, length 2 gives 40001~40002.
        Assert.Equal(new[] { "DI", "5", "10", "10006~10015" }, new[] { "RegisterType0", "StartAddress0", "RegisterLength0", "SelectItem0" }.Select(saved.GetDevice));
        Assert.Equal(new[] { "AO", "0", "2", "40001~40002" }, new[] { "RegisterType1", "StartAddress1", "RegisterLength1", "SelectItem1" }.Select(saved.GetDevice));
        string xml = File.ReadAllText(file);
        Assert.Contains("<Memory Type=\"InputStatus\" Number=\"10\">", xml);
        Assert.Contains("Name=\"10006\"", xml);
        Assert.Contains("Name=\"10015\"", xml);
        Assert.Contains("<Memory Type=\"HoldingRegister\" Number=\"2\">", xml);
        // Each point's description joins the IP, the ID and the address.
        Assert.Contains("Name=\"40002\" Description=\"IP:127.0.0.2ID3Address:40002\"", xml);
        // An unused type is still written, with Number 0.
        Assert.Contains("<Memory Type=\"CoilStatus\" Number=\"0\" />", xml);
        form.Dispose();

        form = Open("Modify", "IP127o0o0o2ID3");
        Assert.Equal(new[] { "10006~10015", "40001~40002" }, Ranges(form).Items.Cast<ListViewItem>().Select(i => i.Text));
        Ranges(form).Items[0].Selected = true;
        Dialogs.Click(form, "btRemoveFC_Click");
        // Removing the DI range leaves the AO range as index 0, and the InputStatus block drops to
        // Number 0.
        Dialogs.Click(form, "btDeviceModify_Click");
        saved = Saved("IP127o0o0o2ID3");
        Assert.Equal("1", saved.GetDevice("RegisterNumber"));
        Assert.Equal("AO", saved.GetDevice("RegisterType0"));
        Assert.Matches("<Memory Type=\"InputStatus\" Number=\"0\"\\s*(/>|>\\s*</Memory>)", File.ReadAllText(file));

        // the form stays open with its range: a second save keeps it
        Dialogs.Click(form, "btDeviceModify_Click");
        Assert.Equal("1", Saved("IP127o0o0o2ID3").GetDevice("RegisterNumber"));

        // Remove changes the designer's project, which the designer saves
        Dialogs.Click(form, "btDeviceRemove_Click");
        Assert.Equal(4, host.Refreshed);
        Assert.Equal(0, project.DeviceNum);
        // Remove changes only the in-memory project, so DeviceNum is checked there and not in the
        // file.
        Assert.Equal("0", project.GetDriver("DeviceNum"));
    }

    [Fact]
    public void ASecondDeviceWithTheSameIPAndIDIsRefused()
    {
        Start();
        var form = Open("New");
        Dialogs.Field<TextBox>(form, "txtID").Text = "7";
        Dialogs.Click(form, "btDeviceAdd_Click");
        string before = File.ReadAllText(file);

        // No IP is chosen, so both forms use the combo box's default, and the key clashes on ID 7
        // alone.
        form = Open("New");
        Dialogs.Field<TextBox>(form, "txtID").Text = "7";
        Dialogs.Field<TextBox>(form, "txtNickname").Text = "again";
        string message = null;
        Dialogs.Click(form, "btDeviceAdd_Click", dialog => { message = Dialogs.Text(dialog); dialog.Close(); });
        Assert.Contains("There is a same ID in the devices.", message);
        // The refused add writes nothing and calls no refresh.
        Assert.Equal(before, File.ReadAllText(file));
        Assert.Equal(1, host.Refreshed);
    }
}
