/*
 * Limit factor validation rule whose lower bound is overridden to 1; all other checks come from
 * ValidationRuleLimitFactor.
 */
namespace Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab
{
    public class ValidationRuleLimitFactorMin1 : ValidationRuleLimitFactor
    {
        protected override double MinLimitVal { get; } = 1;
    }
}
