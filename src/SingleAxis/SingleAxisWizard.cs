/*
 * Binds a form of axis settings to public fields through validation events. On Validating, each
 * value box is parsed as either a CODESYS time or an invariant-culture number. An accepted entry
 * is copied into its field; a rejected one cancels the event, which keeps focus, and shows the
 * ErrorProvider icon. The name box is checked only after it has validated, so a bad name shows an
 * error but never holds focus.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.ValidationRules;

namespace Zallevia.Robotics.SingleAxis
{
    public partial class SingleAxisWizard : UserControl
    {
        /// <summary>
        /// Changes only when CheckName accepts the name box's text; an invalid name leaves the
        /// previous value.
        /// </summary>
        public string SingleAxisObjectName { get; set; } = "SingleAxis";

        /// <summary>
        /// Time values are kept as text in the "T#500MS" form, checked against the CODESYS time
        /// pattern but never parsed here.
        /// </summary>
        public string DelayBreakRelease = "T#500MS";
        /// <summary>
        /// Each field keeps its default until Value_Validating accepts text from the matching box;
        /// the homing numbers start at 0.
        /// </summary>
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
            // Cleared before components is disposed, since the ErrorProvider was created in that
            // container.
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

        /// <summary>
        /// Reads a value box into its value; a time that does not match the CODESYS time pattern or
        /// a number that does not parse (invariant culture) keeps the last value and the focus.
        /// </summary>
        private void Value_Validating(object sender, CancelEventArgs e)
        {
            var box = (TextBox)sender;
            // Parsed up front for every box; NumberStyles.Float takes a sign, decimals and
            // exponents ("1e3" gives 1000) but no thousands separators, so "1,5" fails.
            bool isNumber = double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            bool isTime = box == DelayBreakReleaseTextBox || box == TimeoutPowerOnTextBox || box == HomingTimeoutTextBox;
            // Time boxes are only matched against the pattern and stored as text; their number
            // parse result is ignored.
            if (isTime && !Regex.IsMatch(box.Text, ValidationRuleIsCodesysTime.CODESYS_TIME_REGEX))
            {
                e.Cancel = true;
            }
            else if (box == DelayBreakReleaseTextBox)
            {
                DelayBreakRelease = box.Text;
            }
            else if (box == TimeoutPowerOnTextBox)
            {
                TimeoutPowerOn = box.Text;
            }
            else if (box == HomingTimeoutTextBox)
            {
                HomingTimeout = box.Text;
            }
            else if (!isNumber || (box == HomingMethodTextBox && value != (int)value))
            {
                // Reached for a non-time box that is not a number, or for a fractional homing
                // method: "2.5" gives 2.5 against (int) 2, so it is rejected, while "2" is stored
                // as 2.
                e.Cancel = true;
            }
            else if (box == ProgramStopFactorTextBox)
            {
                ProgramStopFactor = value;
            }
            else if (box == HomingMethodTextBox)
            {
                HomingMethod = (int)value;
            }
            else if (box == HomingOffsetTextBox)
            {
                HomingOffset = value;
            }
            else if (box == HomingVelocitySwitchTextBox)
            {
                HomingVelocitySwitch = value;
            }
            else if (box == HomingVelocityZeroTextBox)
            {
                HomingVelocityZero = value;
            }
            else
            {
                // The one box wired to this handler that is left at this point is
                // HomingAccelerationTextBox.
                HomingAcceleration = value;
            }
            // An empty string clears the icon; a rejected time gets the time message, and any
            // other rejected value gets the shared value message.
            ErrorProvider.SetError(box, !e.Cancel ? "" : isTime ? Resources.Resources.ValidationResult_InvalidTime_Message : Resources.Resources.Error_ConveyorValue);
        }

        private void CheckName(CancelEventArgs e = null)
        {
            if (!Common.IsValidName(AxisNameTextBox?.Text, out var error))
            {
                // The helper's error text is appended after the name message.
                ErrorProvider.SetError(AxisNameTextBox, Resources.Resources.Error_SingleAxisName + " " + error);
            }
            else
            {
                SingleAxisObjectName = AxisNameTextBox.Text;
                ErrorProvider.SetError(AxisNameTextBox, "");
            }
        }
    }
}
