using System.Windows.Forms;

namespace Zallevia.Robotics.FTLWizard
{
    /// <summary>
    /// Wizard page of the FTL objects: a single text box that holds the new object's name.
    /// </summary>
    public class FTLWizardPage : UserControl
    {
        protected TextBox textBoxName;

        public FTLWizardPage()
        {
            textBoxName = new TextBox { Name = "textBoxName", Dock = DockStyle.Top };
            Controls.Add(textBoxName);
            Height = textBoxName.Height;
        }

        public Control NameControl => textBoxName;
    }
}
