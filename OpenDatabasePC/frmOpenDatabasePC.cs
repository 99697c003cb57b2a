/*
 * Lets the user pick a SQL Server Compact .sdf file, opens one connection to it, and fills the
 * Select Page submenu with one item per PageTableName row in PageIndex order. Clicking an item
 * runs SelectPage, which loads that page's table into a DataSet and shows it in the DataGrid. The
 * grid's column styles, headers and number formats come from that page's PageColProperty rows.
 * Both steps share the connection in conn, so a database must be opened before any page item
 * exists. The Trend and Grid handlers only swap which of plot and grid is on top and keep their
 * check marks opposite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;

namespace OpenDatabasePC
{
    public partial class frmOpenDatabasePC : Form
    {
        string sDatabaseFile = "";
        /// <summary>
        /// Opened in menuItemDatabaseOpen_Click and reused by SelectPage; each newly chosen file
        /// replaces it, after an open previous connection is closed.
        /// </summary>
        SqlCeConnection conn;
        SqlCeCommand cmd;
        SqlCeDataReader rdr;
        List<MenuItem> listPageMenu = new List<System.Windows.Forms.MenuItem>();

        /// <summary>
        /// A single table style reused on every page selection; its column styles are cleared and
        /// rebuilt each time before it is re-added to the grid.
        /// </summary>
        DataGridTableStyle ts1 = new DataGridTableStyle();
        public frmOpenDatabasePC()
        {
            InitializeComponent();
        }

        private void frmOpenDataBasePC_Resize(object sender, EventArgs e)
        {
            // Splits the list width between the two columns, e.g. a 400-pixel list gives 200 to
            // the tag column and 190 to the value column.
            lvTagTable.Columns[0].Width = lvTagTable.Width / 2;
            lvTagTable.Columns[1].Width = lvTagTable.Width / 2 - 10;
        }

        private void menuItemDatabaseOpen_Click(object sender, EventArgs e)
        {
            openFileDialogDb.Filter = "Database File (*.sdf)|*.sdf";
            // Each time the dialog is shown it starts in the folder returned by
            // ScanEngine.app.path().
            openFileDialogDb.InitialDirectory = ScanEngine.app.path();
            openFileDialogDb.FileName = "";
            if (openFileDialogDb.ShowDialog() == DialogResult.OK)
            {
                openFileDialogDb.InitialDirectory = "";
                sDatabaseFile = openFileDialogDb.FileName;
                // Only a connection that is still open is closed before the field is overwritten
                // with the new one.
                if ((conn != null) && (conn.State == System.Data.ConnectionState.Open))
                {
                    conn.Close();
                }
                conn = new SqlCeConnection(@"Data Source = " + sDatabaseFile);

                conn.Open();
                // The title shows the full path of the opened file, replacing the text set in the
                // Load handler.
                this.Text = sDatabaseFile;

                // Drops the pages of any previously opened database so the submenu lists only the
                // current file's pages.
                menuItemSelectPage.MenuItems.Clear();

                SqlCeCommand cmdPages = conn.CreateCommand();
                cmdPages.CommandText = "SELECT * FROM PageTableName ORDER BY PageIndex";
                SqlCeDataReader rdrPages = cmdPages.ExecuteReader();
                while (rdrPages.Read())
                {
                    MenuItem pageItem = new MenuItem();
                    // Column 1 of PageTableName is taken as the page's table name; SelectPage
                    // later reads it back from the clicked item's Text.
                    pageItem.Text = rdrPages.GetString(1);
                    pageItem.Click += new System.EventHandler(SelectPage);
                    menuItemSelectPage.MenuItems.Add(pageItem);
                }                
                rdrPages.Close();
                cmdPages.Dispose();
            }
        }

        private void SelectPage(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            string sPageTable = ((MenuItem)sender).Text;

            // Wraps the name in brackets and doubles any ']' so a name like a]b becomes [a]]b],
            // keeping it one identifier.
            SqlCeDataAdapter dAdapter = new SqlCeDataAdapter("Select * FROM [" + sPageTable.Replace("]", "]]") + "]", conn);
            DataSet dSet = new DataSet();
            dAdapter.Fill(dSet);
            DataView dataView = new DataView(dSet.Tables[0]);

            ts1.GridColumnStyles.Clear();
            // "Table" is the name DataSet.Fill gives the first table it fills, so this style
            // matches dSet.Tables[0] shown through dataView.
            ts1.MappingName = "Table";
            cmd = new SqlCeCommand("SELECT * FROM PageColProperty Where PageTableName = @PageTableName", conn);
            // The page name is passed as a parameter here, unlike the bracketed table name in the
            // adapter query above.
            cmd.Parameters.AddWithValue("@PageTableName", sPageTable);
            rdr = cmd.ExecuteReader();
            int iDecimal;
            string sFormat = "";
            DataGridTextBoxColumn cs = new DataGridTextBoxColumn();
            cs.HeaderText = "Date/Time";
            cs.Alignment = HorizontalAlignment.Center;
            // Fixed leading column bound to the page table's DateTime column, shown with date,
            // 24-hour time and an AM/PM designator.
            cs.Format = "yyyy/MM/dd HH:mm:ss tt";

            cs.MappingName = "DateTime";
            ts1.GridColumnStyles.Add(cs);
            
            while (rdr.Read())
            {
                cs = new DataGridTextBoxColumn();
                // PageTableColKey names the page-table column this style binds to; TagName plus an
                // optional Unit builds the header, e.g. Temp and C give Temp(C).
                cs.MappingName = rdr["PageTableColKey"].ToString();
                if (rdr["Unit"].ToString() != "")
                {
                    cs.HeaderText = rdr["TagName"] + "(" + rdr["Unit"] + ")";
                }
                else
                {
                    cs.HeaderText = rdr["TagName"].ToString();
                }
                cs.ReadOnly = true;
                cs.Alignment = HorizontalAlignment.Center;

                // An empty Decimal means two places; the count becomes a .NET custom format, e.g.
                // 3 gives "0.000", 2 gives "0.00" and 0 gives "0". Convert.ToInt16 throws on
                // non-numeric text.
                if (rdr["Decimal"].ToString() == "")
                {
                    iDecimal = 2;
                }
                else
                {
                    iDecimal = Convert.ToInt16(rdr["Decimal"].ToString());
                }
                if (iDecimal == 0)
                {
                    sFormat = "0";
                }
                else
                {
                    sFormat = "0.";
                    for (int j = 0; j < iDecimal; j++)
                    {
                        sFormat = sFormat + '0';
                    }
                }
                cs.Format = sFormat;
                ts1.GridColumnStyles.Add(cs);
            }
            rdr.Close();
            cmd.Dispose();

            // Replaces whatever styles the grid had, including the designer's sample column, with
            // the freshly built ts1.
            dataGrid.TableStyles.Clear();
            dataGrid.TableStyles.Add(ts1);

            // Binding after the style is in place lets the grid apply ts1 by its mapping name; the
            // grid is then shown in front of the plot with Grid View checked.
            dataGrid.DataSource = dataView;
            menuItemGridView.Checked = true;
            menuItemTrendView.Checked = false;
            dataGrid.BringToFront();
            Cursor.Current = Cursors.Default;
        }

        private void menuItemTrendView_Click(object sender, EventArgs e)
        {
            // Plot and grid overlap on the form, so the view shown is whichever was last brought
            // to the front.
            plot.BringToFront();
            menuItemTrendView.Checked = true;
            menuItemGridView.Checked = false;
        }

        private void menuItemGridView_Click(object sender, EventArgs e)
        {
            dataGrid.BringToFront();
            menuItemTrendView.Checked = false;
            menuItemGridView.Checked = true;
        }

        private void SetChannelVisible(object sender, ItemCheckEventArgs e)
        {
        }

        /// <summary>
        /// Maps indices 0 through 19 to a fixed palette; any other index matches no case and
        /// returns the default, empty Color.
        /// </summary>
        private System.Drawing.Color myColor(int iIndex)
        {
            System.Drawing.Color col = new System.Drawing.Color();

            switch (iIndex)
            {
                case 0:
                    col = System.Drawing.Color.Gainsboro;
                    break;
                case 1:
                    col = System.Drawing.Color.Red;
                    break;
                case 2:
                    col = System.Drawing.Color.Coral;
                    break;
                case 3:
                    col = System.Drawing.Color.Orange;
                    break;
                case 4:
                    col = System.Drawing.Color.Gold;
                    break;
                case 5:
                    col = System.Drawing.Color.Yellow;
                    break;
                case 6:
                    col = System.Drawing.Color.YellowGreen;
                    break;
                case 7:
                    col = System.Drawing.Color.LawnGreen;
                    break;
                case 8:
                    col = System.Drawing.Color.LimeGreen;
                    break;
                case 9:
                    col = System.Drawing.Color.SpringGreen;
                    break;
                case 10:
                    col = System.Drawing.Color.Aquamarine;
                    break;
                case 11:
                    col = System.Drawing.Color.LightSeaGreen;
                    break;
                case 12:
                    col = System.Drawing.Color.LightSteelBlue;
                    break;
                case 13:
                    col = System.Drawing.Color.RoyalBlue;
                    break;
                case 14:
                    col = System.Drawing.Color.Blue;
                    break;
                case 15:
                    col = System.Drawing.Color.BlueViolet;
                    break;
                case 16:
                    col = System.Drawing.Color.MediumOrchid;
                    break;
                case 17:
                    col = System.Drawing.Color.Fuchsia;
                    break;
                case 18:
                    col = System.Drawing.Color.DeepPink;
                    break;
                case 19:
                    col = System.Drawing.Color.LightPink;
                    break;
            }
            return col;
        }

        private void frmOpenDataBasePC_Load(object sender, EventArgs e)
        {
            // Sets the window title from the executing assembly's version number; opening a
            // database later replaces it with the file path.
            this.Text = "eLogger Database V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + " 2009/11/11";
        }
        
        private void menuItemTimeSpan_Click(object sender, EventArgs e)
        {
        }

        private void menuItemSetCurrentTime_Click(object sender, EventArgs e)
        {
        }

        private void menuItemSCaleMax_Click(object sender, EventArgs e)
        {
        }

        private void menuItemScaleMin_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a new table style for dataTable with one text column per data column, each as
        /// wide as its widest measured text plus 4 pixels, e.g. a 40-pixel header and a longest
        /// cell of 75 give 79. An nRowsToScan of -1 scans every row; other values are capped at the
        /// row count. Any exception is written to the console, and the Graphics object is released
        /// in finally.
        /// </summary>
        public void SizeColumnsToContent(DataGrid dataGrid, int nRowsToScan, DataTable dataTable)
        {
            System.Drawing.Graphics g = dataGrid.CreateGraphics();
            DataGridTableStyle tableStyle = new DataGridTableStyle();

            try
            {
                if (-1 == nRowsToScan)
                    nRowsToScan = dataTable.Rows.Count;
                else
                    nRowsToScan = Math.Min(nRowsToScan, dataTable.Rows.Count);

                // Existing styles are removed first, and the mapping name is the table's own name
                // so the new style matches it.
                dataGrid.TableStyles.Clear();
                tableStyle.MappingName = dataTable.TableName;

                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                    DataColumn column = dataTable.Columns[j];
                    DataGridTextBoxColumn cs = new DataGridTextBoxColumn();
                    cs.HeaderText = column.ColumnName;
                    cs.MappingName = column.ColumnName;
                    int cWidth = (int)g.MeasureString(cs.HeaderText, dataGrid.Font).Width;

                    for (int i = 0; i < nRowsToScan; i++)
                    {
                        DataRow row = dataTable.Rows[i];

                        if (null != row[column.ColumnName])
                        {
                            int width = (int)g.MeasureString(row.ItemArray[j].ToString(), dataGrid.Font).Width;
                            cWidth = Math.Max(cWidth, width);
                        }
                    }
                    cs.Width = cWidth + 4;
                    tableStyle.GridColumnStyles.Add(cs);
                
                }
                dataGrid.TableStyles.Add(tableStyle);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                g.Dispose();
            }
        }

        private void menuItemDatabaseClose_Click(object sender, EventArgs e)
        {
            // Application.Exit ends the message loop started in Main, so choosing Close quits the
            // whole program.
            Application.Exit();
        }
    }
}
