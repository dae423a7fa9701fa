using System.Globalization;
using System.Windows.Controls;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.ValidationRules
{
    /// <summary>
    /// Validates if the value can be parsed as a int.
    /// </summary>
    public class ValidationRuleIntOnly : Robot.ConfigurationTabs.ValidationRuleBase
    {
        /// <summary>
        /// Performs validation checks on a value.
        /// <para>Returns ValidationResult.ValidResult if the value can be parsed as a int.</para>
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;
            // NumberStyles.Integer allows sign and surrounding spaces only, so "12" and " -3 "
            // pass but "1.0" and "1,000" fail.
            if (int.TryParse(value as string, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedValue) == false)
            {
                // parsedValue is always 0 here; out-of-range input such as "3000000000" also
                // fails.
                result = new ValidationResult(false, Resources.Resources.SingleAxisEditorName + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value?.ToString() + " " + Resources.Resources.ParsedValue + ": " + parsedValue.ToString());
            }
            return result;
        }
    }
}
