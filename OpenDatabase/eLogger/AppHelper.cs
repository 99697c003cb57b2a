/*
 * Builds small modal input dialogs entirely in code and also returns the folder of the running
 * assembly. Each dialog follows the same pattern: a label, one input control, and OK and Cancel
 * buttons whose DialogResult closes the form. The entered value is read after ShowDialog returns
 * and before the form is disposed in finally. The text dialog returns null on cancel, while both
 * picker dialogs return the caller's default.
 */
namespace eLogger {
	using System;
	using System.Data.SqlServerCe;
	using System.IO;
	using System.Windows.Forms;
	
	internal class AppHelper {
		public static string GetAppFolder() {
			string tmpPath;
			
			// CodeBase is the assembly location as a URI; the directory of its local path is kept.
			tmpPath = System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
			
			// The trailing backslash lets callers append a file name directly.
			tmpPath += "\\";
			
			return tmpPath;
		}
		
		/// <summary>
		/// Returns the edited text on OK, and null on Cancel or when the window is closed, so
		/// callers can tell a cancel from an empty entry.
		/// </summary>
		public static string InputBox(string Caption, string Hint, string Default) {
			Form frm=new Form();
			frm.MinimizeBox=false;
			frm.MaximizeBox=false;
			frm.Width = 220;
			frm.Height = 150;
			frm.Text = Caption;
			Label lab = new Label();
			lab.Text = Hint;
			lab.Left = 10;
			lab.Top = 20;
			lab.Width = 200;
			lab.Parent = frm;
			TextBox box = new TextBox();
			box.Left = 30;
			box.Top = 45;
			box.Width = 160;
			box.Parent = frm;
			box.Text = Default;
			// Selecting the default text lets typing replace it.
			box.SelectAll();
			
			Button btnOk = new Button();
			btnOk.Left = 30;
			btnOk.Top = 80;
			btnOk.Parent = frm;
			btnOk.Text = "OK";
			// A button with a DialogResult closes the modal form with that result, so no click
			// handler is needed.
			btnOk.DialogResult = DialogResult.OK;
			
			Button btnCancel = new Button();
			btnCancel.Left = 120;
			btnCancel.Top = 80;
			btnCancel.Parent = frm;
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			
			try{
			if(frm.ShowDialog() == DialogResult.OK) {
				return box.Text;
			} else {
				return null;
			}
			}finally{
				// ShowDialog does not dispose the form on close, so it is disposed here after the
				// value has been read.
				frm.Dispose();
			}
		}

		/// <summary>
		/// Unlike InputBox, a cancel returns Default, so a cancel looks the same as pressing OK
		/// without changes.
		/// </summary>
		public static DateTime InputTimeBox(string Caption, string Hint, DateTime Default) {
			Form frm=new Form();
			frm.MinimizeBox=false;
			frm.MaximizeBox=false;
			frm.Width = 260;
			frm.Height = 150;
			frm.Text = Caption;
			Label lab = new Label();
			lab.Text = Hint;
			lab.Left = 10;
			lab.Top = 20;
			lab.Width = 240;
			lab.Parent = frm;

			DateTimePicker box = new DateTimePicker();
			box.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			box.Left = 30;
			box.Top = 45;
			box.Width = 160;
			box.Height = 22;
			box.Parent = frm;
 			// Spin buttons replace the dropdown calendar, and only hours, minutes and seconds are
 			// editable, so the date part of the result comes from Default.
 			box.ShowUpDown = true;
 			box.CustomFormat = "HH:mm:ss";
 			box.Value = Default;
			
			Button btnOk = new Button();
			btnOk.Left = 30;
			btnOk.Top = 80;
			btnOk.Parent = frm;
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			
			Button btnCancel = new Button();
			btnCancel.Left = 120;
			btnCancel.Top = 80;
			btnCancel.Parent = frm;
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			
			try{
				if(frm.ShowDialog() == DialogResult.OK) {
					return box.Value;
				} else {
					return Default;
				}
			}finally{
				frm.Dispose();
			}
		}

		
		/// <summary>
		/// Works like InputTimeBox, but the date is editable too.
		/// </summary>
		public static DateTime InputDateTimeBox(string Caption, string Hint, DateTime Default) {
			Form frm=new Form();
			frm.MinimizeBox=false;
			frm.MaximizeBox=false;
			frm.Height = 150;
			frm.Width = 260;
			frm.Text = Caption;
			Label lab = new Label();
			lab.Text = Hint;
			lab.Left = 10;
			lab.Top = 20;
			lab.Width = 240;
			lab.Parent = frm;

			DateTimePicker box = new DateTimePicker();
			box.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			box.Left = 30;
			box.Top = 45;
			// Wider than InputTimeBox's picker to fit the longer date and time format.
			box.Width = 210;
			box.Height = 22;
			box.Parent = frm;
 			box.ShowUpDown = true;
 			box.CustomFormat = "yyyy-MM-dd HH:mm:ss";
 			box.Value = Default;
			
			Button btnOk = new Button();
			btnOk.Left = 30;
			btnOk.Top = 80;
			btnOk.Parent = frm;
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			
			Button btnCancel = new Button();
			btnCancel.Left = 120;
			btnCancel.Top = 80;
			btnCancel.Parent = frm;
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			
			try{
				if(frm.ShowDialog() == DialogResult.OK) {
					return box.Value;
				} else {
					return Default;
				}
			}finally{
				frm.Dispose();
			}
		}
		
	}
}
