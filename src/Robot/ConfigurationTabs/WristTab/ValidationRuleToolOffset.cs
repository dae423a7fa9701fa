/*
 * Validates the text entered for a tool offset. The text must be present, must parse as an
 * invariant-culture floating-point number and must not be negative. The first check that fails
 * decides the localized message, and zero is accepted.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.WristTab
{
    public class ValidationRuleToolOffset : ValidationRuleBase
    {
        /// <summary>
        /// Inclusive lower bound: only values below it are refused.
        /// </summary>
        private const double MIN_OFFSET_VAL = 0;

        /// <summary>
        /// Examples: "2.5" and "0" pass; "1e3" parses to 1000 and passes; "-0.5" fails the minimum
        /// check. "abc" fails the number check, and its message shows a parsed value of 0 because
        /// TryParse sets its output to 0 when parsing fails.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = ValidationResult.ValidResult;

            var stringValue = value as string;
            var style = NumberStyles.Float;
            // Invariant culture with NumberStyles.Float allows no group separator, so "1,5" and
            // "1,000.5" are refused.
            var isNumber = double.TryParse(stringValue ?? "", style, CultureInfo.InvariantCulture, out double parsedValue);

            if (String.IsNullOrEmpty((string)value))
            {
                result = new ValidationResult(false, $"{Resources.Resources.ToolOffsetLabel} : {Resources.Resources.ValidationResult_StringNullOrEmpty_Message} {Resources.Resources.CurrentValue}: {Resources.Resources.Empty}.");
            }
            else if (!isNumber)
            {
                result = new ValidationResult(false, $"{Resources.Resources.ToolOffsetLabel} : {Resources.Resources.ValidationResult_InvalidCharacters_Message} {Resources.Resources.CurrentValue}: {(value)} {Resources.Resources.ParsedValue}: {parsedValue}");
            }
            else
            {
                if (parsedValue < MIN_OFFSET_VAL)
                    result = new ValidationResult(false, $"{Resources.Resources.ToolOffsetLabel} : {Resources.Resources.ValidationRule_SmallerThanMinOffsetVal_Message}{MIN_OFFSET_VAL}. {Resources.Resources.CurrentValue}: {value}.");
            }
            return result;
        }
    }
}
