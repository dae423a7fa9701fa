/*
 * Validates a base translation field with the same empty, comma and invariant-culture number
 * checks as the degree rule, but without any range limit, so any parsable value such as -5000 or
 * 1.5e6 passes.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    public class ValidationRuleBaseNoMin : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = ValidationResult.ValidResult;
            string stringValue = value as string;
            bool isNumber = false;

            if (string.IsNullOrEmpty(stringValue))
            {
                return new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_StringNullOrEmpty_Message + " " + Resources.Resources.CurrentValue + ": " + Resources.Resources.Empty + ".");
            }
            // A comma is reported as an invalid character before any parsing is tried.
            if (stringValue.Contains(","))
            {
                return new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.ValidationResult_InvalidCharacter_Message+ "','" + Resources.Resources.CurrentValue + ": " + value + ".");
            }

            // Float style applies only when the text contains a dot; "2e3", which has no dot,
            // fails under Integer style.
            double parsedValue;
            if (stringValue.Contains("."))
            {
                isNumber = double.TryParse(stringValue, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out parsedValue);
            }
            else
            {
                isNumber = double.TryParse(stringValue, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out parsedValue);
            }
            if (!isNumber)
            {
                // TryParse leaves parsedValue at 0 on failure, so the parsed value appended here
                // is always 0.
                validationResult = new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value  + ". "+Resources.Resources.ParsedValue+": " +parsedValue.ToString());
            }
            return validationResult;
        }
    }
}
