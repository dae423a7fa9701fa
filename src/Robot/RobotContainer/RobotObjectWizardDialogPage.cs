using System.Windows.Forms;

namespace Zallevia.Robotics.Robot.RobotContainer
{
    /// <summary>
    /// Wizard page of the robot container: the robot name label and the text box that holds the
    /// new object's name.
    /// </summary>
    public class RobotObjectWizardDialogPage : UserControl
    {
        private readonly TextBox _nameTextBox;

        public RobotObjectWizardDialogPage()
        {
            _nameTextBox = new TextBox { Name = "nameTextBox", Dock = DockStyle.Top };
            var nameLabel = new Label { Text = Resources.Resources.WizardRobotNameLabel, Dock = DockStyle.Top, AutoSize = true };
            Controls.Add(_nameTextBox);
            Controls.Add(nameLabel);
            Height = nameLabel.PreferredHeight + _nameTextBox.Height;
        }

        public Control NameEditControl => _nameTextBox;
    }
}
