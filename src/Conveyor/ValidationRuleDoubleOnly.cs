using System.Globalization;
using System.Windows.Controls;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Conveyor
{
    /// <summary>
    /// This class provides validation of the user input for the resolution and duplicationTolerance value.
    /// In this case, letters and whitespaces for example.
    /// </summary>
    public class ValidationRuleDoubleOnly : Robot.ConfigurationTabs.ValidationRuleBase
    {
        /// <summary>
        /// NumberStyles.Float allows sign, exponent and surrounding white space but no thousands
        /// separator, as the wizard does.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;

            if (!double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var doubleResult)
            )
            {
                // doubleResult is 0 after a failed parse, so the message always shows 0 as the
                // parsed value.
                result = new ValidationResult(false,
                    Resources.Resources.ConveyorName_Label + " : " +
                    Resources.Resources.ValidationResult_InvalidCharacters_Message + " " +
                    Resources.Resources.CurrentValue + ": " +
                    value + " " +
                    Resources.Resources.ParsedValue + ": " +
                    doubleResult);
            }

            return result;
        }
    }
}
