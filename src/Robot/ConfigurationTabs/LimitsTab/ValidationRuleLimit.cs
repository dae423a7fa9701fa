using System.Globalization;
using System.Windows.Controls;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
	/// <summary>
	/// Accepts a limit only as a non-negative number; there is no upper bound.
	/// </summary>
	public class ValidationRuleLimit : ValidationRuleBase
	{
		private const double MIN_LIMIT_VAL = 0.0;

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			ValidationResult result = ValidationResult.ValidResult;
			string s = value as string;
			// NumberStyles.Number allows thousands separators, so "1,000" parses as 1000, but it
			// rejects exponents such as "1e3".
			NumberStyles style = NumberStyles.Number;
			double result2;
			bool flag = double.TryParse(s ?? "", style, CultureInfo.InvariantCulture, out result2);
			if (string.IsNullOrEmpty(s))
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_StringNullOrEmpty_Message + " " + Resources.Resources.CurrentValue + ": " + Resources.Resources.Empty + ".");
			}
			else if (!flag)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value + " " + Resources.Resources.ParsedValue + ": " + result2);
			}
			else if (result2 < 0.0)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationRule_SmallerThanMinOffsetVal_Message + 0.0.ToString() + ". " + Resources.Resources.CurrentValue + ": " + value + ".");
			}
			return result;
		}
	}
}
