/*
 * Lets a user pick SQL Server or MySQL, connect, and see every non-system database with its
 * tables. The user can then load one table (or its averaged variant) for a date range into the
 * grid and plot it or save it as CSV. btnConn_Click fills the group list, and
 * cbDbName_SelectedIndexChanged reads it back to fill the table list, so a query can only be made
 * after a connect. btnQuery_Click sets queryTable, queryStartTm, queryEndTm and queryTimeType and
 * binds the grid. The trend and export handlers then read column 1 of that grid as the timestamp
 * and columns 2 onward as values. The radio and text handlers keep the connection fields, server
 * type and data layout in the XMLProject and save it on each change, with user name and password
 * encrypted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using System.Data.SqlClient;
using System.Data.OleDb;
using Iocomp.Classes;

using MySql.Data.MySqlClient;
using System.IO.Ports;

using App.Strings;
using Project;


namespace DatabaseReport
{
    /// <summary>
    /// Main window. It connects to SQL Server or MySQL, lists the databases and tables, queries a
    /// date range into the grid, then plots or exports the grid. Connection fields are written to
    /// the project file as they change.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// 查询时, 结果集的划分方式
        /// </summary>
        private static string[] strAvgWord = new string[]{"_day", "_week", "_month"};
        /// <summary>
        /// 设备打开数据库文件名
        /// </summary>
        private string DbName;
        /// <summary>
        /// 数据库信息组
        /// </summary>
        private List<DatabaseGroup> group = new List<DatabaseGroup>();
        /// <summary>
        /// 目前显示在页面中的查询结果数据
        /// </summary>
        private string queryTable = "";
        /// <summary>
        /// Start day of the result now in the grid, as yyyy/MM/dd text. Only the trend window title
        /// reads it.
        /// </summary>
        private string queryStartTm;
        /// <summary>
        /// End day exactly as picked, not the next-day bound used inside the SQL filter.
        /// </summary>
        private string queryEndTm;
        /// <summary>
        /// Holds its default of 0 until the first successful query, so the trend view uses the
        /// raw-row scale until then.
        /// </summary>
        private int queryTimeType;
        /// <summary>
        /// 连接远程数据库
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// 连接MySQL数据库
        /// </summary>
        private MySqlConnection myConn;
        /// <summary>
        /// Created in frmMain_Load. Every radio and text handler reads from it or writes to it and
        /// saves it.
        /// </summary>
        private XMLProject project;
        /// <summary>
        /// Chooses the time column and date literal format in btnQuery_Click. frmMain_Load sets it
        /// from the saved SQLType, and the two layout radio handlers set it afterwards.
        /// </summary>
        private bool isEZD;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtIP;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnConn;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.TextBox txtUName;
        private System.Windows.Forms.TextBox txtPwd;
        private System.Windows.Forms.DateTimePicker dtPkStart;
        private System.Windows.Forms.Button btnQuery;
        private System.Windows.Forms.Button btnTrend;
        private System.Windows.Forms.Button btnOutput;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.RadioButton rdBMSSQL;
        private System.Windows.Forms.RadioButton rdBMYSQL;
        private System.Windows.Forms.ComboBox cbTbName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton rdBDay;
        private System.Windows.Forms.RadioButton rdBWeek;
        private System.Windows.Forms.RadioButton rdBMonth;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.DataGridView dgvResult;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.DateTimePicker dtPkEnd;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cbDbName;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.RadioButton rdBEZD;
        private System.Windows.Forms.RadioButton rdBeLogger;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rdBNone;

        /// <summary>
        /// Only builds the controls. Settings are loaded later in frmMain_Load, because the project
        /// object does not exist yet at this point.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a left panel with the connection group above the query group, and the grid
        /// fills the rest of the window. The initial port text and checked radios are assigned
        /// before their handlers are attached, so these assignments do not reach the project before
        /// it is created.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.txtIP = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnConn = new System.Windows.Forms.Button();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.txtUName = new System.Windows.Forms.TextBox();
            this.txtPwd = new System.Windows.Forms.TextBox();
            this.dtPkStart = new System.Windows.Forms.DateTimePicker();
            this.btnQuery = new System.Windows.Forms.Button();
            this.btnTrend = new System.Windows.Forms.Button();
            this.btnOutput = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.rdBMSSQL = new System.Windows.Forms.RadioButton();
            this.rdBMYSQL = new System.Windows.Forms.RadioButton();
            this.cbTbName = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.rdBDay = new System.Windows.Forms.RadioButton();
            this.rdBWeek = new System.Windows.Forms.RadioButton();
            this.rdBMonth = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.dgvResult = new System.Windows.Forms.DataGridView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rdBeLogger = new System.Windows.Forms.RadioButton();
            this.rdBEZD = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rdBNone = new System.Windows.Forms.RadioButton();
            this.cbDbName = new System.Windows.Forms.ComboBox();
            this.dtPkEnd = new System.Windows.Forms.DateTimePicker();
            this.label9 = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(110, 64);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(155, 22);
            this.txtIP.TabIndex = 1;
            this.txtIP.TextChanged += new System.EventHandler(this.txtIP_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 67);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = StringTable.Get(2356);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 127);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(51, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = StringTable.Get(2396);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 157);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = StringTable.Get(2432);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 97);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(24, 12);
            this.label4.TabIndex = 5;
            this.label4.Text = "port";
            // 
            // btnConn
            // 
            this.btnConn.Location = new System.Drawing.Point(284, 139);
            this.btnConn.Name = "btnConn";
            this.btnConn.Size = new System.Drawing.Size(104, 37);
            this.btnConn.TabIndex = 6;
            this.btnConn.Text = StringTable.Get(2498);
            this.btnConn.UseVisualStyleBackColor = true;
            this.btnConn.Click += new System.EventHandler(this.btnConn_Click);
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(110, 94);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(155, 22);
            this.txtPort.TabIndex = 7;
            this.txtPort.Text = "3306";
            this.txtPort.TextChanged += new System.EventHandler(this.txtPort_TextChanged);
            // 
            // txtUName
            // 
            this.txtUName.Location = new System.Drawing.Point(110, 124);
            this.txtUName.Name = "txtUName";
            this.txtUName.Size = new System.Drawing.Size(155, 22);
            this.txtUName.TabIndex = 8;
            this.txtUName.TextChanged += new System.EventHandler(this.txtUName_TextChanged);
            // 
            // txtPwd
            // 
            this.txtPwd.Location = new System.Drawing.Point(110, 154);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.Size = new System.Drawing.Size(155, 22);
            this.txtPwd.TabIndex = 9;
            this.txtPwd.UseSystemPasswordChar = true;
            this.txtPwd.TextChanged += new System.EventHandler(this.txtPwd_TextChanged);
            // 
            // dtPkStart
            // 
            this.dtPkStart.CustomFormat = "";
            this.dtPkStart.Location = new System.Drawing.Point(110, 80);
            this.dtPkStart.Name = "dtPkStart";
            this.dtPkStart.Size = new System.Drawing.Size(155, 22);
            this.dtPkStart.TabIndex = 10;
            this.dtPkStart.Value = new System.DateTime(2015, 7, 1, 0, 0, 0, 0);
            // 
            // btnQuery
            // 
            this.btnQuery.Location = new System.Drawing.Point(280, 24);
            this.btnQuery.Name = "btnQuery";
            this.btnQuery.Size = new System.Drawing.Size(104, 37);
            this.btnQuery.TabIndex = 15;
            this.btnQuery.Text = StringTable.Get(2624);
            this.btnQuery.UseVisualStyleBackColor = true;
            this.btnQuery.Click += new System.EventHandler(this.btnQuery_Click);
            // 
            // btnTrend
            // 
            this.btnTrend.Location = new System.Drawing.Point(280, 140);
            this.btnTrend.Name = "btnTrend";
            this.btnTrend.Size = new System.Drawing.Size(104, 37);
            this.btnTrend.TabIndex = 16;
            this.btnTrend.Text = StringTable.Get(2658);
            this.btnTrend.UseVisualStyleBackColor = true;
            this.btnTrend.Click += new System.EventHandler(this.btnTrend_Click);
            // 
            // btnOutput
            // 
            this.btnOutput.Location = new System.Drawing.Point(280, 198);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(104, 37);
            this.btnOutput.TabIndex = 17;
            this.btnOutput.Text = StringTable.Get(2694);
            this.btnOutput.UseVisualStyleBackColor = true;
            this.btnOutput.Click += new System.EventHandler(this.btnOutput_Click);
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(280, 82);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(104, 37);
            this.btnClear.TabIndex = 18;
            this.btnClear.Text = StringTable.Get(2730);
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // rdBMSSQL
            // 
            this.rdBMSSQL.AutoSize = true;
            this.rdBMSSQL.Checked = true;
            this.rdBMSSQL.Location = new System.Drawing.Point(110, 16);
            this.rdBMSSQL.Name = "rdBMSSQL";
            this.rdBMSSQL.Size = new System.Drawing.Size(96, 16);
            this.rdBMSSQL.TabIndex = 19;
            this.rdBMSSQL.TabStop = true;
            this.rdBMSSQL.Text = StringTable.Get(2764);
            this.rdBMSSQL.UseVisualStyleBackColor = true;
            this.rdBMSSQL.CheckedChanged += new System.EventHandler(this.rdBMSSQL_CheckedChanged);
            // 
            // rdBMYSQL
            // 
            this.rdBMYSQL.AutoSize = true;
            this.rdBMYSQL.Location = new System.Drawing.Point(110, 38);
            this.rdBMYSQL.Name = "rdBMYSQL";
            this.rdBMYSQL.Size = new System.Drawing.Size(60, 16);
            this.rdBMYSQL.TabIndex = 20;
            this.rdBMYSQL.Text = "mysql";
            this.rdBMYSQL.UseVisualStyleBackColor = true;
            this.rdBMYSQL.CheckedChanged += new System.EventHandler(this.rdBMYSQL_CheckedChanged);
            // 
            // cbTbName
            // 
            this.cbTbName.FormattingEnabled = true;
            this.cbTbName.Location = new System.Drawing.Point(110, 52);
            this.cbTbName.Name = "cbTbName";
            this.cbTbName.Size = new System.Drawing.Size(155, 20);
            this.cbTbName.TabIndex = 21;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 55);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(61, 12);
            this.label5.TabIndex = 22;
            this.label5.Text = StringTable.Get(2864);
            // 
            // rdBDay
            // 
            this.rdBDay.AutoSize = true;
            this.rdBDay.Location = new System.Drawing.Point(3, 23);
            this.rdBDay.Name = "rdBDay";
            this.rdBDay.Size = new System.Drawing.Size(83, 16);
            this.rdBDay.TabIndex = 23;
            this.rdBDay.Text = StringTable.Get(2904);
            this.rdBDay.UseVisualStyleBackColor = true;
            // 
            // rdBWeek
            // 
            this.rdBWeek.AutoSize = true;
            this.rdBWeek.Location = new System.Drawing.Point(3, 43);
            this.rdBWeek.Name = "rdBWeek";
            this.rdBWeek.Size = new System.Drawing.Size(94, 16);
            this.rdBWeek.TabIndex = 24;
            this.rdBWeek.Text = StringTable.Get(2950);
            this.rdBWeek.UseVisualStyleBackColor = true;
            // 
            // rdBMonth
            // 
            this.rdBMonth.AutoSize = true;
            this.rdBMonth.Location = new System.Drawing.Point(3, 63);
            this.rdBMonth.Name = "rdBMonth";
            this.rdBMonth.Size = new System.Drawing.Size(98, 16);
            this.rdBMonth.TabIndex = 25;
            this.rdBMonth.Text = StringTable.Get(3000);
            this.rdBMonth.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 83);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(50, 12);
            this.label6.TabIndex = 27;
            this.label6.Text = StringTable.Get(3048);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 111);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(48, 12);
            this.label7.TabIndex = 28;
            this.label7.Text = StringTable.Get(3088);
            // 
            // dgvResult
            // 
            this.dgvResult.AllowUserToAddRows = false;
            this.dgvResult.AllowUserToDeleteRows = false;
            this.dgvResult.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvResult.Location = new System.Drawing.Point(420, 0);
            this.dgvResult.Name = "dgvResult";
            this.dgvResult.ReadOnly = true;
            this.dgvResult.RowTemplate.Height = 24;
            this.dgvResult.Size = new System.Drawing.Size(457, 517);
            this.dgvResult.TabIndex = 14;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.label12);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(420, 517);
            this.panel1.TabIndex = 29;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.txtPwd);
            this.groupBox2.Controls.Add(this.rdBMYSQL);
            this.groupBox2.Controls.Add(this.txtUName);
            this.groupBox2.Controls.Add(this.rdBMSSQL);
            this.groupBox2.Controls.Add(this.txtPort);
            this.groupBox2.Controls.Add(this.txtIP);
            this.groupBox2.Controls.Add(this.btnConn);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Location = new System.Drawing.Point(10, 7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(394, 185);
            this.groupBox2.TabIndex = 40;
            this.groupBox2.TabStop = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 18);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 12);
            this.label10.TabIndex = 34;
            this.label10.Text = StringTable.Get(3186);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(200, 195);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(17, 12);
            this.label12.TabIndex = 39;
            this.label12.Text = StringTable.Get(3234);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.panel2);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.btnOutput);
            this.groupBox1.Controls.Add(this.cbTbName);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.btnTrend);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.btnClear);
            this.groupBox1.Controls.Add(this.dtPkStart);
            this.groupBox1.Controls.Add(this.cbDbName);
            this.groupBox1.Controls.Add(this.btnQuery);
            this.groupBox1.Controls.Add(this.dtPkEnd);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Location = new System.Drawing.Point(10, 205);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(394, 298);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rdBeLogger);
            this.panel2.Controls.Add(this.rdBEZD);
            this.panel2.Location = new System.Drawing.Point(110, 146);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(113, 41);
            this.panel2.TabIndex = 38;
            // 
            // rdBeLogger
            // 
            this.rdBeLogger.AutoSize = true;
            this.rdBeLogger.Checked = true;
            this.rdBeLogger.Location = new System.Drawing.Point(0, 0);
            this.rdBeLogger.Name = "rdBeLogger";
            this.rdBeLogger.Size = new System.Drawing.Size(62, 16);
            this.rdBeLogger.TabIndex = 34;
            this.rdBeLogger.TabStop = true;
            this.rdBeLogger.Text = StringTable.Get(3302);
            this.rdBeLogger.UseVisualStyleBackColor = true;
            this.rdBeLogger.CheckedChanged += new System.EventHandler(this.rdBeLogger_CheckedChanged);
            // 
            // rdBEZD
            // 
            this.rdBEZD.AutoSize = true;
            this.rdBEZD.Location = new System.Drawing.Point(0, 22);
            this.rdBEZD.Name = "rdBEZD";
            this.rdBEZD.Size = new System.Drawing.Size(98, 16);
            this.rdBEZD.TabIndex = 35;
            this.rdBEZD.Text = StringTable.Get(3336);
            this.rdBEZD.UseVisualStyleBackColor = true;
            this.rdBEZD.CheckedChanged += new System.EventHandler(this.rdBEZD_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(76, 12);
            this.label8.TabIndex = 31;
            this.label8.Text = StringTable.Get(3384);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 203);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(64, 12);
            this.label11.TabIndex = 37;
            this.label11.Text = StringTable.Get(3432);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.rdBNone);
            this.panel3.Controls.Add(this.rdBDay);
            this.panel3.Controls.Add(this.rdBWeek);
            this.panel3.Controls.Add(this.rdBMonth);
            this.panel3.Location = new System.Drawing.Point(110, 198);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(107, 83);
            this.panel3.TabIndex = 36;
            // 
            // rdBNone
            // 
            this.rdBNone.AutoSize = true;
            this.rdBNone.Checked = true;
            this.rdBNone.Location = new System.Drawing.Point(3, 3);
            this.rdBNone.Name = "rdBNone";
            this.rdBNone.Size = new System.Drawing.Size(48, 16);
            this.rdBNone.TabIndex = 26;
            this.rdBNone.TabStop = true;
            this.rdBNone.Text = StringTable.Get(3492);
            this.rdBNone.UseVisualStyleBackColor = true;
            // 
            // cbDbName
            // 
            this.cbDbName.FormattingEnabled = true;
            this.cbDbName.Location = new System.Drawing.Point(110, 24);
            this.cbDbName.Name = "cbDbName";
            this.cbDbName.Size = new System.Drawing.Size(155, 20);
            this.cbDbName.TabIndex = 30;
            this.cbDbName.SelectedIndexChanged += new System.EventHandler(this.cbDbName_SelectedIndexChanged);
            // 
            // dtPkEnd
            // 
            this.dtPkEnd.Location = new System.Drawing.Point(110, 110);
            this.dtPkEnd.Name = "dtPkEnd";
            this.dtPkEnd.Size = new System.Drawing.Size(155, 22);
            this.dtPkEnd.TabIndex = 29;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 146);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(61, 12);
            this.label9.TabIndex = 33;
            this.label9.Text = StringTable.Get(3558);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(877, 517);
            this.Controls.Add(this.dgvResult);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.Text = StringTable.Get(3626);
            this.Load += new System.EventHandler(this.frmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Settings live in DBReport.pro beside the executable and persist between sessions.
            project = new XMLProject();
            project.ProjectFilePath = AppInfo.ExecutePath + "\\DBReport.pro";

            
            // The title shows the assembly version and build date, followed by a text from the
            // string table.
            this.Text = "Database Report " + AppInfo.AssemblyVersion + " " + AppInfo.AssemblyBuildDate + StringTable.Get(3710);

            // The start date defaults to one week before now. Only the start picker is changed
            // here.
            dtPkStart.Value = DateTime.Now.AddDays(-7);

            string temp = project.GetSystem("AutoUpdate");
            bool autoUpdate = true;
            // A missing AutoUpdate value counts as true, so the first run opens with the SQL
            // Server settings.
            if (temp != "")
            {
                // bool.Parse accepts only "true" or "false" in any letter case. Other text throws
                // a FormatException out of Load.
                autoUpdate = bool.Parse(temp);
            }

            temp = project.GetSystem("SQLType");
            // Any SQLType other than "EZD", including an empty value, leaves the beLogger layout
            // selected.
            if (temp == "EZD")
            {
                // Checking rdBEZD fires rdBEZD_CheckedChanged, which sets isEZD and saves SQLType
                // as well. The flag is also set here directly.
                isEZD = true;
                rdBEZD.Checked = true;
            }
            else
            {
                // rdBeLogger is already checked from the designer, so no radio event runs in this
                // case, and the flag has to be set here.
                isEZD = false;
            }

            // AutoUpdate records which server type was last chosen: "True" for SQL Server and
            // "False" for MySQL. The radio handlers write it.
            if (autoUpdate)
            {
                string storedUserName = project.GetSQLValue("mssql", "username");
                string userName = "";
                if (storedUserName.Length > 0)
                {
                    // Stored credentials are encrypted, and an empty stored value stays an empty
                    // string without decrypting.
                    userName = Security.Decrypt(storedUserName);
                }
                string storedPassword = project.GetSQLValue("mssql", "password");
                string pwd = "";
                if (storedPassword.Length > 0)
                {
                    pwd = Security.Decrypt(storedPassword);
                }

                // Checking the radio fires its CheckedChanged handler. That handler reloads the
                // same fields, saves the project and sets DbName before the assignments below.
                rdBMSSQL.Checked = true;
                // Each assignment fires its TextChanged handler when the text differs. The handler
                // writes the value back into the section of the checked server type and saves the
                // file.
                txtIP.Text = project.GetSQLValue("mssql", "host");
                txtPort.Text = project.GetSQLValue("mssql", "port");
                txtUName.Text = userName;
                txtPwd.Text = pwd;
            }
            else
            {
                string storedPassword = project.GetSQLValue("mysql", "password");
                string pwd = "";
                if (storedPassword.Length > 0)
                {
                    pwd = Security.Decrypt(storedPassword);
                }
                string storedUserName = project.GetSQLValue("mysql", "username");
                string userName = "";
                if (storedUserName.Length > 0)
                {
                    userName = Security.Decrypt(storedUserName);
                }

                rdBMYSQL.Checked = true;
                txtIP.Text = project.GetSQLValue("mysql", "host");
                // Reading the port again picks up any default port that rdBMYSQL_CheckedChanged
                // just saved through txtPort_TextChanged.
                txtPort.Text = project.GetSQLValue("mysql", "port");
                txtUName.Text = userName;
                txtPwd.Text = pwd;
            }
        }

        /// <summary>
        /// 设备开打数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConn_Click(object sender, EventArgs e)
        {
            // The catch blocks keep errors inside each branch, so the cursor is always restored at
            // the end of this method.
            this.Cursor = Cursors.WaitCursor;
            cbTbName.Items.Clear();
            cbDbName.Items.Clear();
            cbTbName.Text = "";
            cbDbName.Text = "";
            // Each connect rebuilds the database and table lists from scratch, so databases from
            // an earlier server do not remain.
            group.Clear();
            if (rdBMSSQL.Checked)
            {
                 #region 连接mssql数据库

                 try
                 {
                    // The host and port go into Data Source, and the SQLEXPRESS named instance is
                    // always appended.
                    String str = "Data Source=" + txtIP.Text + "," + txtPort.Text + "\\sqlexpress;Persist Security Info=True;user id=" + txtUName.Text + ";password=" + txtPwd.Text + "";
                    // No Initial Catalog is given, so the connection opens in the login's default
                    // database until ChangeDatabase moves it.
                    sqlConn = new SqlConnection(str);
                    sqlConn.Open();

                    //查询执行命令
                    string strCommand = string.Format("select name from sysdatabases where dbid> 4");
                    SqlCommand sqlCommand = new SqlCommand(strCommand, sqlConn);
                    SqlDataReader sqlData = sqlCommand.ExecuteReader();

                    while (sqlData.Read())
                    {
                        DatabaseGroup dg = new DatabaseGroup();
                        // Column 0 is the only column selected, the database name. The same name
                        // is kept in group and in the combo box, in the same order.
                        dg.dbName = sqlData[0].ToString();
                        group.Add(dg);
                        cbDbName.Items.Add(dg.dbName);
                    }
                    sqlData.Close();
                    // Each reader is closed before the command runs again. Only one open reader
                    // per connection is allowed.
                    for ( int i = 0; i < group.Count; i++)
                    {
                        // sys.tables lists the tables of the current database, so the connection
                        // moves to each database in turn.
                        strCommand = "select name from sys.tables";
                        sqlCommand.CommandText = strCommand;
                        sqlCommand.Parameters.Clear();
                        // The reader opened before was closed first. Without that, ChangeDatabase
                        // and the next ExecuteReader on the same connection would fail.
                        sqlConn.ChangeDatabase(group[i].dbName);
                        sqlData = sqlCommand.ExecuteReader();
                        List<string> tbList = new List<string>();
                        while (sqlData.Read())
                        {
                            tbList.Add(sqlData[0].ToString()); 
                        }
                        sqlData.Close();
                        // The table names are copied into a fixed array on the group entry.
                        // cbDbName_SelectedIndexChanged reads that array later.
                        group[i].tbName = new string[tbList.Count];
                        for (int j = 0; j < tbList.Count; j++)
                        {
                            group[i].tbName[j] = tbList[j] ;
                        }
                    }
                    // Setting SelectedIndex fires cbDbName_SelectedIndexChanged, which fills the
                    // table list from group. group must therefore be complete before this line
                    // runs.
                    if (cbDbName.Items.Count > 0)
                    {
                        cbDbName.SelectedIndex = 0;
                    }
                 }
                 catch (Exception ex)
                 {
                    // Databases added before the failure stay in the list, and the error text is
                    // shown as the driver reports it.
                    MessageBox.Show("Error:" + ex.Message, "Note");
                 }
                 finally
                 {
                    // If the SqlConnection constructor throws on a malformed string, sqlConn still
                    // holds the earlier connection or null, hence the check.
                    if (sqlConn != null)
                    {
                        sqlConn.Close();
                    }
                 }

                 #endregion
            }
            // This is a separate check rather than an else. The two radio buttons share a
            // container, so only one of them is checked at a time.
            if (rdBMYSQL.Checked)
            {
                #region //连接mysql数据库

                try
                {
                    // No database is named here. The table listing below and the later query name
                    // the schema explicitly instead.
                    String str = "Server=" + txtIP.Text + ";User Id=" + txtUName.Text + ";Password=" + txtPwd.Text + ";PORT=" + txtPort.Text + "";
                    myConn = new MySqlConnection();
                    myConn.ConnectionString = str;
                    myConn.Open();

                    //查询执行命令
                    // Lists the server's databases (schemas), leaving out the system ones, as the
                    // SQL Server branch does; each one's tables are listed below.
                    string strCommand = "select SCHEMA_NAME from information_schema.SCHEMATA where SCHEMA_NAME not in ('information_schema', 'mysql', 'performance_schema', 'sys')";
                    MySqlCommand myCommand = new MySqlCommand(strCommand, myConn);
                    MySqlDataReader myData = myCommand.ExecuteReader();

                    while (myData.Read())
                    {
                        DatabaseGroup dg = new DatabaseGroup();
                        dg.dbName = myData[0].ToString();
                        group.Add(dg);
                        cbDbName.Items.Add(dg.dbName);
                    }
                    myData.Close();

                    for (int i = 0; i < group.Count; i++)
                    {
                        strCommand = "select TABLE_NAME from information_schema.TABLES where TABLE_SCHEMA=@schema";
                        myCommand.CommandText = strCommand;
                        // The same command is reused for every schema, so the previous @schema
                        // parameter is removed before a new one is added. A second one with the
                        // same name would be a duplicate.
                        myCommand.Parameters.Clear();
                        myCommand.Parameters.AddWithValue("@schema", group[i].dbName);
                        // The schema name is bound as a parameter value, so names with quotes need
                        // no escaping in this query.
                        myData = myCommand.ExecuteReader();
                        List<string> tbList = new List<string>();
                        while (myData.Read())
                        {
                            tbList.Add(myData[0].ToString());
                        }
                        myData.Close();
                        group[i].tbName = new string[tbList.Count];
                        for (int j = 0; j < tbList.Count; j++)
                        {
                            group[i].tbName[j] = tbList[j];
                        }
                    }
                    if (cbDbName.Items.Count > 0)
                    {
                        cbDbName.SelectedIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:" + ex.Message, "Note");
                }
                finally
                {
                    myConn.Close();
                }

                #endregion
            }
            // Connection objects stay in sqlConn and myConn after closing. The query handler
            // replaces them with new ones built from the current text boxes.
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// 数据库数据查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            // Old columns go first. The trend and export buttons check Columns.Count to decide
            // whether there is a result to use.
            dgvResult.Columns.Clear();
            // A query runs only when both a database and a table are selected. Otherwise the grid
            // is only cleared.
            if (cbDbName.SelectedIndex >= 0 && cbTbName.SelectedIndex >= 0)
            {
                // This replaces the DbName value that the radio handlers loaded from the project,
                // so the database chosen in the list is always the one queried.
                DbName = cbDbName.Items[cbDbName.SelectedIndex].ToString();
                string tbName = cbTbName.Items[cbTbName.SelectedIndex].ToString();
                if (rdBDay.Checked)
                {
                    // The averaged modes read a separate table named after the base table plus a
                    // suffix. For example, "tbl" with weekly averaging reads "tbl_week".
                    // queryTimeType is 0 for raw rows and 1 to 3 for day, week and month. The
                    // trend view picks its axis format from it.
                    tbName += strAvgWord[0];
                    queryTimeType = 1;
                }
                else if (rdBWeek.Checked)
                {
                    tbName += strAvgWord[1];
                    queryTimeType = 2;
                }
                else if (rdBMonth.Checked)
                {
                    tbName += strAvgWord[2];
                    queryTimeType = 3;

                }
                else
                {
                    queryTimeType = 0;
                }

                // Anything other than SQL Server, including the MySQL radio, goes to the MySQL
                // branch.
                if (rdBMSSQL.Checked)
                {
                    #region 查询mssql数据库
                    // 查询执行命令
                    try
                    {
                        // Initial Catalog selects the chosen database, so the bare [table] name in
                        // the query is resolved there.
                        String str = "Data Source=" + txtIP.Text + "," + txtPort.Text + "\\sqlexpress;Persist Security Info=True;user id=" + txtUName.Text + ";password=" + txtPwd.Text + ";Initial Catalog=" + DbName;
                        sqlConn = new SqlConnection(str);
                        sqlConn.Open();
                        string strCommand = "";
                        // Doubling "]" keeps the table name inside the [..] delimiters when it is
                        // formatted into the SQL text.
                        string safeTbName = tbName.Replace("]", "]]");
                        if (isEZD)
                        {
                            // The end picker's day is moved forward by one and compared with "<".
                            // This makes the range half-open, so rows from anywhere in the last
                            // selected day are included. For example, an end day D gives an upper
                            // bound of midnight at the start of D+1. For EZD data the time column
                            // is DateTime; otherwise it is update_tm.
                            strCommand = string.Format("select * from [{0}] where DateTime>=convert(datetime,'{1}') and DateTime<convert(datetime,'{2}') order by DateTime asc", safeTbName, dtPkStart.Value.ToString("yyyy/MM/dd"), dtPkEnd.Value.AddDays(1).ToString("yyyy/MM/dd"));
                        }
                        else
                        {
                            // Same half-open range as the EZD branch. Only the time column name
                            // and the date separator in the literal differ.
                            strCommand = string.Format("select * from [{0}] where update_tm>=convert(datetime,'{1}') and update_tm<convert(datetime,'{2}') order by update_tm asc", safeTbName, dtPkStart.Value.ToString("yyyy-MM-dd"), dtPkEnd.Value.AddDays(1).ToString("yyyy-MM-dd"));
                        }

                        SqlDataAdapter sqlDap = new SqlDataAdapter(strCommand, sqlConn);
                        SqlCommandBuilder sqlCb = new SqlCommandBuilder(sqlDap);
                        System.Data.DataSet sqlDataSet = new DataSet();
                        // Fill opens the connection only if it is closed. Here it is already open,
                        // and Tables[0] holds the single result set of the select.
                        sqlDap.Fill(sqlDataSet);
                        // Binding auto-generates the grid columns in the order of select *. Every
                        // later index (1 for time, 2 onward for values) therefore follows the
                        // table's column order.
                        dgvResult.DataSource = sqlDataSet.Tables[0];
                        // Columns[1] must exist. A result with fewer than two columns throws here,
                        // and the catch below shows the error.
                        if (queryTimeType == 0)
                        {
                            // Column 1 is taken as the timestamp, and every column from index 2 on
                            // as a measured value. Column 0 is never shown in the trend or export.
                            // Raw rows keep the time of day; averaged rows show only the date.
                            dgvResult.Columns[1].DefaultCellStyle.Format = "yyyy/MM/dd HH:mm:ss";
                        }
                        else
                        {
                            dgvResult.Columns[1].DefaultCellStyle.Format = "yyyy/MM/dd";
                        }
                        // These are set only after a query succeeds. The trend title and the
                        // export file name use them, so after a failed query they still describe
                        // the previous result.
                        queryTable = tbName;
                        queryStartTm = dtPkStart.Value.ToString("yyyy/MM/dd");
                        queryEndTm = dtPkEnd.Value.ToString("yyyy/MM/dd");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error:" + ex.Message, "Note");
                    }
                    finally
                    {
                        if (sqlConn != null)
                        {
                            sqlConn.Close();
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 查询mysql数据库
                    try
                    {
                        // The schema is not put in the connection string, because the query below
                        // names it as schema.table.
                        String str = "Server=" + txtIP.Text + ";User Id=" + txtUName.Text + ";Password=" + txtPwd.Text + ";PORT=" + txtPort.Text + "";
                        myConn = new MySqlConnection();
                        myConn.ConnectionString = str;
                        myConn.Open();
                        string strCommand = "";
                        // Doubling backticks keeps the schema and table names inside their `..`
                        // quoting.
                        string safeDbName = DbName.Replace("`", "``");
                        string safeTbName = tbName.Replace("`", "``");
                        if (isEZD)
                        {
                            // On MySQL both data types filter on update_tm. The two branches
                            // differ only in the date separator of the literal.
                            strCommand = string.Format("select * from `{0}`.`{1}` where update_tm>='{2}' and update_tm<'{3}' order by update_tm asc", safeDbName, safeTbName, dtPkStart.Value.ToString("yyyy/MM/dd"), dtPkEnd.Value.AddDays(1).ToString("yyyy/MM/dd"));
                        }
                        else
                        {
                            strCommand = string.Format("select * from `{0}`.`{1}` where update_tm>='{2}' and update_tm<'{3}' order by update_tm asc", safeDbName, safeTbName, dtPkStart.Value.ToString("yyyy-MM-dd"), dtPkEnd.Value.AddDays(1).ToString("yyyy-MM-dd"));
                        }

                        MySqlDataAdapter myDap = new MySqlDataAdapter(strCommand, myConn);
                        MySqlCommandBuilder myCb = new MySqlCommandBuilder(myDap);
                        System.Data.DataSet myDataSet = new DataSet();
                        myDap.Fill(myDataSet);
                        // As in the SQL Server branch, the bound columns follow the table order,
                        // and the format is applied to column 1.
                        dgvResult.DataSource = myDataSet.Tables[0];
                        if (queryTimeType == 0)
                        {
                            dgvResult.Columns[1].DefaultCellStyle.Format = "yyyy/MM/dd HH:mm:ss";
                        }
                        else
                        {
                            dgvResult.Columns[1].DefaultCellStyle.Format = "yyyy/MM/dd";
                        }
                        queryTable = tbName;
                        queryStartTm = dtPkStart.Value.ToString("yyyy/MM/dd");
                        queryEndTm = dtPkEnd.Value.ToString("yyyy/MM/dd");
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error:" + ex.Message, "Note");
                    }
                    finally
                    {
                        // Closing here runs on success and on failure, after the DataSet has been
                        // filled and is held by the grid.
                        myConn.Close();
                    }
                    #endregion
                }
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// mssql参数被选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdBMSSQL_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both when this radio is checked and when it is unchecked. Only
            // the newly checked one reloads and saves its settings.
            if (rdBMSSQL.Checked)
            {
                string storedUserName = project.GetSQLValue("mssql", "username");
                string userName = "";
                if (storedUserName.Length > 0)
                {
                    userName = Security.Decrypt(storedUserName);
                }
                string storedPassword = project.GetSQLValue("mssql", "password");
                string pwd = "";
                if (storedPassword.Length > 0)
                {
                    pwd = Security.Decrypt(storedPassword);
                }

                // Saved before the text boxes change, so the chosen server type is on disk before
                // the field saves that follow.
                project.SetSystem("AutoUpdate", "True");
                project.Save();

                // rdBMSSQL is already checked at this point, so each TextChanged handler fired by
                // these assignments writes into the mssql section. Values that match the stored
                // ones are written back unchanged, apart from being re-encrypted.
                txtIP.Text = project.GetSQLValue("mssql", "host");
                txtPort.Text = project.GetSQLValue("mssql", "port");
                // If no port is saved, a default port is filled in. The assignment fires
                // txtPort_TextChanged, which saves that default back.
                if (txtPort.Text == "")
                {
                    txtPort.Text = "6433";
                }
                txtUName.Text = userName;
                txtPwd.Text = pwd;
                // btnQuery_Click overwrites this from the database list before any query uses it.
                DbName = project.GetSQLValue("mssql", "dbname");
            }
        }

        /// <summary>
        /// mysql参数被选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdBMYSQL_CheckedChanged(object sender, EventArgs e)
        {
            // Mirrors rdBMSSQL_CheckedChanged for the mysql section and stores AutoUpdate as
            // "False".
            if (rdBMYSQL.Checked)
            {
                string storedPassword = project.GetSQLValue("mysql", "password");
                string pwd = "";
                if (storedPassword.Length > 0)
                {
                    pwd = Security.Decrypt(storedPassword);
                }
                string storedUserName = project.GetSQLValue("mysql", "username");
                string userName = "";
                if (storedUserName.Length > 0)
                {
                    userName = Security.Decrypt(storedUserName);
                }

                // frmMain_Load reads this value on the next start to choose which section to load
                // first.
                project.SetSystem("AutoUpdate", "False");
                project.Save();

                txtIP.Text = project.GetSQLValue("mysql", "host");
                txtPort.Text = project.GetSQLValue("mysql", "port");
                // If no port is saved, 3306 is used and then saved through txtPort_TextChanged.
                if (txtPort.Text == "")
                {
                    txtPort.Text = "3306";
                }
                txtUName.Text = userName;
                txtPwd.Text = pwd;
                // As on the SQL Server side, the selected database in the list takes over from
                // this value when a query runs.
                DbName = project.GetSQLValue("mysql", "dbname");
            }

        }

        /// <summary>
        /// Every edit is written to the section of the server type chosen at that moment, and the
        /// file is saved on each keystroke. Loading settings into the box also triggers a save.
        /// </summary>
        private void txtIP_TextChanged(object sender, EventArgs e)
        {
            // Whenever SQL Server is not checked, the edit goes to the mysql section.
            if (rdBMSSQL.Checked)
            {
                project.SetSQLValue("mssql", "host", txtIP.Text);
                project.Save();
            }
            else
            {
                project.SetSQLValue("mysql", "host", txtIP.Text);
                project.Save();
            }
        }

        /// <summary>
        /// The port is stored as typed, without a check. Non-numeric text only fails when the
        /// connection string is used.
        /// </summary>
        private void txtPort_TextChanged(object sender, EventArgs e)
        {
            if (rdBMSSQL.Checked)
            {
                project.SetSQLValue("mssql", "port", txtPort.Text);
                project.Save();
            }
            else
            {
                project.SetSQLValue("mysql", "port", txtPort.Text);
                project.Save();
            }
        }

        /// <summary>
        /// With SQL Server unchecked, the encrypted name goes to the mysql section, the same as the
        /// other fields.
        /// </summary>
        private void txtUName_TextChanged(object sender, EventArgs e)
        {
            // The user name is stored only in encrypted form. The load path decrypts it again.
            string encrypted = Security.Encrypt(txtUName.Text);
            if (rdBMSSQL.Checked)
            {
                project.SetSQLValue("mssql", "username", encrypted);
                project.Save();
            }
            else
            {
                project.SetSQLValue("mysql", "username", encrypted);
                project.Save();
            }
        }

        /// <summary>
        /// Each keystroke re-encrypts the whole password and saves the file.
        /// </summary>
        private void txtPwd_TextChanged(object sender, EventArgs e)
        {
            // The password is stored only in encrypted form, the same as the user name.
            string encrypted = Security.Encrypt(txtPwd.Text);
            if (rdBMSSQL.Checked)
            {
                project.SetSQLValue("mssql", "password", encrypted);
                project.Save();
            }
            else
            {
                project.SetSQLValue("mysql", "password", encrypted);
                project.Save();
            }
        }

        /// <summary>
        /// 清除查询出来的表格数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, EventArgs e)
        {
            // queryTable and the other query fields are kept. With no columns, trend and export do
            // nothing until the next query.
            dgvResult.Columns.Clear();
        }

        /// <summary>
        /// 数据库查询趋势图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTrend_Click(object sender, EventArgs e)
        {
            // Without columns there is no result to plot, so nothing happens.
            if (dgvResult.Columns.Count > 0)
            {
                try
                {
                    this.Cursor = Cursors.WaitCursor;
                    // A new trend window is created on each click and shown without blocking, so
                    // several can be open at once.
                    frmTrend frm = new frmTrend();
                    // The title uses the values saved at the last successful query, not the
                    // pickers' current dates.
                    frm.Text = "Query Data - " + queryTable + " from " + queryStartTm + " to " + queryEndTm + StringTable.Get(5882);

                    // The X span and label format follow the averaging mode, so each scale suits
                    // how far apart its points are.
                    switch (queryTimeType)
                    {
                        case 0:
                            frm.plotMain.XAxes[0].Span = 3;
                            frm.plotMain.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "yyyy/MM/dd HH:mm:ss";
                            break;
                        case 1:
                            frm.plotMain.XAxes[0].Span = 5;
                            frm.plotMain.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "yyyy/MM/dd";
                            break;
                        case 2:
                            frm.plotMain.XAxes[0].Span = 15;
                            frm.plotMain.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "MM/dd";
                            break;
                        case 3:
                            frm.plotMain.XAxes[0].Span = 240;
                            frm.plotMain.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "yyyy/MM";
                            break;
                        case 4:
                            frm.plotMain.XAxes[0].Span = 2400;
                            frm.plotMain.XAxes[0].ScaleDisplay.TextFormatting.DateTimeFormat = "yyyy";
                            break;
                        default:
                            break;
                    }

                    // Both start at 0, matching the per-channel min and max, so the axis range
                    // always includes zero.
                    double maxAll = 0;
                    double minAll = 0;
                    // One channel per value column. For example, 5 grid columns give 3 channels
                    // from columns 2, 3 and 4, and a grid of 2 columns or fewer gives none.
                    for (int i = 0; i < (dgvResult.Columns.Count - 2); i++)
                    {
                        Iocomp.Classes.PlotChannelTrace channel = new PlotChannelTrace();
                        // The channel list starts empty, so the channel added here is always at
                        // index i. The AddXY call below relies on that.
                        frm.plotMain.Channels.Add(channel);
                        channel.TitleText = dgvResult.Columns[i + 2].HeaderText;//频道名称
                        // Min and max start at 0, so the Y range always includes zero. For
                        // example, values from 5 to 20 give Min 0 and Span 20; values from -3 to 8
                        // give Min -3 and Span 11.
                        double max = 0;
                        double min = 0;
                        for (int j = 0; j < dgvResult.Rows.Count; j++)
                        {
                            if (Convert.ToDouble(dgvResult.Rows[j].Cells[i + 2].Value) > max)
                            {
                                max = Convert.ToDouble(dgvResult.Rows[j].Cells[i + 2].Value);
                            }
                            if (Convert.ToDouble(dgvResult.Rows[j].Cells[i + 2].Value) < min)
                            {
                                min = Convert.ToDouble(dgvResult.Rows[j].Cells[i + 2].Value);
                            }
                            // The X value is column 1 converted to DateTime, so that column has to
                            // hold dates.
                            frm.plotMain.Channels[i].AddXY(Convert.ToDateTime(dgvResult.Rows[j].Cells[1].Value), Convert.ToDouble(dgvResult.Rows[j].Cells[i + 2].Value));
                        }
                        if (max > maxAll)
                        {
                            maxAll = max;
                        }
                        if (min < minAll)
                        {
                            minAll = min;
                        }
                    }
                    // The shared Y axis covers the lowest minimum and highest maximum over all
                    // channels.
                    frm.plotMain.YAxes[0].ScaleRange.Min = minAll;
                    // When every value is zero, the span here is 0.
                    frm.plotMain.YAxes[0].Span = maxAll - minAll;
                    // Show is modeless, so the cursor is reset as soon as the window appears.
                    frm.Show();
                    this.Cursor = Cursors.Default;
                }
                catch (Exception ex)
                {
                    // Channels added before the failure are discarded with the unshown window.
                    MessageBox.Show("Error:" + ex.Message, "Note");
                    this.Cursor = Cursors.Default;
                }
            }
        }

        private void btnOutput_Click(object sender, EventArgs e)
        {
            if (dgvResult.Columns.Count > 0)
            {
                String str = "";
                // The Sqldata folder beside the executable is created on first export and offered
                // as the start folder.
                if (!Directory.Exists(AppInfo.ExecutePath + "\\Sqldata"))
                {
                    Directory.CreateDirectory(AppInfo.ExecutePath + "\\Sqldata");
                }

                saveFileDialog1.Filter = "csv files(*.csv)|*.csv";
                saveFileDialog1.InitialDirectory = AppInfo.ExecutePath + "\\Sqldata";
                // With this off, the dialog accepts a file name that does not exist yet.
                saveFileDialog1.CheckFileExists = false; //文件不存在,则自动创建
                // The default name is the queried table, the start day and the end day in yyyyMMdd
                // form, with a .csv extension.
                saveFileDialog1.FileName = queryTable + "_" + dtPkStart.Value.ToString("yyyyMMdd") + "_" + dtPkEnd.Value.ToString("yyyyMMdd") + ".csv";
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.Cursor = Cursors.WaitCursor;
                    // StreamWriter with a path overwrites any existing file and writes UTF-8 by
                    // default.
                    TextWriter tw = new StreamWriter(saveFileDialog1.FileName);
                    try
                    {
                        //以下为写入列名
                        tw.Write("");
                        // The header starts with an empty cell above the timestamp column, then one
                        // name per value column from index 2.
                        for (int j = 0; j < dgvResult.Columns.Count - 2; j++)
                        {
                            // Header names are written as they stand, with no quoting.
                            tw.Write("," + dgvResult.Columns[j + 2].HeaderText);
                        }
                        // The header ends with "\n" alone, while the data rows use WriteLine and
                        // end with the system newline.
                        tw.Write("\n");
 
                        //以下为写入列的数据
                        for (int i = 0; i < dgvResult.Rows.Count; i++)
                        {
                            // The exported timestamp always carries the time of day, even for averaged
                            // results.
                            str = Convert.ToDateTime(dgvResult.Rows[i].Cells[1].Value).ToString("yyyy/MM/dd HH:mm:ss");

                            for (int j = 0; j < dgvResult.Columns.Count - 2; j++)
                            {
                                // A null cell makes ToString throw here, because there is no catch
                                // around the export.
                                str = str + "," + dgvResult.Rows[i].Cells[j + 2].Value.ToString();
                            }
                            // Each row starts with the timestamp, followed by one value per column
                            // from index 2, matching the header layout.
                            tw.WriteLine(str);
                        }
                    }
                    finally
                    {
                        // The file is closed even when a row throws, which leaves the rows written
                        // so far in the file.
                        tw.Close();
                    }
                    this.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// 更换数据表名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbDbName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Without loaded groups there is nothing to show. This also covers the clearing of
            // items in btnConn_Click.
            if (group.Count > 0)
            {
                // The table list is rebuilt for each selection from the arrays btnConn_Click
                // stored in group, without querying the server again.
                cbTbName.Items.Clear();
                cbTbName.Text = "";
                // The matching group is found by name rather than by index, even though group and
                // the combo items were filled in the same order.
                string str = cbDbName.Items[cbDbName.SelectedIndex].ToString();
                foreach (DatabaseGroup dg in group)
                {
                    if (dg.dbName==str)
                    {
                        // Only the first group with a matching name is used.
                        for (int i = 0; i < dg.tbName.Length; i++)
                        {
                            cbTbName.Items.Add(dg.tbName[i]);
                        }
                        break;
                    }
                }
                // Selecting the first table lets a query run at once. A database with no tables
                // leaves the index at -1, so btnQuery_Click only clears the grid.
                if (cbTbName.Items.Count > 0)
                {
                    cbTbName.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 选用beLogger数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdBeLogger_CheckedChanged(object sender, EventArgs e)
        {
            // Runs only when the checked state changes. frmMain_Load sets isEZD itself for the
            // state restored at startup.
            if (rdBeLogger.Checked)
            {
                // isEZD decides which time column and date format the query uses. The choice is
                // saved as SQLType.
                isEZD = false;
                // frmMain_Load treats any value other than "EZD" as beLogger, so this exact text
                // only matters as a non-"EZD" value.
                project.SetSystem("SQLType", "beLogger");
                project.Save();
            }
        }

        /// <summary>
        /// 选用EZD数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rdBEZD_CheckedChanged(object sender, EventArgs e)
        {
            // This saved "EZD" is the one value frmMain_Load compares against when it restores the
            // layout.
            if (rdBEZD.Checked)
            {
                isEZD = true;
                project.SetSystem("SQLType", "EZD");
                project.Save();
            }
        }
    }
}
