/*
 * Validates limit text for WPF input: a value passes only if it is a non-empty string that parses
 * with invariant culture as a number of at least zero. Checks run in order: empty, then
 * unparseable, then below minimum.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
	public class ValidationRuleLimit : ValidationRuleBase
	{
		private const double MIN_LIMIT_VAL = 0.0;

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			ValidationResult result = ValidationResult.ValidResult;
			string s = value as string;
			// Number style allows a sign and thousands separators but no exponent, so "1,000"
			// parses as 1000 and "1e3" is rejected.
			NumberStyles style = NumberStyles.Number;
			double parsedValue;
			// Parsing runs before the empty check. When parsing fails, parsedValue is 0, so the
			// invalid-characters message reports 0 as the parsed value.
			bool isNumber = double.TryParse(s ?? "", style, CultureInfo.InvariantCulture, out parsedValue);
			if (string.IsNullOrEmpty(s))
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_StringNullOrEmpty_Message + " " + Resources.Resources.CurrentValue + ": " + Resources.Resources.Empty + ".");
			}
			else if (!isNumber)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value + " " + Resources.Resources.ParsedValue + ": " + parsedValue);
			}
			else if (parsedValue < MIN_LIMIT_VAL)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationRule_SmallerThanMinOffsetVal_Message + MIN_LIMIT_VAL.ToString() + ". " + Resources.Resources.CurrentValue + ": " + value + ".");
			}
			return result;
		}
	}
}
