/*
 * Exercises XMLProject by saving to a temp file and reloading into a second instance. Devices are
 * keyed per driver, so one key can exist under two drivers, while DeviceNum counts only the
 * current driver's devices. The second test checks that shrinking a memory block's Number drops
 * the points at and past the new count from the saved XML.
 */
using System.IO;
using Project;
using Tests;
using Xunit;

public class XMLProjectTests
{
    [Fact]
    public void DevicesValuesAndMemoryPointsSurviveSaveAndReload()
    {
        string file = Path.Combine(Programs.TempFolder(), "Project.xml");
        var project = new XMLProject();
        project.ProjectFilePath = file;
        project.DriverKey = "ModbusTcp";
        Assert.True(project.DeviceAdd("IP1ID1", "first"));
        // These setters act on the device just added, as the reload of device 0 shows.
        project.SetDevice("IP", "10.0.0.1");
        project.SetDevice("RegisterNumber", 2);
        project.SetDeviceMemoryNumber("HoldingRegister", 2);
        project.SetDeviceMemoryName("HoldingRegister", 1, "40002");
        project.SetDeviceMemoryDescription("HoldingRegister", 1, "second AO");
        Assert.True(project.DeviceAdd("IP1ID2", "second"));
        // A key already present under the same driver is refused.
        Assert.False(project.DeviceAdd("IP1ID1", "again"));
        project.DriverKey = "MathCurve";
        // The same key is accepted once another driver is selected.
        Assert.True(project.DeviceAdd("IP1ID1", "same key, other driver"));
        project.SetSystem("AutoUpdate", "True");
        project.SetSQLValue("mysql", "host", "localhost");
        project.Save();

        var loaded = new XMLProject();
        loaded.ProjectFilePath = file;
        loaded.DriverKey = "ModbusTcp";
        // 2, not 3: the MathCurve device is not counted under ModbusTcp.
        Assert.Equal(2, loaded.DeviceNum);
        Assert.Equal("2", loaded.GetDriver("DeviceNum"));
        Assert.Equal("IP1ID2", loaded.GetDeviceKey(1));
        // GetDevice reads from the selected DeviceKey, so it must be set first.
        loaded.DeviceKey = loaded.GetDeviceKey(0);
        Assert.Equal("10.0.0.1", loaded.GetDevice("IP"));
        Assert.Equal("2", loaded.GetDevice("RegisterNumber"));
        // A missing value reads as an empty string, and so does any value of an unknown SQL
        // section.
        Assert.Equal("", loaded.GetDevice("Missing"));
        // The memory point is checked in the raw file, since no getter for it is used here.
        Assert.Contains("Name=\"40002\" Description=\"second AO\"", File.ReadAllText(file));
        Assert.Equal("True", loaded.GetSystem("AutoUpdate"));
        Assert.Equal("localhost", loaded.GetSQLValue("mysql", "host"));
        Assert.Equal("", loaded.GetSQLValue("mssql", "host"));
        Assert.Equal("", loaded.GetSQLValue("mssql", "port"));

        // A second removal of the same key returns false. The stored DeviceNum drops to "1", and
        // the remaining device moves to index 0.
        Assert.True(loaded.DeviceRemove("ModbusTcp", "IP1ID1"));
        Assert.False(loaded.DeviceRemove("ModbusTcp", "IP1ID1"));
        Assert.Equal("1", loaded.GetDriver("DeviceNum"));
        Assert.Equal("IP1ID2", loaded.GetDeviceKey(0));
        loaded.DriverKey = "MathCurve";
        Assert.Equal(1, loaded.DeviceNum);
    }

    [Fact]
    public void ANewMemoryNumberDropsThePointsPastIt()
    {
        var project = new XMLProject();
        project.ProjectFilePath = Path.Combine(Programs.TempFolder(), "Project.xml");
        project.DriverKey = "ModbusTcp";
        project.DeviceAdd("D", "D");
        project.SetDeviceMemoryNumber("CoilStatus", 3);
        for (int i = 0; i < 3; i++) project.SetDeviceMemoryName("CoilStatus", i, "0000" + (i + 1));
        // Going from 3 to 1 keeps 00001 and drops 00002 and 00003.
        project.SetDeviceMemoryNumber("CoilStatus", 1);
        project.Save();
        string xml = File.ReadAllText(project.ProjectFilePath);
        Assert.Contains("Number=\"1\"", xml);
        Assert.Contains("00001", xml);
        Assert.DoesNotContain("00002", xml);
    }
}
