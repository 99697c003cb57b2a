using System;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Runs a form's menu handler while answering the file dialog it opens, as a user would.</summary>
    public static class FileDialogs
    {
        public static void Click(Form form, string handler, string answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open == form || !open.Visible) continue;
                    Button ok = null;
                    foreach (Control c in open.Controls)
                    {
                        var combo = c as ComboBox;
                        if (combo != null && combo.DropDownStyle != ComboBoxStyle.DropDownList) combo.Text = answer;
                        if (c is Button && (c.Text == "Open" || c.Text == "Save")) ok = (Button)c;
                    }
                    timer.Stop();
                    ok.PerformClick();
                    return;
                }
            };
            timer.Start();
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            timer.Dispose();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
