/*
 * Builds a small SQLite logger database in a temporary folder and drives both viewer forms through
 * one shared scenario: open the file, check the page menu, pick each page and check the grid's
 * column styles and rows, then open a second file. The two Fact methods differ only in the form
 * they pass, so both forms must expose the same field names and open handler.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Tests;
using Xunit;

public class OpenDatabaseTests
{
    /// <summary>An eLogger database: its pages, their column properties, and one table per page.</summary>
    static string MakeDatabase(params string[] sql)
    {
        // Each call writes to the same Log.sdf name inside the folder Programs.TempFolder returns.
        // The two schema tables are created first, and the caller's statements run after them in
        // the given order.
        string file = Path.Combine(Programs.TempFolder(), "Log.sdf");
        using (var connection = new SqliteConnection("Data Source=" + file))
        {
            connection.Open();
            foreach (string statement in new[] {
                "CREATE TABLE PageTableName (PageIndex INTEGER, PageTableName TEXT)",
                "CREATE TABLE PageColProperty (PageTableName TEXT, PageTableColKey TEXT, TagName TEXT, Unit TEXT, Decimal TEXT)" }.Concat(sql))
                new SqliteCommand(statement, connection).ExecuteNonQuery();
        }
        return file;
    }

    /// <summary>
    /// Pages are inserted with index 2 before index 1, so the expected menu order of Boiler then
    /// Tank]1 checks ordering by PageIndex rather than by insertion. The bracket in Tank]1 checks
    /// that the table name is quoted when it is queried.
    /// </summary>
    static readonly string[] Logger = {
        "INSERT INTO PageTableName VALUES (2, 'Tank]1')",
        "INSERT INTO PageTableName VALUES (1, 'Boiler')",
        "CREATE TABLE Boiler (DateTime DATETIME, c1 REAL, c2 REAL, c3 REAL)",
        "INSERT INTO Boiler VALUES ('2026-12-01 10:00:00', 1.5, 2.5, 3.25)",
        "INSERT INTO Boiler VALUES ('2026-12-01 10:01:00', 1.6, 2.6, 3.5)",
        "INSERT INTO PageColProperty VALUES ('Boiler', 'c1', 'Temp', 'C', NULL)",
        "INSERT INTO PageColProperty VALUES ('Boiler', 'c2', 'Pressure', '', '0')",
        "INSERT INTO PageColProperty VALUES ('Boiler', 'c3', 'Flow', 'l/min', '3')",
        "CREATE TABLE \"Tank]1\" (DateTime DATETIME, c1 REAL)",
        "INSERT INTO \"Tank]1\" VALUES ('2026-12-01 10:00:00', 7)",
        "INSERT INTO PageColProperty VALUES ('Tank]1', 'c1', 'Level', 'm', '1')",
    };

    static void OpensPagesAndShowsThemInTheGrid(Form form)
    {
        form.Show();
        try
        {
            var pages = Dialogs.Field<MenuItem>(form, "menuItemSelectPage");
            var grid = Dialogs.Field<DataGrid>(form, "dataGrid");
            Dialogs.Click(form, "menuItemDatabaseOpen_Click", MakeDatabase(Logger));
            Assert.Equal(new[] { "Boiler", "Tank]1" }, pages.MenuItems.Cast<MenuItem>().Select(m => m.Text));

            pages.MenuItems[0].PerformClick();
            var columns = grid.TableStyles[0].GridColumnStyles.Cast<DataGridTextBoxColumn>().ToList();
            // Each unit becomes a parenthesised suffix, and the empty unit of c2 leaves its header
            // bare.
            Assert.Equal(new[] { "Date/Time", "Temp(C)", "Pressure", "Flow(l/min)" }, columns.Select(c => c.HeaderText));
            Assert.Equal(new[] { "DateTime", "c1", "c2", "c3" }, columns.Select(c => c.MappingName));
            // A NULL Decimal gives two places (0.00), '0' gives none and '3' gives three.
            Assert.Equal(new[] { "yyyy/MM/dd HH:mm:ss tt", "0.00", "0", "0.000" }, columns.Select(c => c.Format));
            var rows = (DataView)grid.DataSource;
            Assert.Equal(2, rows.Count);
            Assert.Equal(3.5, System.Convert.ToDouble(rows[1]["c3"]));

            pages.MenuItems[1].PerformClick();
            Assert.Equal("Level(m)", grid.TableStyles[0].GridColumnStyles[1].HeaderText);
            Assert.Equal(7.0, System.Convert.ToDouble(((DataView)grid.DataSource)[0]["c1"]));

            Dialogs.Click(form, "menuItemDatabaseOpen_Click", MakeDatabase("INSERT INTO PageTableName VALUES (1, 'Other')"));
            // Opening a second file replaces the page list rather than appending to it.
            Assert.Equal(new[] { "Other" }, pages.MenuItems.Cast<MenuItem>().Select(m => m.Text));
        }
        finally
        {
            form.Dispose();
        }
    }

    [Fact]
    public void OpenDatabaseListsPagesAndShowsThem()
    {
        OpensPagesAndShowsThemInTheGrid(new OpenDatabase.frmOpenDataBase());
    }

    [Fact]
    public void OpenDatabasePCListsPagesAndShowsThem()
    {
        OpensPagesAndShowsThemInTheGrid(new OpenDatabasePC.frmOpenDatabasePC());
    }
}
