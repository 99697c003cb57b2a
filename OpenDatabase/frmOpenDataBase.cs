/*
 * Lets the user pick a SQL Server Compact (.sdf) file, opens a connection to it, and adds one
 * "Select Page" menu item for each row of the PageTableName table. Choosing a page reads that
 * whole table into a DataGrid. The grid's column styles are built from the PageColProperty rows
 * for that page, which supply the header text and the number of decimals. The shared conn field
 * links the two steps, so a database must be opened before any page item exists to be clicked. The
 * "Database > Close" item exits the application.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using eLogger;

namespace OpenDatabase
{
    public class frmOpenDataBase : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu;
        private MenuItem menuItemDatabase;
        private ListView lvTagTable;
        private MenuItem menuItemSelectPage;
        private DataGrid dataGrid;
        private MenuItem menuItemDatabaseOpen;
        private MenuItem menuItemMode;
        private MenuItem menuItemDatabaseClose;
        private ImageList imageListColor;
        private OpenFileDialog openFileDialogDb;
        private MenuItem menuItemTrendView;
        private MenuItem menuItemGridView;
        private ColumnHeader columnHeaderName;
        private ColumnHeader columnHeaderValue;
        private ContextMenu contextMenuPlot;
        private MenuItem menuItemSCaleMax;
        private MenuItem menuItemScaleMin;
        private MenuItem menuItemTimeSpan;
        private MenuItem menuItemSetCurrentTime;
        private DataGridTableStyle dataGridTableStyle1;
        private DataGridTextBoxColumn dataGridTextBoxColumn1;
        /// <summary>
        /// Connection shared by the open handler and SelectPage. It is replaced each time a new
        /// file is opened, and SelectPage uses whichever connection is current.
        /// </summary>
        private SqlCeConnection conn;
        private SqlCeCommand cmd;
        private SqlCeDataReader rdr;
        
        private string sDatabaseFile = "";
        private List<MenuItem> listPageMenu = new List<MenuItem>();
        /// <summary>
        /// A single table style that SelectPage rebuilds on every page selection, rather than
        /// creating a new style each time.
        /// </summary>
        private DataGridTableStyle ts1 = new DataGridTableStyle();

        public frmOpenDataBase()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOpenDataBase));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemDatabase = new System.Windows.Forms.MenuItem();
            this.menuItemDatabaseOpen = new System.Windows.Forms.MenuItem();
            this.menuItemDatabaseClose = new System.Windows.Forms.MenuItem();
            this.menuItemSelectPage = new System.Windows.Forms.MenuItem();
            this.menuItemMode = new System.Windows.Forms.MenuItem();
            this.menuItemTrendView = new System.Windows.Forms.MenuItem();
            this.menuItemGridView = new System.Windows.Forms.MenuItem();
            this.lvTagTable = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.imageListColor = new System.Windows.Forms.ImageList();
            this.contextMenuPlot = new System.Windows.Forms.ContextMenu();
            this.menuItemSCaleMax = new System.Windows.Forms.MenuItem();
            this.menuItemScaleMin = new System.Windows.Forms.MenuItem();
            this.menuItemTimeSpan = new System.Windows.Forms.MenuItem();
            this.menuItemSetCurrentTime = new System.Windows.Forms.MenuItem();
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.openFileDialogDb = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemDatabase);
            this.mainMenu.MenuItems.Add(this.menuItemSelectPage);
            this.mainMenu.MenuItems.Add(this.menuItemMode);
            // 
            // menuItemDatabase
            // 
            this.menuItemDatabase.MenuItems.Add(this.menuItemDatabaseOpen);
            this.menuItemDatabase.MenuItems.Add(this.menuItemDatabaseClose);
            this.menuItemDatabase.Text = "Database";
            // 
            // menuItemDatabaseOpen
            // 
            this.menuItemDatabaseOpen.Text = "Open";
            this.menuItemDatabaseOpen.Click += new System.EventHandler(this.menuItemDatabaseOpen_Click);
            // 
            // menuItemDatabaseClose
            // 
            this.menuItemDatabaseClose.Text = "Close";
            this.menuItemDatabaseClose.Click += new System.EventHandler(this.menuItemDatabaseClose_Click);
            // 
            // menuItemSelectPage
            // 
            this.menuItemSelectPage.Text = "Select Page";
            // 
            // menuItemMode
            // 
            this.menuItemMode.Enabled = false;
            this.menuItemMode.MenuItems.Add(this.menuItemTrendView);
            this.menuItemMode.MenuItems.Add(this.menuItemGridView);
            this.menuItemMode.Text = "";
            // 
            // menuItemTrendView
            // 
            this.menuItemTrendView.Checked = true;
            this.menuItemTrendView.Text = "Trend View";
            this.menuItemTrendView.Click += new System.EventHandler(this.menuItemTrendView_Click);
            // 
            // menuItemGridView
            // 
            this.menuItemGridView.Checked = true;
            this.menuItemGridView.Text = "Grid View";
            this.menuItemGridView.Click += new System.EventHandler(this.menuItemGridView_Click);
            // 
            // lvTagTable
            // 
            this.lvTagTable.CheckBoxes = true;
            this.lvTagTable.Columns.Add(this.columnHeaderName);
            this.lvTagTable.Columns.Add(this.columnHeaderValue);
            this.lvTagTable.FullRowSelect = true;
            this.lvTagTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvTagTable.Location = new System.Drawing.Point(51, 87);
            this.lvTagTable.Name = "lvTagTable";
            this.lvTagTable.Size = new System.Drawing.Size(118, 368);
            this.lvTagTable.SmallImageList = this.imageListColor;
            this.lvTagTable.TabIndex = 0;
            this.lvTagTable.View = System.Windows.Forms.View.Details;
            this.lvTagTable.Visible = false;
            this.lvTagTable.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.SetChannelVisible);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Tag";
            this.columnHeaderName.Width = 200;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Value";
            this.columnHeaderValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderValue.Width = 150;
            // 
            // imageListColor
            // 
            this.imageListColor.Images.Clear();
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource3"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource4"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource5"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource6"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource7"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource8"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource9"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource10"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource11"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource12"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource13"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource14"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource15"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource16"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource17"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource18"));
            this.imageListColor.Images.Add((System.Drawing.Image)resources.GetObject("resource19"));
            // 
            // contextMenuPlot
            // 
            this.contextMenuPlot.MenuItems.Add(this.menuItemSCaleMax);
            this.contextMenuPlot.MenuItems.Add(this.menuItemScaleMin);
            this.contextMenuPlot.MenuItems.Add(this.menuItemTimeSpan);
            this.contextMenuPlot.MenuItems.Add(this.menuItemSetCurrentTime);
            // 
            // menuItemSCaleMax
            // 
            this.menuItemSCaleMax.Text = "Scale Max";
            this.menuItemSCaleMax.Click += new System.EventHandler(this.menuItemSCaleMax_Click);
            // 
            // menuItemScaleMin
            // 
            this.menuItemScaleMin.Text = "Scale Min";
            this.menuItemScaleMin.Click += new System.EventHandler(this.menuItemScaleMin_Click);
            // 
            // menuItemTimeSpan
            // 
            this.menuItemTimeSpan.Text = "Time Span";
            this.menuItemTimeSpan.Click += new System.EventHandler(this.menuItemTimeSpan_Click);
            // 
            // menuItemSetCurrentTime
            // 
            this.menuItemSetCurrentTime.Text = "Set Current Time";
            this.menuItemSetCurrentTime.Click += new System.EventHandler(this.menuItemSetCurrentTime_Click);
            // 
            // dataGrid
            // 
            this.dataGrid.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
            this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid.Location = new System.Drawing.Point(0, 0);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(638, 455);
            this.dataGrid.TabIndex = 2;
            this.dataGrid.TableStyles.Add(this.dataGridTableStyle1);
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.GridColumnStyles.Add(this.dataGridTextBoxColumn1);
            this.dataGridTableStyle1.MappingName = "Page0";
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "DateTimehaha";
            this.dataGridTextBoxColumn1.MappingName = "DateTime";
            this.dataGridTextBoxColumn1.Width = 500;
            // 
            // openFileDialogDb
            // 
            this.openFileDialogDb.FileName = "openFileDialogDb";
            // 
            // frmOpenDataBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.lvTagTable);
            this.Controls.Add(this.dataGrid);
            this.Menu = this.mainMenu;
            this.Name = "frmOpenDataBase";
            this.Text = "Open Database";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmOpenDataBase_Load);
            this.Resize += new System.EventHandler(this.frmOpenDataBase_Resize);
            this.ResumeLayout(false);
        }
        #endregion

        // Resize window.
        private void frmOpenDataBase_Resize(object sender, EventArgs e)
        {
            // Splits the list width between the two columns, with the value column 10 pixels
            // narrower. For the designer width of 118 this gives 59 and 49.
            lvTagTable.Columns[0].Width = lvTagTable.Width / 2;
            lvTagTable.Columns[1].Width = lvTagTable.Width / 2 - 10 ;
        }

        // Open  database file
        private void menuItemDatabaseOpen_Click(object sender, EventArgs e)
        {
            // Show open file dialog
            openFileDialogDb.Filter = "Database File (*.sdf)|*.sdf";


            // Starts browsing in the "Database" subfolder under the folder returned by
            // AppHelper.GetAppFolder. Clearing FileName keeps the text "openFileDialogDb" set by
            // the designer from showing as the default name.
            openFileDialogDb.InitialDirectory = AppHelper.GetAppFolder() + @"Database\";
            openFileDialogDb.FileName = "";
            if (openFileDialogDb.ShowDialog() == DialogResult.OK)
            {
                openFileDialogDb.InitialDirectory = "";
                sDatabaseFile = openFileDialogDb.FileName;
                // Closes any previous connection before the field is overwritten, so the earlier
                // file is not left open when a second database is chosen.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();
                conn = new SqlCeConnection("Data Source = " +
                                        sDatabaseFile);
                conn.Open();
                // The window title now shows the full path of the opened file, replacing the
                // version title set in the Load handler.
                this.Text = sDatabaseFile;

                // Clear menu
                menuItemSelectPage.MenuItems.Clear();

                // Get Database history content
                SqlCeCommand cmdPages = conn.CreateCommand();
                // Pages are listed in PageIndex order. The reader takes column ordinal 1 as the
                // page's table name, so the menu text is later used directly as a table name by
                // SelectPage.
                cmdPages.CommandText = "SELECT * FROM PageTableName ORDER BY PageIndex";
                SqlCeDataReader rdrPages = cmdPages.ExecuteReader();
                while (rdrPages.Read())
                {
                    MenuItem m = new MenuItem();
                    m.Text = rdrPages.GetString(1);
                    // Every page item shares the SelectPage handler. The clicked item's Text is
                    // the only thing that identifies which table to load.
                    m.Click += new EventHandler(SelectPage);
                    menuItemSelectPage.MenuItems.Add(m);
                }
                rdrPages.Close();
                cmdPages.Dispose();
            }
        }

        // Select page
        private void SelectPage(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            string sPageTable = ((MenuItem)sender).Text;
            // Brackets the table name and doubles any closing bracket, so a name like A]B becomes
            // [A]]B] and is read as one identifier.
            SqlCeDataAdapter da = new SqlCeDataAdapter("Select * FROM [" + sPageTable.Replace("]", "]]") + "]", conn);
            DataSet dataSet = new DataSet();
            da.Fill(dataSet);
            DataView dataView = new DataView(dataSet.Tables[0]);

            ts1.GridColumnStyles.Clear();
            // Fill names the first table it creates "Table", so this mapping name makes the style
            // apply to the DataView built on dataSet.Tables[0].
            ts1.MappingName = "Table";
            // Get table column property
            cmd = new SqlCeCommand("SELECT * FROM PageColProperty Where PageTableName = @pageTable", conn);
            // The page name is passed as a parameter here, unlike the table name in the SELECT
            // above, which has to be spliced into the SQL text.
            cmd.Parameters.AddWithValue("@pageTable", sPageTable);
            rdr = cmd.ExecuteReader();
            int decimals;
            string fmt = "";

            // A fixed first column, shown ahead of the tag columns, for the page table's DateTime
            // field, formatted with both 24-hour time and an AM/PM marker.
            DataGridTextBoxColumn c1 = new DataGridTextBoxColumn();
            c1.HeaderText = "Date/Time";
            c1.Format = "yyyy/MM/dd HH:mm:ss tt";
            c1.MappingName = "DateTime";
            c1.Width = 130;
            ts1.GridColumnStyles.Add(c1);

            while (rdr.Read())
            {
                DataGridTextBoxColumn c = new DataGridTextBoxColumn();
                // PageTableColKey holds the name of the page-table column that this tag's values
                // come from.
                c.MappingName = rdr["PageTableColKey"].ToString();
                // For example, TagName "Temp" with Unit "C" gives the header "Temp(C)". An empty
                // or null Unit leaves only the tag name.
                if (rdr["Unit"].ToString() != "")
                {
                    c.HeaderText = rdr["TagName"] + "(" + rdr["Unit"] + ")";
                }
                else
                {
                    c.HeaderText = rdr["TagName"].ToString();
                }

                // A null Decimal also converts to an empty string, so both a missing value and an
                // empty one fall back to 2 decimals. A non-numeric value makes Convert.ToInt16
                // throw.
                if (rdr["Decimal"].ToString() == "")
                {
                    decimals = 2;
                }
                else
                {
                    decimals = Convert.ToInt16(rdr["Decimal"].ToString());
                }

                // Builds a fixed-point format string. With 3 decimals the loop produces "0.000",
                // and 0 decimals gives "0".
                if (decimals == 0)
                {
                    fmt = "0";
                }
                else
                {
                    fmt = "0.";
                    for (int j = 0; j < decimals; j++)
                    {
                        fmt +="0";
                    }
                }
                c.Format = fmt;

                ts1.GridColumnStyles.Add(c);
            }
            rdr.Close();
            cmd.Dispose();
            // Removes every existing style, including the designer's "Page0" style, so that only
            // ts1 applies. The DataSource is assigned after the styles are in place.
            dataGrid.TableStyles.Clear();
            dataGrid.TableStyles.Add(ts1);
            dataGrid.DataSource = dataView;
            
            // Loading a page always switches the menu to grid mode and brings the grid in front of
            // the hidden tag list.
            menuItemGridView.Checked = true;
            menuItemTrendView.Checked = false;
            dataGrid.BringToFront();
            Cursor.Current = Cursors.Default;
        }
        #region trend view control
        // Check trend view menu
        private void menuItemTrendView_Click(object sender, EventArgs e)
        {
            // Only swaps the check marks between the two mode items.
            menuItemTrendView.Checked = true;
            menuItemGridView.Checked = false;
        }

        // Check grid view menu
        private void menuItemGridView_Click(object sender, EventArgs e)
        {
            dataGrid.BringToFront();
            menuItemTrendView.Checked = false;
            menuItemGridView.Checked = true;
        }

        private void SetChannelVisible(object sender, ItemCheckEventArgs e)
        {

        }

        // Color assgin
        private System.Drawing.Color myColor(int iIndex)
        {
            Color linecolor = new Color();
            // Maps indexes 0 to 19 to a fixed sequence of colors. This is the same count as the 20
            // images in imageListColor. Any other index returns the default, empty Color.
            switch (iIndex)
            {
                case 0:
                    linecolor = Color.Gainsboro;
                    break;
                case 1:
                    linecolor = Color.Red;
                    break;
                case 2:
                    linecolor = Color.Coral;
                    break;
                case 3:
                    linecolor = Color.Orange;
                    break;
                case 4:
                    linecolor = Color.Gold;
                    break;
                case 5:
                    linecolor = Color.Yellow;
                    break;
                case 6:
                    linecolor = Color.YellowGreen;
                    break;
                case 7:
                    linecolor = Color.LawnGreen;
                    break;
                case 8:
                    linecolor = Color.LimeGreen;
                    break;
                case 9:
                    linecolor = Color.SpringGreen;
                    break;
                case 10:
                    linecolor = Color.Aquamarine;
                    break;
                case 11:
                    linecolor = Color.LightSeaGreen;
                    break;
                case 12:
                    linecolor = Color.LightSteelBlue;
                    break;
                case 13:
                    linecolor = Color.RoyalBlue;
                    break;
                case 14:
                    linecolor = Color.Blue;
                    break;
                case 15:
                    linecolor = Color.BlueViolet;
                    break;
                case 16:
                    linecolor = Color.MediumOrchid;
                    break;
                case 17:
                    linecolor = Color.Fuchsia;
                    break;
                case 18:
                    linecolor = Color.DeepPink;
                    break;
                case 19:
                    linecolor = Color.LightPink;
                    break;
            }
            return linecolor;
        }

        private void frmOpenDataBase_Load(object sender, EventArgs e)
        {
            // Shows the assembly version in the title until a database is opened.
            this.Text = "eLogger Database V" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + " 2009/11/11";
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
        #endregion


        /// <summary>
        /// Rebuilds the grid's styles so that each DataTable column is as wide as its widest
        /// measured text, using the grid's font. Each width is the larger of the header width and
        /// the widest of the first nRowsToScan cells, plus 4 pixels. An nRowsToScan of -1 scans
        /// every row, and larger counts are capped at the row count.
        /// </summary>
        public void SizeColumnsToContent(DataGrid dataGrid, int nRowsToScan,
            DataTable dataTable)
        {
            System.Drawing.Graphics g = dataGrid.CreateGraphics();
            DataGridTableStyle ts = new DataGridTableStyle();

            try
            {
                if (-1 == nRowsToScan)
                {
                    // An argument of -1 means scan all rows.
                    nRowsToScan = dataTable.Rows.Count;
                }
                else
                {
                    // But never scan more rows than actually exist.
                    nRowsToScan = Math.Min(nRowsToScan, dataTable.Rows.Count);
                }

                // Clear the DataGrid control's TableStyles collection so that
                // we start fresh with columns collection.
                dataGrid.TableStyles.Clear();

                // Associate the table style with the real data table.
                ts.MappingName = dataTable.TableName;

                // Add a GridColumnStyle for every column in the table.
                for (int i = 0; i < dataTable.Columns.Count; ++i)
                {
                    DataColumn col = dataTable.Columns[i];
                    DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                    column.HeaderText = col.ColumnName;
                    column.MappingName = col.ColumnName;

                    // Get width of column header text.
                    int nMaxSize = (int)g.MeasureString(
                        column.HeaderText, dataGrid.Font).Width;

                    for (int j = 0; j < nRowsToScan; ++j)
                    {
                        DataRow row = dataTable.Rows[j];

                        // A DBNull cell passes this check and is measured as empty text.
                        if (null != row[col.ColumnName])
                        {
                            // Get width of column text.
                            int nSize = (int)g.MeasureString(
                                row.ItemArray[i].ToString(), dataGrid.Font).Width;

                            // Record any increase in maximum width.
                            nMaxSize = Math.Max(nMaxSize, nSize);
                        }
                    }

                    // Finally, set the calculated maximum width of the column.
                    column.Width = nMaxSize + 4; // Add buffer width.

                    // Add current column style to table style's columns collection.
                    ts.GridColumnStyles.Add(column);
                }

                // Finally associate table style with DataGrid control.
                dataGrid.TableStyles.Add(ts);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, and the finally block still disposes the
                // Graphics object created at the start.
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                // Clean up.
                g.Dispose();
            }
        }

        private void menuItemDatabaseClose_Click(object sender, EventArgs e)
        {
            // The "Close" item ends the whole application through Application.Exit.
            Application.Exit();
        }
    }
}
