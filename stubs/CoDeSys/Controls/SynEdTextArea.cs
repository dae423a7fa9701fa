// Stand-in for CODESYS: the text area of the SynEdControl text editor (a plain rich text box that lets its editor see command keys first).
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls
{
    public class SynEdTextArea : RichTextBox
    {
        internal System.Func<Keys, bool> CommandKeyHandler;
        internal System.Action FormatReset;

        public SynEdTextArea()
        {
            Multiline = true;
            WordWrap = false;
            AcceptsTab = true;
            HideSelection = false;
            DetectUrls = false;
            ScrollBars = RichTextBoxScrollBars.Both;
            Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9.75f);
        }

        // Mono re-formats all text with Font/ForeColor after raising HandleCreated (or on a colour change): colour it again.
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            FormatReset?.Invoke();
        }

        protected override void OnForeColorChanged(System.EventArgs e)
        {
            base.OnForeColorChanged(e);
            FormatReset?.Invoke();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (CommandKeyHandler != null && CommandKeyHandler(keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
