using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Globalization;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.ValidationRules
{
    /// <summary>
    /// Validates if the value is a valid CoDeSys time (eg. T#2s555ms).
    /// </summary>
    public class ValidationRuleIsCodesysTime : Robot.ConfigurationTabs.ValidationRuleBase
    {
        /// <summary>
        /// Regular expression used to validate codesys times.
        /// [opt/reqd]	literal
        ///	1			T# or t#
        ///	0,1			#D or #d
        ///	0,1			#H or #h
        ///	0,1			#M or #m
        ///	0,1			#S or #s
        ///	0,1			#MS, #ms, #Ms or #mS
        ///	
        /// The time must have at least one of the format codes following T# for example, t#5ms
        ///	Composite time values are allowed. For example, T#1m2s
        /// </summary>
        public const string CODESYS_TIME_REGEX = @"^(T#|t#)(?=[0-9])([0-9]+(D|d))?([0-9]+(H|h))?([0-9]+(M|m))?([0-9]+(S|s))?([0-9]+(MS|ms|Ms|mS))?$";

        /// <summary>
        /// Performs validation checks on a value.
        /// <para>Returns ValidationResult.ValidResult if the value is a valid CoDeSys time (eg. T#2s555ms).</para>
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			ValidationResult result = ValidationResult.ValidResult;
            string theValue = value as string;
            // A null value, from non-string input, makes IsMatch throw ArgumentNullException
            // rather than return a validation error.
            Regex re = new Regex(CODESYS_TIME_REGEX);
            if(re.IsMatch(theValue) == false)
            {
                result = new ValidationResult(false, Resources.Resources.SingleAxisTab_Label + " : " + Resources.Resources.ValidationResult_InvalidTime_Message + " " + Resources.Resources.CurrentValue + ": " + value?.ToString() + ".");
            }
			return result;
		}
	}
}
