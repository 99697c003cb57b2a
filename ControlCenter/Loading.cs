/*
 * Shows a borderless splash form with a loading caption above a version line, which Load fills
 * from the executing assembly's version followed by App.VersionDate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ControlCenter {
	/// <summary>
	/// Summary description for Loading.
	/// </summary>
	public class Loading : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labLoading;
		private System.Windows.Forms.Label labVersion;
		
		#region Constructor
		#region Loading
		public Loading() {
			// Nothing is ever added to components here, so Dispose skips it and leaves cleanup to
			// the base form.
			components = null;
			InitializeComponent();
		}
		#endregion
		#endregion Constructor
		
		#region Method
		#region Loading_Load
		private void Loading_Load(object sender, System.EventArgs e) {
			labVersion.Text = "Ver. " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + "　" + App.VersionDate;
		}
		#endregion // Loading_Load
		
		#region Dispose
		protected override void Dispose( bool disposing ) {
			// Components are released only on an explicit Dispose, not during finalization.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion // Dispose
		#endregion Method
		
		#region Windows 窗體設計工具產生的程式碼
		/// <summary>
		/// 此為設計工具支援所必須的方法 - 請勿使用程式碼編輯器
		/// 修改這個方法的內容.
		/// </summary>
		private void InitializeComponent() {
			this.labLoading = new System.Windows.Forms.Label();
			this.labVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labLoading
			// 
			this.labLoading.Dock = System.Windows.Forms.DockStyle.Top;
			this.labLoading.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular);
			this.labLoading.Location = new System.Drawing.Point(0, 0);
			this.labLoading.Name = "labLoading";
			this.labLoading.Size = new System.Drawing.Size(189, 24);
			this.labLoading.Text = "Loading....";
			this.labLoading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// labVersion
			// 
			this.labVersion.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular);
			this.labVersion.Location = new System.Drawing.Point(0, 24);
			this.labVersion.Name = "labVersion";
			this.labVersion.Size = new System.Drawing.Size(189, 66);
			this.labVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Loading
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(189, 90);
			this.ControlBox = false;
			this.Controls.Add(this.labVersion);
			this.Controls.Add(this.labLoading);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Loading";
			this.Text = "Loading";
			this.Load += new System.EventHandler(this.Loading_Load);
			this.ResumeLayout(false);
			
		}
		#endregion Windows 窗體設計工具產生的程式碼
	}
}
