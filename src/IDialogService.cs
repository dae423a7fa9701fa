/*
 * Shows a message text and returns a WinForms DialogResult.
 */
using System.Windows.Forms;

namespace Zallevia.Robotics
{
    public interface IDialogService
    {
        DialogResult Show(string messageText);
    }
}
