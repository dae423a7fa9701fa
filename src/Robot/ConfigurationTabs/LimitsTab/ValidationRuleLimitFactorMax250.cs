/*
 * Limit factor validation rule whose upper bound is overridden to 250; all other checks come from
 * ValidationRuleLimitFactor.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    public class ValidationRuleLimitFactorMax250 : ValidationRuleLimitFactor
    {
        protected override double MaxLimitVal { get; } = 250;
    }
}
