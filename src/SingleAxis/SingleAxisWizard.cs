using System.ComponentModel;
using System.Windows.Forms;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.SingleAxis
{
    public partial class SingleAxisWizard : UserControl
    {
        /// <summary>
        /// Updated only when the name passes Common.IsValidName, so an invalid entry leaves the
        /// last accepted name in place.
        /// </summary>
        public string SingleAxisObjectName { get; set; } = "SingleAxis";

        /// <summary>
        /// Time values are kept as text in the "T#500MS" form and are never parsed here.
        /// </summary>
        public string DelayBreakRelease = "T#500MS";
        public string TimeoutPowerOn = "T#10S";
        public double ProgramStopFactor = 70.0;
        public int HomingMethod;
        public double HomingOffset;
        public string HomingTimeout = "T#20S";
        public double HomingVelocitySwitch;
        public double HomingVelocityZero;
        public double HomingAcceleration;

        public SingleAxisWizard()
        {
            InitializeComponent();
            ErrorProvider?.Clear();
        }

        public Control NameControl => AxisNameTextBox;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            ErrorProvider.Clear();
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void NameValue_Validated(object sender, System.EventArgs e)
        {
            CheckName();
        }

        private void CheckName(CancelEventArgs e = null)
        {
            // On failure the error icon is set, but it is not cleared again here when a later
            // entry is valid.
            if (!Common.IsValidName(AxisNameTextBox?.Text, out var error))
            {
                ErrorProvider.SetError(AxisNameTextBox, Resources.Resources.Error_SingleAxisName + " " + error);
            }
            else
            {
                // Assigned only on success, so SingleAxisObjectName never takes an invalid name.
                SingleAxisObjectName = AxisNameTextBox.Text;
            }
        }
    }
}
