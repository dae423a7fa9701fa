/*
 * Declares a single axis object's name, its read-only axis reference and its power, stop and
 * homing settings, with delays and timeouts held as strings, the homing method as an integer and
 * the other values as doubles.
 */
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// A single axis of the robot system with its homing settings.
    /// </summary>
    public interface ISingleAxisObject : IObject
    {
        string SingleAxisObjectName { get; set; }

        string SelectedAxisReference { get; }

        string DelayBreakRelease { get; set; }

        string TimeoutPowerOn { get; set; }

        double ProgramStopFactor { get; set; }

        string HomingTimeout { get; set; }

        int HomingMethod { get; set; }

        double HomingOffset { get; set; }

        double HomingVelocitySwitch { get; set; }

        double HomingVelocityZero { get; set; }

        double HomingAcceleration { get; set; }
    }
}
