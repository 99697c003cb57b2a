/*
 * Collects eight numbers in a fixed dialog and hands them out through ModbusMemoryRange; OK and
 * Cancel close it with the matching DialogResult, and Enter and Esc press them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ModbusTcp
{
	/// <summary>
	/// Asks for a register range of each type: a zero-based start and a length for DO, DI, AI and
	/// AO. A type left empty gives start -1 and length 0.
	/// </summary>
	public class SetRegister : Form
	{
		private IContainer components;

		private Label labStart;

		private Label labLength;

		private Label labDO;

		private Label labDI;

		private Label labAI;

		private Label labAO;

		private TextBox txtDOStart;

		private TextBox txtDOLength;

		private TextBox txtDIStart;

		private TextBox txtDILength;

		private TextBox txtAIStart;

		private TextBox txtAILength;

		private TextBox txtAOStart;

		private TextBox txtAOLength;

		private Button btOK;

		private Button btCancel;

		/// <summary>
		/// Start and length per type, in the order DO, DI, AI, AO.
		/// </summary>
		public int[] ModbusMemoryRange
		{
			get
			{
				// This box order fixes the array layout: even slots hold starts, odd slots hold
				// lengths.
				TextBox[] boxes = { txtDOStart, txtDOLength, txtDIStart, txtDILength, txtAIStart, txtAILength, txtAOStart, txtAOLength };
				int[] range = new int[8];
				for (int i = 0; i < 8; i++)
				{
					int value;
					// Text that doesn't parse, blank or beyond int range, gives -1 for a start and
					// 0 for a length; a blank DI start, for example, makes range[2] = -1.
					range[i] = int.TryParse(boxes[i].Text.Trim(), out value) ? value : (i % 2 == 0 ? -1 : 0);
				}
				return range;
			}
		}

		public SetRegister()
		{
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

		private void InitializeComponent()
		{
			this.labStart = new System.Windows.Forms.Label();
			this.labLength = new System.Windows.Forms.Label();
			this.labDO = new System.Windows.Forms.Label();
			this.labDI = new System.Windows.Forms.Label();
			this.labAI = new System.Windows.Forms.Label();
			this.labAO = new System.Windows.Forms.Label();
			this.txtDOStart = new System.Windows.Forms.TextBox();
			this.txtDOLength = new System.Windows.Forms.TextBox();
			this.txtDIStart = new System.Windows.Forms.TextBox();
			this.txtDILength = new System.Windows.Forms.TextBox();
			this.txtAIStart = new System.Windows.Forms.TextBox();
			this.txtAILength = new System.Windows.Forms.TextBox();
			this.txtAOStart = new System.Windows.Forms.TextBox();
			this.txtAOLength = new System.Windows.Forms.TextBox();
			this.btOK = new System.Windows.Forms.Button();
			this.btCancel = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.labStart.Location = new System.Drawing.Point(80, 12);
			this.labStart.Name = "labStart";
			this.labStart.Size = new System.Drawing.Size(100, 22);
			this.labStart.Text = "Start";
			this.labLength.Location = new System.Drawing.Point(190, 12);
			this.labLength.Name = "labLength";
			this.labLength.Size = new System.Drawing.Size(100, 22);
			this.labLength.Text = "Length";
			this.labDO.Location = new System.Drawing.Point(20, 42);
			this.labDO.Name = "labDO";
			this.labDO.Size = new System.Drawing.Size(50, 22);
			this.labDO.Text = "DO";
			this.txtDOStart.Location = new System.Drawing.Point(80, 40);
			this.txtDOStart.Name = "txtDOStart";
			this.txtDOStart.Size = new System.Drawing.Size(100, 26);
			this.txtDOStart.TabIndex = 0;
			this.txtDOLength.Location = new System.Drawing.Point(190, 40);
			this.txtDOLength.Name = "txtDOLength";
			this.txtDOLength.Size = new System.Drawing.Size(100, 26);
			this.txtDOLength.TabIndex = 1;
			this.labDI.Location = new System.Drawing.Point(20, 76);
			this.labDI.Name = "labDI";
			this.labDI.Size = new System.Drawing.Size(50, 22);
			this.labDI.Text = "DI";
			this.txtDIStart.Location = new System.Drawing.Point(80, 74);
			this.txtDIStart.Name = "txtDIStart";
			this.txtDIStart.Size = new System.Drawing.Size(100, 26);
			this.txtDIStart.TabIndex = 2;
			this.txtDILength.Location = new System.Drawing.Point(190, 74);
			this.txtDILength.Name = "txtDILength";
			this.txtDILength.Size = new System.Drawing.Size(100, 26);
			this.txtDILength.TabIndex = 3;
			this.labAI.Location = new System.Drawing.Point(20, 110);
			this.labAI.Name = "labAI";
			this.labAI.Size = new System.Drawing.Size(50, 22);
			this.labAI.Text = "AI";
			this.txtAIStart.Location = new System.Drawing.Point(80, 108);
			this.txtAIStart.Name = "txtAIStart";
			this.txtAIStart.Size = new System.Drawing.Size(100, 26);
			this.txtAIStart.TabIndex = 4;
			this.txtAILength.Location = new System.Drawing.Point(190, 108);
			this.txtAILength.Name = "txtAILength";
			this.txtAILength.Size = new System.Drawing.Size(100, 26);
			this.txtAILength.TabIndex = 5;
			this.labAO.Location = new System.Drawing.Point(20, 144);
			this.labAO.Name = "labAO";
			this.labAO.Size = new System.Drawing.Size(50, 22);
			this.labAO.Text = "AO";
			this.txtAOStart.Location = new System.Drawing.Point(80, 142);
			this.txtAOStart.Name = "txtAOStart";
			this.txtAOStart.Size = new System.Drawing.Size(100, 26);
			this.txtAOStart.TabIndex = 6;
			this.txtAOLength.Location = new System.Drawing.Point(190, 142);
			this.txtAOLength.Name = "txtAOLength";
			this.txtAOLength.Size = new System.Drawing.Size(100, 26);
			this.txtAOLength.TabIndex = 7;
			this.btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btOK.Location = new System.Drawing.Point(80, 186);
			this.btOK.Name = "btOK";
			this.btOK.Size = new System.Drawing.Size(100, 36);
			this.btOK.TabIndex = 8;
			this.btOK.Text = "OK";
			this.btOK.UseVisualStyleBackColor = true;
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btCancel.Location = new System.Drawing.Point(190, 186);
			this.btCancel.Name = "btCancel";
			this.btCancel.Size = new System.Drawing.Size(100, 36);
			this.btCancel.TabIndex = 9;
			this.btCancel.Text = "Cancel";
			this.btCancel.UseVisualStyleBackColor = true;
			base.AcceptButton = this.btOK;
			base.CancelButton = this.btCancel;
			base.ClientSize = new System.Drawing.Size(310, 236);
			base.Controls.Add(this.labDO);
			base.Controls.Add(this.txtDOStart);
			base.Controls.Add(this.txtDOLength);
			base.Controls.Add(this.labDI);
			base.Controls.Add(this.txtDIStart);
			base.Controls.Add(this.txtDILength);
			base.Controls.Add(this.labAI);
			base.Controls.Add(this.txtAIStart);
			base.Controls.Add(this.txtAILength);
			base.Controls.Add(this.labAO);
			base.Controls.Add(this.txtAOStart);
			base.Controls.Add(this.txtAOLength);
			base.Controls.Add(this.labStart);
			base.Controls.Add(this.labLength);
			base.Controls.Add(this.btOK);
			base.Controls.Add(this.btCancel);
			base.Font = new System.Drawing.Font("Arial", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			base.Name = "SetRegister";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add Register";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
