/*
 * Validates text typed into a base rotation field. The input must be non-empty, contain no comma,
 * parse as a number under the invariant culture, and lie between -360 and 360 inclusive. Each
 * failure returns a localized message naming the base tab and the rejected text; success returns
 * ValidationResult.ValidResult.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab
{
    public class ValidationRuleBaseDegree : ValidationRuleBase
    {
        /// <summary>
        /// Bounds are inclusive: 360 and -360 pass, while 360.01 fails.
        /// </summary>
        private const double MIN_BASE_DEGREE_VAL = -360.0;
        private const double MAX_BASE_DEGREE_VAL = 360.0;
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value as string;
            ValidationResult validationResult = ValidationResult.ValidResult;

            // A non-string value also ends up here, since the as-cast yields null.
            if (string.IsNullOrEmpty(stringValue))
            {
                return new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_StringNullOrEmpty_Message + " " + Resources.Resources.CurrentValue + ": " + Resources.Resources.Empty + ".");
            }
            // Commas are rejected before parsing, so "12,5" fails as an invalid character rather
            // than being read in any culture.
            if (stringValue.Contains(",")) 
            {
                return new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.ValidationResult_InvalidCharacter_Message + "','" + Resources.Resources.CurrentValue + ": " + value + ".");
            }
            bool isNumber = false;
            double parsedValue = 0;
            // Text with a dot is parsed with Float style, which allows decimals and exponents.
            // Text without one is parsed with Integer style, which allows only a sign and
            // surrounding whitespace. So "1e3" fails, while "1.0e3" parses to 1000 and then fails
            // the range check.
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
                validationResult = new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value + ".");
            }
            else if (parsedValue < MIN_BASE_DEGREE_VAL || parsedValue > MAX_BASE_DEGREE_VAL)
            {
                validationResult = new ValidationResult(false, Resources.Resources.BaseTabLabel + " : " + Resources.Resources.ValidationResult_ValueOutOfRange_Message + "[" + MIN_BASE_DEGREE_VAL.ToString() + ", " + MAX_BASE_DEGREE_VAL.ToString() + "]. " + Resources.Resources.CurrentValue + ": " + value + ".");
            }
            return validationResult;
        }
    }
}
