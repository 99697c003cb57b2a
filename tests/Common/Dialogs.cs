using System;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Runs a form's handlers and answers the dialogs they open, as a user would.</summary>
    public static class Dialogs
    {
        /// <summary>Runs the handler; the first dialog it opens is given to answer, then closed if still open.</summary>
        public static void Click(Form form, string handler, Action<Form> answer)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open == form || !open.Visible || !open.Modal) continue;
                    timer.Stop();
                    answer(open);
                    return;
                }
            };
            timer.Start();
            try { Click(form, handler); }
            finally { timer.Dispose(); }
        }

        /// <summary>Runs the handler with a file dialog answered with this path.</summary>
        public static void Click(Form form, string handler, string path)
        {
            Click(form, handler, dialog =>
            {
                Button ok = null;
                foreach (Control c in dialog.Controls)
                {
                    var combo = c as ComboBox;
                    if (combo != null && combo.DropDownStyle != ComboBoxStyle.DropDownList) combo.Text = path;
                    if (c is Button && (c.Text == "Open" || c.Text == "Save")) ok = (Button)c;
                }
                ok.PerformClick();
            });
        }

        public static void Click(Form form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>All the text a dialog holds: its caption and its string fields (a message box draws its message).</summary>
        public static string Text(Form dialog)
        {
            var text = new StringBuilder(dialog.Text);
            for (Type t = dialog.GetType(); t != typeof(Form); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(string)) text.Append('|').Append(f.GetValue(dialog));
            return text.ToString();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
