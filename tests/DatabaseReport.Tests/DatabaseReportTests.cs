/*
 * Drives the DatabaseReport main form directly against the test schema. Controls are found by
 * field name and handlers are invoked by method name through Dialogs. Each test gets a fresh form,
 * because xUnit builds the class per test, and the settings file is deleted before and after.
 * Connect fills the MySQL fields and clicks connect. Query picks elogger_test and a table, sets a
 * fixed date range and a grouping radio button, then runs the query. Column reads one grid column.
 * The tests cover schema and table lists, query rows, CSV export, the trend chart, saved settings,
 * and the message on a bad password.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DatabaseReport;
using Tests;
using Xunit;

/// <summary>
/// DatabaseReport against the private MariaDB server that test.sh starts on 127.0.0.1:3307 with
/// the tables of schema.sql.
/// </summary>
public class DatabaseReportTests : IDisposable
{
    /// <summary>
    /// Connecting writes this file, and a new form reads it back, as the settings test shows.
    /// </summary>
    static readonly string Settings = Path.Combine(AppInfo.ExecutePath, "DBReport.pro");
    readonly frmMain form;

    public DatabaseReportTests()
    {
        // It is deleted before the form is built, so settings saved by another test can't prefill
        // the fields.
        File.Delete(Settings);
        form = new frmMain();
        form.Show();
    }

    public void Dispose()
    {
        form.Dispose();
        File.Delete(Settings);
    }

    T Get<T>(string name)
    {
        return Dialogs.Field<T>(form, name);
    }

    void Connect(string password)
    {
        Get<RadioButton>("rdBMYSQL").Checked = true;
        Get<TextBox>("txtIP").Text = "127.0.0.1";
        Get<TextBox>("txtPort").Text = "3307";
        Get<TextBox>("txtUName").Text = "report";
        Get<TextBox>("txtPwd").Text = password;
        Dialogs.Click(form, "btnConn_Click");
    }

    void Query(string table, string range)
    {
        var databases = Get<ComboBox>("cbDbName");
        // IndexOf returns -1 for a missing item, and SelectedIndex -1 clears the selection, which
        // makes the query fail rather than pick another table.
        databases.SelectedIndex = databases.Items.IndexOf("elogger_test");
        var tables = Get<ComboBox>("cbTbName");
        tables.SelectedIndex = tables.Items.IndexOf(table);
        Get<DateTimePicker>("dtPkStart").Value = new DateTime(2026, 12, 1);
        Get<DateTimePicker>("dtPkEnd").Value = new DateTime(2026, 12, 3, 9, 0, 0);
        Get<RadioButton>(range).Checked = true;
        Dialogs.Click(form, "btnQuery_Click");
    }

    object[] Column(int index)
    {
        // The new-row placeholder is skipped, or every column would end in an extra null.
        return Get<DataGridView>("dgvResult").Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[index].Value).ToArray();
    }

    [Fact]
    public void ConnectsListsSchemasAndTablesAndQueriesADateRange()
    {
        Connect("report-pass");
        var databases = Get<ComboBox>("cbDbName").Items.Cast<string>().ToList();
        Assert.Contains("elogger_test", databases);
        Assert.Contains("plant", databases);
        // The server's own system schema is not listed.
        Assert.DoesNotContain("mysql", databases);
        var tables = Get<ComboBox>("cbTbName");
        // Selecting a schema refills the same table combo box that was fetched above.
        Get<ComboBox>("cbDbName").SelectedIndex = databases.IndexOf("plant");
        Assert.Equal(new[] { "boiler" }, tables.Items.Cast<string>());
        Get<ComboBox>("cbDbName").SelectedIndex = databases.IndexOf("elogger_test");
        // The table list is sorted before comparing, so the test does not depend on the server's
        // order.
        Assert.Equal(new[] { "tank", "tank_day" }, tables.Items.Cast<string>().OrderBy(t => t));

        // from the start day to the whole end day, in time order
        Query("tank", "rdBNone");
        Assert.Equal(new object[] { 2, 3, 4 }, Column(0));
        Assert.Equal(new DateTime(2026, 12, 3, 8, 0, 0), Column(1)[2]);

        Query("tank", "rdBDay");
        // Day grouping turns the three rows into two values, one per day that has data.
        Assert.Equal(new object[] { 2.25, 3.5 }, Column(2));
    }

    [Fact]
    public void TrendAndCsvExportFollowTheGrid()
    {
        Connect("report-pass");
        Query("tank", "rdBNone");
        string csv = Path.Combine(Programs.TempFolder(), "tank.csv");
        Dialogs.Click(form, "btnOutput_Click", csv);
        // The header row starts with an empty cell over the time column, and times are written as
        // yyyy/MM/dd HH:mm:ss.
        Assert.Equal(new[] { ",level,temp", "2026/12/01 00:00:00,2,20", "2026/12/02 12:30:00,3,21.5", "2026/12/03 08:00:00,4.5,-2" },
            File.ReadAllLines(csv));

        // the day values are all above 0, and the Y range still starts at 0
        Query("tank", "rdBDay");
        Dialogs.Click(form, "btnTrend_Click");
        // Single fails if the click opened no trend form or more than one.
        var trend = Application.OpenForms.OfType<frmTrend>().Single();
        try
        {
            Assert.Equal(new[] { "level", "temp" }, trend.plotMain.Channels.Select(c => c.TitleText));
            Assert.Equal(2, trend.plotMain.Channels[1].Points.Count);
            Assert.Equal(0, trend.plotMain.YAxes[0].ScaleRange.Min);
            Assert.Equal(21, trend.plotMain.YAxes[0].ScaleRange.Max);
        }
        finally
        {
            trend.Close();
        }
    }

    [Fact]
    public void SettingsAreSavedWithUserAndPasswordEncryptedAndLoadAgain()
    {
        Connect("report-pass");
        // The file exists only because connecting saved it.
        string saved = File.ReadAllText(Settings);
        Assert.Contains("127.0.0.1", saved);
        Assert.Contains("3307", saved);
        Assert.DoesNotContain("report-pass", saved);
        // The user name must not be stored as plain element text, and the password must not appear
        // at all.
        Assert.DoesNotContain(">report<", saved);

        using (var again = new frmMain())
        {
            again.Show();
            // A second form loading the file shows that the encrypted user and password decrypt
            // back to what was typed.
            Assert.True(Dialogs.Field<RadioButton>(again, "rdBMYSQL").Checked);
            Assert.Equal("report", Dialogs.Field<TextBox>(again, "txtUName").Text);
            Assert.Equal("report-pass", Dialogs.Field<TextBox>(again, "txtPwd").Text);
            Assert.Equal("3307", Dialogs.Field<TextBox>(again, "txtPort").Text);
        }
    }

    [Fact]
    public void AWrongPasswordEndsInTheErrorMessage()
    {
        string message = null;
        Get<RadioButton>("rdBMYSQL").Checked = true;
        Get<TextBox>("txtIP").Text = "127.0.0.1";
        Get<TextBox>("txtPort").Text = "3307";
        Get<TextBox>("txtUName").Text = "report";
        Get<TextBox>("txtPwd").Text = "wrong";
        // The callback reads the dialog's text and closes it, so that the click can return.
        Dialogs.Click(form, "btnConn_Click", dialog => { message = Dialogs.Text(dialog); dialog.Close(); });
        Assert.Contains("Note", message);
        Assert.Contains("Access denied", message);
        // A failed connect leaves the schema list empty.
        Assert.Empty(Get<ComboBox>("cbDbName").Items);
    }
}
