/*
 * Validates a limit factor entered as text: it must be a non-empty string that parses with
 * invariant culture to a value inside an inclusive range. The range is 0 to 100 unless a subclass
 * overrides the bounds. Failures are checked in order: empty, then unparseable, then out of range.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
	public class ValidationRuleLimitFactor : ValidationRuleBase
	{
		/// <summary>
		/// The bounds are virtual so derived rules can reuse this check with another range; the
		/// out-of-range message reads both.
		/// </summary>
		protected virtual double MinLimitVal
		{
			get
			{
				return 0.0;
			}
		}

		protected virtual double MaxLimitVal
		{
			get
			{
				return 100.0;
			}
		}

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			ValidationResult result = ValidationResult.ValidResult;
			string str = value as string;
			string s = (value as string) ?? "";
			double parsedValue;
			// Float style allows an exponent but no thousands separator: "1e2" gives 100 and
			// passes, while "1,000" fails as invalid characters.
			bool isNumber = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedValue);
			if (string.IsNullOrEmpty(str))
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_StringNullOrEmpty_Message + " " + Resources.Resources.CurrentValue + ": " + Resources.Resources.Empty + ".");
			}
			else if (!isNumber)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_InvalidCharacters_Message + " " + Resources.Resources.CurrentValue + ": " + value + " " + Resources.Resources.ParsedValue + ": " + parsedValue);
			}
			else if (parsedValue < MinLimitVal || parsedValue > MaxLimitVal)
			{
				result = new ValidationResult(false, Resources.Resources.LimitsTabLabel + " : " + Resources.Resources.ValidationResult_ValueOutOfRange_Message + "[" + MinLimitVal + ", " + MaxLimitVal + "]. " + Resources.Resources.CurrentValue + ": " + value + ".");
			}
			return result;
		}
	}
}
