using System.Globalization;
using System.Windows.Controls;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.ValidationRules
{
    /// <summary>
    /// Validates if the value can be parsed as a double.
    /// </summary>
    public class ValidationRuleDoubleOnly : Robot.ConfigurationTabs.ValidationRuleBase
    {
        /// <summary>
        /// Performs validation checks on a value.
        /// <para>Returns ValidationResult.ValidResult if the value can be parsed as a double.</para>
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;
            // Parsing uses the invariant culture whatever culture is passed, so "1.5" is accepted
            // and "1,5" is not.
            if (double.TryParse(value as string, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedValue) == false)
            {
                // parsedValue is always 0 here, because TryParse sets its output to 0 when it
                // fails.
                result = new ValidationResult(false, Resources.Resources.SingleAxisTab_Label + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value?.ToString() + " " + Resources.Resources.ParsedValue + ": " + parsedValue.ToString());
            }
            return result;
        }
    }
}
