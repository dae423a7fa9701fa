// Stand-in for CODESYS (the host program): answers modal dialogs that the plug-in opens, with their default button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CoDeSysHost
{
    /// <summary>
    /// Polls Application.OpenForms with a WinForms timer (its ticks also run inside the modal loop of a dialog shown on
    /// the same thread), reports each modal dialog's caption and text and presses its default button.
    /// </summary>
    public sealed class DialogAnswerer : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> _answered = new HashSet<Form>();

        public DialogAnswerer()
        {
            _timer.Tick += (s, e) => AnswerOpenDialogs();
            _timer.Start();
        }

        /// <summary>Caption and text of each dialog answered.</summary>
        public event Action<string, string> Answered;

        /// <summary>Forms that are never answered (the main window).</summary>
        public Form Ignore { get; set; }

        public void AnswerOpenDialogs()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form == Ignore || !form.Visible || !form.Modal || _answered.Contains(form)) continue;
                _answered.Add(form);
                form.FormClosed += (s, e) => _answered.Remove(form);
                Answered?.Invoke(form.Text, TextOf(form));
                if (form.InvokeRequired) form.BeginInvoke(new Action(() => Press(form)));
                else Press(form);
            }
        }

        private static void Press(Form form)
        {
            var button = DefaultButton(form);
            if (button != null)
            {
                if (button.DialogResult != DialogResult.None) form.DialogResult = button.DialogResult;
                button.PerformClick();
            }
            if (form.Visible)
            {
                if (form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.OK;
                form.Close();
            }
        }

        /// <summary>A message box keeps its text in a field (Mono's MessageBoxForm); other dialogs show it in labels.</summary>
        private static string TextOf(Form form)
        {
            if (Field(form, "msgbox_text") is string text) return text;
            return string.Join(" ", Descendants(form).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        private static IButtonControl DefaultButton(Form form)
        {
            if (Field(form, "buttons") is Button[] buttons && buttons.Length > 0)
            {
                var index = Field(form, "msgbox_default") is MessageBoxDefaultButton d ? (int)d >> 8 : 0;
                return buttons.Where(b => b != null).Skip(index).FirstOrDefault() ?? buttons.FirstOrDefault(b => b != null);
            }
            return form.AcceptButton ?? form.CancelButton;
        }

        private static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(o);
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
