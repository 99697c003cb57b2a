namespace OpenDatabasePC
{
    partial class frmOpenDatabasePC
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmOpenDatabasePC));
            Iocomp.Classes.PlotChannelTrace plotChannelTrace1 = new Iocomp.Classes.PlotChannelTrace();
            Iocomp.Classes.PlotDataCursorXY plotDataCursorXY1 = new Iocomp.Classes.PlotDataCursorXY();
            Iocomp.Classes.PlotDataView plotDataView1 = new Iocomp.Classes.PlotDataView();
            Iocomp.Classes.PlotLabelBasic plotLabelBasic1 = new Iocomp.Classes.PlotLabelBasic();
            Iocomp.Classes.PlotLegendBasic plotLegendBasic1 = new Iocomp.Classes.PlotLegendBasic();
            Iocomp.Classes.PlotXAxis plotXAxis1 = new Iocomp.Classes.PlotXAxis();
            Iocomp.Classes.PlotYAxis plotYAxis1 = new Iocomp.Classes.PlotYAxis();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemDatabase = new System.Windows.Forms.MenuItem();
            this.menuItemDatabaseOpen = new System.Windows.Forms.MenuItem();
            this.menuItemDatabaseClose = new System.Windows.Forms.MenuItem();
            this.menuItemSelectPage = new System.Windows.Forms.MenuItem();
            this.menuItemMode = new System.Windows.Forms.MenuItem();
            this.menuItemTrendView = new System.Windows.Forms.MenuItem();
            this.menuItemGridView = new System.Windows.Forms.MenuItem();
            this.imageListColor = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialogDb = new System.Windows.Forms.OpenFileDialog();
            this.lvTagTable = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.plot = new Iocomp.Instrumentation.Plotting.Plot();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemDatabase,
            this.menuItemSelectPage,
            this.menuItemMode});
            // 
            // menuItemDatabase
            // 
            this.menuItemDatabase.Index = 0;
            this.menuItemDatabase.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemDatabaseOpen,
            this.menuItemDatabaseClose});
            this.menuItemDatabase.Text = "Database";
            // 
            // menuItemDatabaseOpen
            // 
            this.menuItemDatabaseOpen.Index = 0;
            this.menuItemDatabaseOpen.Text = "Open";
            this.menuItemDatabaseOpen.Click += new System.EventHandler(this.menuItemDatabaseOpen_Click);
            // 
            // menuItemDatabaseClose
            // 
            this.menuItemDatabaseClose.Index = 1;
            this.menuItemDatabaseClose.Text = "Close";
            this.menuItemDatabaseClose.Click += new System.EventHandler(this.menuItemDatabaseClose_Click);
            // 
            // menuItemSelectPage
            // 
            this.menuItemSelectPage.Index = 1;
            this.menuItemSelectPage.Text = "Select Page";
            // 
            // menuItemMode
            // 
            this.menuItemMode.Enabled = false;
            this.menuItemMode.Index = 2;
            this.menuItemMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemTrendView,
            this.menuItemGridView});
            this.menuItemMode.Text = "";
            this.menuItemMode.Visible = false;
            // 
            // menuItemTrendView
            // 
            this.menuItemTrendView.Checked = true;
            this.menuItemTrendView.Index = 0;
            this.menuItemTrendView.Text = "Trend View";
            this.menuItemTrendView.Click += new System.EventHandler(this.menuItemTrendView_Click);
            // 
            // menuItemGridView
            // 
            this.menuItemGridView.Checked = true;
            this.menuItemGridView.Index = 1;
            this.menuItemGridView.Text = "Grid View";
            this.menuItemGridView.Click += new System.EventHandler(this.menuItemGridView_Click);
            // 
            // imageListColor
            // 
            this.imageListColor.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageListColor.ImageSize = new System.Drawing.Size(16, 16);
            this.imageListColor.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // openFileDialogDb
            // 
            this.openFileDialogDb.FileName = "openFileDialogDb";
            // 
            // lvTagTable
            // 
            this.lvTagTable.CheckBoxes = true;
            this.lvTagTable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderValue});
            this.lvTagTable.FullRowSelect = true;
            this.lvTagTable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvTagTable.Location = new System.Drawing.Point(161, 189);
            this.lvTagTable.Name = "lvTagTable";
            this.lvTagTable.Size = new System.Drawing.Size(86, 80);
            this.lvTagTable.SmallImageList = this.imageListColor;
            this.lvTagTable.TabIndex = 1;
            this.lvTagTable.UseCompatibleStateImageBehavior = false;
            this.lvTagTable.View = System.Windows.Forms.View.Details;
            this.lvTagTable.Visible = false;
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
            // dataGrid
            // 
            this.dataGrid.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
            this.dataGrid.DataMember = "";
            this.dataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid.Location = new System.Drawing.Point(0, 0);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.Size = new System.Drawing.Size(670, 506);
            this.dataGrid.TabIndex = 3;
            this.dataGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dataGrid;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "asad";
            this.dataGridTextBoxColumn1.MappingName = "DO0_000";
            this.dataGridTextBoxColumn1.Width = 75;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "");
            this.imageList1.Images.SetKeyName(4, "");
            this.imageList1.Images.SetKeyName(5, "");
            this.imageList1.Images.SetKeyName(6, "");
            this.imageList1.Images.SetKeyName(7, "");
            this.imageList1.Images.SetKeyName(8, "");
            this.imageList1.Images.SetKeyName(9, "");
            this.imageList1.Images.SetKeyName(10, "");
            this.imageList1.Images.SetKeyName(11, "");
            this.imageList1.Images.SetKeyName(12, "");
            this.imageList1.Images.SetKeyName(13, "");
            // 
            // plot
            // 
            this.plot.LoadingBegin();
            plotChannelTrace1.Color = System.Drawing.Color.Red;
            plotChannelTrace1.Name = "Channel 1";
            plotChannelTrace1.TitleText = "Channel 1";
            this.plot.Channels.Add(plotChannelTrace1);
            plotDataCursorXY1.Hint.Fill.Pen.Color = System.Drawing.SystemColors.InfoText;
            plotDataCursorXY1.Name = "Data-Cursor 1";
            plotDataCursorXY1.TitleText = "Data-Cursor 1";
            this.plot.DataCursors.Add(plotDataCursorXY1);
            plotDataView1.Name = "Data-View 1";
            plotDataView1.TitleText = "Data-View 1";
            this.plot.DataViews.Add(plotDataView1);
            plotLabelBasic1.DockOrder = 0;
            plotLabelBasic1.Name = "Label 1";
            plotLabelBasic1.TitleText = "Label 1";
            this.plot.Labels.Add(plotLabelBasic1);
            plotLegendBasic1.DockOrder = 0;
            plotLegendBasic1.Name = "Legend 1";
            plotLegendBasic1.TitleText = "Legend 1";
            this.plot.Legends.Add(plotLegendBasic1);
            this.plot.Location = new System.Drawing.Point(71, 84);
            this.plot.Name = "plot";
            this.plot.Size = new System.Drawing.Size(129, 85);
            this.plot.TabIndex = 4;
            this.plot.UpdateFrameRate = 50D;
            this.plot.Visible = false;
            plotXAxis1.Color = System.Drawing.Color.White;
            plotXAxis1.DockOrder = 0;
            plotXAxis1.Name = "X-Axis 1";
            plotXAxis1.Title.Text = "X-Axis 1";
            this.plot.XAxes.Add(plotXAxis1);
            plotYAxis1.Color = System.Drawing.Color.White;
            plotYAxis1.DockOrder = 0;
            plotYAxis1.Name = "Y-Axis 1";
            plotYAxis1.Title.Text = "Y-Axis 1";
            this.plot.YAxes.Add(plotYAxis1);
            this.plot.LoadingEnd();
            // 
            // frmOpenDatabasePC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(670, 506);
            this.Controls.Add(this.plot);
            this.Controls.Add(this.lvTagTable);
            this.Controls.Add(this.dataGrid);
            this.Menu = this.mainMenu;
            this.Name = "frmOpenDatabasePC";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.frmOpenDataBasePC_Load);
            this.Resize += new System.EventHandler(this.frmOpenDataBasePC_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItemDatabase;
        private System.Windows.Forms.MenuItem menuItemDatabaseOpen;
        private System.Windows.Forms.MenuItem menuItemDatabaseClose;
        private System.Windows.Forms.MenuItem menuItemSelectPage;
        private System.Windows.Forms.MenuItem menuItemMode;
        private System.Windows.Forms.MenuItem menuItemTrendView;
        private System.Windows.Forms.MenuItem menuItemGridView;
        private System.Windows.Forms.ImageList imageListColor;
        private System.Windows.Forms.OpenFileDialog openFileDialogDb;
        private System.Windows.Forms.ListView lvTagTable;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderValue;
        private System.Windows.Forms.DataGrid dataGrid;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
        private Iocomp.Instrumentation.Plotting.Plot plot;
    }
}
