/*
 * Edits one Modbus TCP device held in an XMLProject: its IP (picked from the driver's IP list),
 * station ID, nickname and a list of register ranges. Project must be assigned before DeviceKey or
 * SetDeviceState, because both read through it. SetDeviceState("New") starts a blank entry, while
 * SetDeviceState("Modify") reloads the saved ranges into listRegProperty and lvFC, which are kept
 * in the same order. Add Register and Remove Register change both lists together. Add and Modify
 * then call RecordSetDevice, which writes the fields, the ranges and one named point per address,
 * saves the project and refreshes the MDI parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ModbusSerial;

namespace ModbusTcp
{
	/// <summary>
	/// RegType is "DO", "DI", "AI" or "AO"; StartAddress is zero-based; SelectItem is the range
	/// text shown in lvFC.
	/// </summary>
	internal struct RegProperty
	{
		public string RegType;

		public int StartAddress;

		public int Length;

		public string SelectItem;
	}

	/// <summary>
	/// One named point built by RecordSetDevice: Name is the address text and Description joins the
	/// IP, ID and address.
	/// </summary>
	internal struct MemoryProperty
	{
		public string Name;

		public string Description;
	}

	public class DeviceForm : Form
	{
		private IContainer components;

		private Button btDeviceAdd;

		private Button btDeviceModify;

		private Button btCancel;

		private TextBox txtID;

		private Label labID;

		private Button btDeviceRemove;

		private ComboBox cmbIP;

		private Label label1;

		private ListView lvFC;

		private Button btAddFC;

		private Button btRemoveFC;

		private ColumnHeader columnHeader1;

		private TextBox txtNickname;

		private GroupBox groupBox3;

		private Label label4;

		private GroupBox groupBox1;

		private ToolTip toolTipDevice;

		/// <summary>
		/// Assigned to _project.DriverKey before device reads and writes, together with _DeviceKey.
		/// </summary>
		private string _DriverKey = "ModbusTcp";

		/// <summary>
		/// Set by the DeviceKey setter or built in btDeviceAdd_Click; Modify and Remove use it as
		/// it stands.
		/// </summary>
		private string _DeviceKey = "";

		/// <summary>
		/// Entry i matches lvFC item i; btRemoveFC_Click removes by item index and depends on that
		/// match.
		/// </summary>
		private List<RegProperty> listRegProperty = new List<RegProperty>();

		/// <summary>
		/// The four point lists are cleared and rebuilt on each RecordSetDevice call, one entry per
		/// address of their type.
		/// </summary>
		private List<MemoryProperty> listDOMemory = new List<MemoryProperty>();

		private List<MemoryProperty> listDIMemory = new List<MemoryProperty>();

		private List<MemoryProperty> listAIMemory = new List<MemoryProperty>();

		private List<MemoryProperty> listAOMemory = new List<MemoryProperty>();

		private Project.XMLProject _project;

		/// <summary>
		/// Write-only; nothing else assigns _project, and almost every method dereferences it.
		/// </summary>
		public Project.XMLProject Project
		{
			set
			{
				_project = value;
			}
		}

		/// <summary>
		/// Project must be set first; the setter reads through it at once.
		/// </summary>
		public string DeviceKey
		{
			set
			{
				_DeviceKey = value;
				// Driver and device keys pick which device GetDevice reads, so they must come
				// before it.
				_project.DriverKey = _DriverKey;
				_project.DeviceKey = _DeviceKey;
				txtID.Text = _project.GetDevice("ID");
				txtNickname.Text = _project.GetDevice("Nickname");
			}
		}

		/// <summary>
		/// Only builds the controls; no project data is read until Project and DeviceKey or
		/// SetDeviceState are used.
		/// </summary>
		public DeviceForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Any state other than "New" or "Modify" changes nothing.
		/// </summary>
		public void SetDeviceState(string State)
		{
			switch (State)
			{
			case "New":
				btDeviceAdd.Enabled = true;
				btDeviceModify.Enabled = false;
				btDeviceRemove.Enabled = false;
				txtID.Enabled = true;
				cmbIP.Enabled = true;
				txtNickname.Enabled = true;
				txtID.Text = "1";
				cmbIP.Text = null;
				txtNickname.Text = null;
				listRegProperty.Clear();
				// Appends the driver's IPs to cmbIP and selects the first one, so the IP is not
				// left empty even though Text was cleared.
				addComToCombobox();
				break;
			// Rebuilds the register list from the saved entries, keeping lvFC and listRegProperty
			// in the same order.
			case "Modify":
			{
				btDeviceAdd.Enabled = false;
				btDeviceModify.Enabled = true;
				btDeviceRemove.Enabled = true;
				txtID.Enabled = false;
				cmbIP.Enabled = false;
				txtNickname.Enabled = false;
				listRegProperty.Clear();
				addComToCombobox();
				// Runs after addComToCombobox so the saved IP can be matched against the loaded
				// choices.
				cmbIP.Text = _project.GetDevice("IP");
				// A missing count reads as empty, which counts as zero, so no entries are loaded.
				if (ConvertToInt(_project.GetDevice("RegisterNumber")) > 0)
				{
					// Entry i is read from keys ending in i, the same keys RecordSetDevice writes.
					int registerNumber = ConvertToInt(_project.GetDevice("RegisterNumber"));
					string regType = "";
					int startAddress = 0;
					int length = 0;
					uint baseAddress = 0u;
					lvFC.Items.Clear();
					for (int i = 0; i < registerNumber; i++)
					{
						ListViewItem listViewItem = new ListViewItem();
						RegProperty item = default(RegProperty);
						regType = _project.GetDevice("RegisterType" + i);
						startAddress = ConvertToInt(_project.GetDevice("StartAddress" + i));
						length = ConvertToInt(_project.GetDevice("RegisterLength" + i));
						// An unknown type leaves RegType null and keeps baseAddress from the
						// previous entry, or 0 for the first entry.
						switch (regType)
						{
						case "DO":
							baseAddress = 1u;
							item.RegType = "DO";
							break;
						case "DI":
							baseAddress = 10001u;
							item.RegType = "DI";
							break;
						case "AI":
							baseAddress = 30001u;
							item.RegType = "AI";
							break;
						case "AO":
							baseAddress = 40001u;
							item.RegType = "AO";
							break;
						}
						// Shown range is base plus zero-based start, to start plus length minus
						// one, padded to five digits; e.g. DI start 5, length 10 gives
						// "10006~10015", and DO start 0, length 8 gives "00001~00008".
						listViewItem.Text = ((uint)(startAddress + baseAddress)).ToString("00000") + "~" + ((uint)(startAddress + baseAddress + length - 1)).ToString("00000");
						lvFC.Items.Add(listViewItem);
						item.StartAddress = startAddress;
						item.Length = length;
						item.SelectItem = listViewItem.Text;
						listRegProperty.Add(item);
					}
				}
				break;
			}
			}
		}

		private void btDeviceAdd_Click(object sender, EventArgs e)
		{
			_DeviceKey = "IP" + cmbIP.Text.Replace(".", "o") + "ID" + txtID.Text;
			_project.DriverKey = _DriverKey;
			if (cmbIP.Text == "" || txtID.Text == "")
			{
				MessageBox.Show("There is no IP or ID edit.\n\rDevice is not added.");
			}
			else if (txtNickname.Text.Length > 0)
			{
				if (_project.DeviceAdd(_DeviceKey, txtNickname.Text))
				{
					RecordSetDevice();
				}
				else
				{
					MessageBox.Show("There is a same ID in the devices.\n\rDevice is not added.");
				}
			}
			else if (_project.DeviceAdd(_DeviceKey, cmbIP.Text + "_ID" + txtID.Text))
			{
				RecordSetDevice();
			}
			else
			{
				MessageBox.Show("There is a same ID in the devices.\n\rDevice is not added.");
			}
		}

		private void btDeviceModify_Click(object sender, EventArgs e)
		{
			// Selects this device on the project so RecordSetDevice overwrites its stored values.
			_project.DriverKey = _DriverKey;
			_project.DeviceKey = _DeviceKey;
			RecordSetDevice();
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btDeviceRemove_Click(object sender, EventArgs e)
		{
			// On success the parent's driver view is refreshed; on failure only a message is
			// shown.
			if (!_project.DeviceRemove(_DriverKey, _DeviceKey))
			{
				MessageBox.Show("Device not remove.");
			}
			else
			{
				((ListDriver.IListDriver)base.MdiParent).RefreshDriver();
			}
		}

		private void btAddFC_Click(object sender, EventArgs e)
		{
			// The dialog is modal, so ModbusMemoryRange is read only after it closes; the array
			// holds eight values.
			SetRegister setRegister = new SetRegister();
			setRegister.ShowDialog();
			if (setRegister.DialogResult == DialogResult.OK)
			{
				int[] modbusMemoryRange = setRegister.ModbusMemoryRange;
				for (int i = 0; i < 4; i++)
				{
					// ModbusMemoryRange holds a start and length pair per type, in the order DO,
					// DI, AI, AO; a start below zero or a length of zero skips that type.
					if (modbusMemoryRange[i * 2] > -1 && modbusMemoryRange[i * 2 + 1] > 0)
					{
						ListViewItem listViewItem = new ListViewItem();
						uint baseAddress = 0u;
						RegProperty item = default(RegProperty);
						switch (i)
						{
						case 0:
							baseAddress = 1u;
							item.RegType = "DO";
							break;
						case 1:
							baseAddress = 10001u;
							item.RegType = "DI";
							break;
						case 2:
							baseAddress = 30001u;
							item.RegType = "AI";
							break;
						case 3:
							baseAddress = 40001u;
							item.RegType = "AO";
							break;
						}
						// Gives the same range text as the Modify reload; e.g. AO start 99, length
						// 2 gives "40100~40101". Each entry is added to listRegProperty and lvFC
						// together so their indexes stay matched.
						listViewItem.Text = ((uint)(modbusMemoryRange[i * 2] + baseAddress)).ToString("00000") + "~" + ((uint)(modbusMemoryRange[i * 2] + baseAddress + modbusMemoryRange[i * 2 + 1] - 1)).ToString("00000");
						item.StartAddress = modbusMemoryRange[i * 2];
						item.Length = modbusMemoryRange[i * 2 + 1];
						item.SelectItem = listViewItem.Text;
						listRegProperty.Add(item);
						lvFC.Items.Add(listViewItem);
					}
				}
			}
		}

		private void btRemoveFC_Click(object sender, EventArgs e)
		{
			_project.DriverKey = _DriverKey;
			_project.DeviceKey = _DeviceKey;
			// Removals change only the in-memory list; nothing is stored until Add or Modify calls
			// RecordSetDevice.
			if (lvFC.SelectedItems.Count > 0)
			{
				for (int i = 0; i < lvFC.SelectedItems.Count; i++)
				{
					// Selected items come in ascending index order, and each earlier removal
					// shifts later ones down by one; e.g. selected 2 and 5 remove index 2, then
					// index 4. This relies on listRegProperty and lvFC holding the same entries in
					// the same order.
					listRegProperty.RemoveAt(lvFC.SelectedItems[i].Index - i);
				}
				// Removing an item also deselects it, so index 0 is always the next selected one.
				while (lvFC.SelectedItems.Count > 0)
				{
					lvFC.Items.Remove(lvFC.SelectedItems[0]);
				}
			}
		}

		/// <summary>
		/// An empty value counts as zero; other text must parse as a 16-bit integer or Convert
		/// throws.
		/// </summary>
		private int ConvertToInt(string sKey)
		{
			if (sKey == "")
			{
				sKey = "0";
			}
			return Convert.ToInt16(sKey);
		}

		/// <summary>
		/// Writes the fields, each register entry under its list index, and the named memory
		/// points, then saves.
		/// </summary>
		private void RecordSetDevice()
		{
			// Clearing first keeps a repeated save from adding the earlier points a second time.
			listDOMemory.Clear();
			listDIMemory.Clear();
			listAIMemory.Clear();
			listAOMemory.Clear();
			_project.SetDevice("IP", cmbIP.Text);
			_project.SetDevice("ID", txtID.Text);
			_project.SetDevice("Nickname", txtNickname.Text);
			int inputStatusNumber = 0;
			int coilStatusNumber = 0;
			int inputRegisterNumber = 0;
			int holdingRegisterNumber = 0;
			// Keys are written only for indexes 0 to Count-1. Higher-index keys from an earlier,
			// longer save are not removed, but the RegisterNumber written below limits how many
			// entries Modify reads back.
			if (listRegProperty.Count > 0)
			{
				for (int i = 0; i < listRegProperty.Count; i++)
				{
					_project.SetDevice("RegisterType" + i, listRegProperty[i].RegType);
					_project.SetDevice("StartAddress" + i, listRegProperty[i].StartAddress);
					_project.SetDevice("RegisterLength" + i, listRegProperty[i].Length);
					_project.SetDevice("SelectItem" + i, listRegProperty[i].SelectItem);
					switch (listRegProperty[i].RegType)
					{
					case "DO":
						coilStatusNumber += listRegProperty[i].Length;
						for (int k = 0; k < listRegProperty[i].Length; k++)
						{
							MemoryProperty item = default(MemoryProperty);
							// Point names add one to the zero-based start, plus 10000, 30000 or
							// 40000 for DI, AI and AO; e.g. AO start 0 gives "40001".
							item.Name = (listRegProperty[i].StartAddress + 1 + k).ToString("00000");
							item.Description = "IP:" + cmbIP.Text + "ID" + txtID.Text + "Address:" + (listRegProperty[i].StartAddress + 1 + k).ToString("00000");
							listDOMemory.Add(item);
						}
						break;
					case "DI":
						inputStatusNumber += listRegProperty[i].Length;
						for (int m = 0; m < listRegProperty[i].Length; m++)
						{
							MemoryProperty item = default(MemoryProperty);
							// Example: DI start 5 gives "10006", "10007", and so on for each
							// address in the length.
							item.Name = (listRegProperty[i].StartAddress + 1 + m + 10000).ToString();
							item.Description = "IP:" + cmbIP.Text + "ID" + txtID.Text + "Address:" + (listRegProperty[i].StartAddress + 1 + m + 10000).ToString();
							listDIMemory.Add(item);
						}
						break;
					case "AI":
						inputRegisterNumber += listRegProperty[i].Length;
						for (int k = 0; k < listRegProperty[i].Length; k++)
						{
							MemoryProperty item = default(MemoryProperty);
							item.Name = (listRegProperty[i].StartAddress + 1 + k + 30000).ToString();
							item.Description = "IP:" + cmbIP.Text + "ID" + txtID.Text + "Address:" + (listRegProperty[i].StartAddress + 1 + k + 30000).ToString();
							listAIMemory.Add(item);
						}
						break;
					case "AO":
						holdingRegisterNumber += listRegProperty[i].Length;
						for (int j = 0; j < listRegProperty[i].Length; j++)
						{
							MemoryProperty item = default(MemoryProperty);
							item.Name = (listRegProperty[i].StartAddress + 1 + j + 40000).ToString();
							item.Description = "IP:" + cmbIP.Text + "ID" + txtID.Text + "Address:" + (listRegProperty[i].StartAddress + 1 + j + 40000).ToString();
							listAOMemory.Add(item);
						}
						break;
					}
				}
			}
			// Written after the entries; SetDeviceState("Modify") reads this count first to decide
			// how many entries to load.
			_project.SetDevice("RegisterNumber", listRegProperty.Count);
			// Each count is the sum of its entries' lengths, equal to the matching memory list's
			// count, so indexing by n stays in range.
			if (coilStatusNumber > 0)
			{
				_project.SetDeviceMemoryNumber("CoilStatus", coilStatusNumber);
				// Points are numbered from 0 in list order, so two DO ranges appear one after the
				// other; e.g. lengths 3 and 2 give points 0 to 4.
				for (int n = 0; n < coilStatusNumber; n++)
				{
					_project.SetDeviceMemoryName("CoilStatus", n, listDOMemory[n].Name);
					_project.SetDeviceMemoryDescription("CoilStatus", n, listDOMemory[n].Description);
				}
			}
			else
			{
				// A count of zero is still written so points of a type no longer used are cleared.
				_project.SetDeviceMemoryNumber("CoilStatus", coilStatusNumber);
			}
			if (inputStatusNumber > 0)
			{
				_project.SetDeviceMemoryNumber("InputStatus", inputStatusNumber);
				for (int n = 0; n < inputStatusNumber; n++)
				{
					_project.SetDeviceMemoryName("InputStatus", n, listDIMemory[n].Name);
					_project.SetDeviceMemoryDescription("InputStatus", n, listDIMemory[n].Description);
				}
			}
			else
			{
				_project.SetDeviceMemoryNumber("InputStatus", inputStatusNumber);
			}
			if (inputRegisterNumber > 0)
			{
				_project.SetDeviceMemoryNumber("InputRegister", inputRegisterNumber);
				for (int n = 0; n < inputRegisterNumber; n++)
				{
					_project.SetDeviceMemoryName("InputRegister", n, listAIMemory[n].Name);
					_project.SetDeviceMemoryDescription("InputRegister", n, listAIMemory[n].Description);
				}
			}
			else
			{
				_project.SetDeviceMemoryNumber("InputRegister", inputRegisterNumber);
			}
			if (holdingRegisterNumber > 0)
			{
				_project.SetDeviceMemoryNumber("HoldingRegister", holdingRegisterNumber);
				for (int n = 0; n < holdingRegisterNumber; n++)
				{
					_project.SetDeviceMemoryName("HoldingRegister", n, listAOMemory[n].Name);
					_project.SetDeviceMemoryDescription("HoldingRegister", n, listAOMemory[n].Description);
				}
			}
			// Written after the branch, so a positive holding count is set a second time with the
			// same value, and a zero count is written only here.
			_project.SetDeviceMemoryNumber("HoldingRegister", holdingRegisterNumber);
			// The cast below requires this form to be an MDI child whose parent implements
			// IListDriver.
			_project.Save();
			((ListDriver.IListDriver)base.MdiParent).RefreshDriver();
		}

		/// <summary>
		/// Fills the choices from the driver's "ipNumber" count and "IP" keys and selects the
		/// first, if any.
		/// </summary>
		private void addComToCombobox()
		{
			// A missing "ipNumber" reads as zero and adds no choices. Items are appended without
			// clearing what is already in the list.
			int ipNumber = ConvertToInt(_project.GetDriver("ipNumber"));
			for (int i = 0; i < ipNumber; i++)
			{
				cmbIP.Items.Add(_project.GetDriver("IP" + i));
			}
			// cmbIP is a DropDownList, so selecting index 0 also sets Text to the first IP, which
			// btDeviceAdd_Click checks for empty.
			if (cmbIP.Items.Count > 0)
			{
				cmbIP.SelectedIndex = 0;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Add and Modify carry DialogResult.OK, while Remove and Cancel carry Cancel. The form is
		/// a fixed tool window with a manual start position; both group boxes show hints through
		/// toolTipDevice.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btDeviceAdd = new System.Windows.Forms.Button();
			this.btDeviceModify = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			this.txtID = new System.Windows.Forms.TextBox();
			this.labID = new System.Windows.Forms.Label();
			this.btDeviceRemove = new System.Windows.Forms.Button();
			this.cmbIP = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.lvFC = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.btAddFC = new System.Windows.Forms.Button();
			this.btRemoveFC = new System.Windows.Forms.Button();
			this.txtNickname = new System.Windows.Forms.TextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.toolTipDevice = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			base.SuspendLayout();
			this.btDeviceAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btDeviceAdd.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btDeviceAdd.Location = new System.Drawing.Point(50, 479);
			this.btDeviceAdd.Margin = new System.Windows.Forms.Padding(6);
			this.btDeviceAdd.Name = "btDeviceAdd";
			this.btDeviceAdd.Size = new System.Drawing.Size(83, 42);
			this.btDeviceAdd.TabIndex = 0;
			this.btDeviceAdd.Text = "Add";
			this.btDeviceAdd.UseVisualStyleBackColor = true;
			this.btDeviceAdd.Click += new System.EventHandler(btDeviceAdd_Click);
			this.btDeviceModify.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btDeviceModify.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btDeviceModify.Location = new System.Drawing.Point(150, 479);
			this.btDeviceModify.Margin = new System.Windows.Forms.Padding(6);
			this.btDeviceModify.Name = "btDeviceModify";
			this.btDeviceModify.Size = new System.Drawing.Size(83, 42);
			this.btDeviceModify.TabIndex = 5;
			this.btDeviceModify.Text = "Modify";
			this.btDeviceModify.UseVisualStyleBackColor = true;
			this.btDeviceModify.Click += new System.EventHandler(btDeviceModify_Click);
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btCancel.Location = new System.Drawing.Point(350, 479);
			this.btCancel.Margin = new System.Windows.Forms.Padding(6);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(83, 42);
			this.btCancel.TabIndex = 6;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(btCancel_Click);
			this.txtID.Location = new System.Drawing.Point(146, 89);
			this.txtID.Name = "txtID";
			this.txtID.Size = new System.Drawing.Size(53, 26);
			this.txtID.TabIndex = 8;
			this.txtID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.labID.AutoSize = true;
			this.labID.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.labID.Location = new System.Drawing.Point(20, 92);
			this.labID.Name = "labID";
			this.labID.Size = new System.Drawing.Size(120, 18);
			this.labID.TabIndex = 7;
			this.labID.Text = "Station Address";
			this.btDeviceRemove.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btDeviceRemove.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btDeviceRemove.Location = new System.Drawing.Point(250, 479);
			this.btDeviceRemove.Margin = new System.Windows.Forms.Padding(6);
			this.btDeviceRemove.Name = "btDeviceRemove";
			this.btDeviceRemove.Size = new System.Drawing.Size(83, 42);
			this.btDeviceRemove.TabIndex = 9;
			this.btDeviceRemove.Text = "Remove";
			this.btDeviceRemove.UseVisualStyleBackColor = true;
			this.btDeviceRemove.Click += new System.EventHandler(btDeviceRemove_Click);
			this.cmbIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbIP.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.cmbIP.FormattingEnabled = true;
			this.cmbIP.Location = new System.Drawing.Point(146, 25);
			this.cmbIP.Name = "cmbIP";
			this.cmbIP.Size = new System.Drawing.Size(214, 26);
			this.cmbIP.TabIndex = 13;
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label1.Location = new System.Drawing.Point(21, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(119, 18);
			this.label1.TabIndex = 14;
			this.label1.Text = "Connect from IP";
			this.lvFC.Columns.AddRange(new System.Windows.Forms.ColumnHeader[1]
			{
				this.columnHeader1
			});
			this.lvFC.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.lvFC.FullRowSelect = true;
			this.lvFC.Location = new System.Drawing.Point(19, 93);
			this.lvFC.Name = "lvFC";
			this.lvFC.Size = new System.Drawing.Size(417, 205);
			this.lvFC.TabIndex = 16;
			this.lvFC.UseCompatibleStateImageBehavior = false;
			this.lvFC.View = System.Windows.Forms.View.Details;
			this.columnHeader1.Text = "Register Definition List";
			this.columnHeader1.Width = 392;
			this.btAddFC.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btAddFC.Location = new System.Drawing.Point(19, 35);
			this.btAddFC.Name = "btAddFC";
			this.btAddFC.Size = new System.Drawing.Size(148, 41);
			this.btAddFC.TabIndex = 17;
			this.btAddFC.Text = "Add Register";
			this.btAddFC.UseVisualStyleBackColor = true;
			this.btAddFC.Click += new System.EventHandler(btAddFC_Click);
			this.btRemoveFC.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btRemoveFC.Location = new System.Drawing.Point(184, 35);
			this.btRemoveFC.Name = "btRemoveFC";
			this.btRemoveFC.Size = new System.Drawing.Size(148, 41);
			this.btRemoveFC.TabIndex = 18;
			this.btRemoveFC.Text = "Remove Register";
			this.btRemoveFC.UseVisualStyleBackColor = true;
			this.btRemoveFC.Click += new System.EventHandler(btRemoveFC_Click);
			this.txtNickname.Location = new System.Drawing.Point(146, 57);
			this.txtNickname.Name = "txtNickname";
			this.txtNickname.Size = new System.Drawing.Size(214, 26);
			this.txtNickname.TabIndex = 20;
			this.groupBox3.Controls.Add(this.txtNickname);
			this.groupBox3.Controls.Add(this.label4);
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this.labID);
			this.groupBox3.Controls.Add(this.cmbIP);
			this.groupBox3.Controls.Add(this.txtID);
			this.groupBox3.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.groupBox3.ForeColor = System.Drawing.Color.Black;
			this.groupBox3.Location = new System.Drawing.Point(15, 12);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(456, 124);
			this.groupBox3.TabIndex = 24;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Device Information";
			this.toolTipDevice.SetToolTip(this.groupBox3, "Please select the connection and set the station address(station ID).");
			this.label4.AutoSize = true;
			this.label4.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label4.Location = new System.Drawing.Point(37, 60);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(103, 18);
			this.label4.TabIndex = 19;
			this.label4.Text = "Device Name";
			this.groupBox1.Controls.Add(this.btRemoveFC);
			this.groupBox1.Controls.Add(this.lvFC);
			this.groupBox1.Controls.Add(this.btAddFC);
			this.groupBox1.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.groupBox1.ForeColor = System.Drawing.Color.Black;
			this.groupBox1.Location = new System.Drawing.Point(15, 155);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(456, 310);
			this.groupBox1.TabIndex = 25;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Registers Setting";
			this.toolTipDevice.SetToolTip(this.groupBox1, "Please refer to the device's register table. You can add registers to read/write.");
			base.AutoScaleDimensions = new System.Drawing.SizeF(11f, 22f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(489, 536);
			base.Controls.Add(this.groupBox1);
			base.Controls.Add(this.groupBox3);
			base.Controls.Add(this.btDeviceModify);
			base.Controls.Add(this.btDeviceRemove);
			base.Controls.Add(this.btCancel);
			base.Controls.Add(this.btDeviceAdd);
			base.Font = new System.Drawing.Font("Arial", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			base.Margin = new System.Windows.Forms.Padding(6);
			base.Name = "DeviceForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Device Setting";
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			base.ResumeLayout(false);
		}
	}
}
