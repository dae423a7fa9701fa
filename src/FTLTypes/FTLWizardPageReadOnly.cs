/*
 * Fixes the FTL wizard page's name box to the FTLTypes default and makes it read-only, so the name
 * cannot be edited in the wizard.
 */
using System.Windows.Forms;
using Zallevia.Robotics.FTLWizard;

namespace Zallevia.Robotics.FTLTypes
{
    public class FTLWizardPageReadOnly : FTLWizardPage
    {
        public Control NameControl => textBoxName;

        public FTLWizardPageReadOnly()
        {
            if (NameControl is TextBox tbxName)
            {
                tbxName.Text = FTLTypesObject.DefaultName;
                tbxName.ReadOnly = true;
            }
        }
    }
}
