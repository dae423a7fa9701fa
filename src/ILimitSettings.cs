/*
 * Declares the robot's motion limits as read-write values: an overall speed limit, then speed,
 * acceleration and jerk maxima for movement, repositioning and jogging, each in a plain and a PTP
 * variant. It adds the emergency stop factor, per-axis reduced speeds and the orientation and
 * reposition modes. ToGVLCode turns the settings into global variable list text, and the library
 * version can only be read.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The robot's speed, acceleration and jerk limits.
    /// </summary>
    public interface ILimitSettings
    {
        double LimitSpeed { get; set; }
        double MovementMaxSpeed { get; set; }
        double MovementMaxSpeedPTP { get; set; }
        double MovementMaxAcceleration { get; set; }
        double MovementMaxAccelerationPTP { get; set; }
        double MovementMaxJerk { get; set; }
        double MovementMaxJerkPTP { get; set; }
        double RepositioningMaxSpeed { get; set; }
        double RepositioningMaxSpeedPTP { get; set; }
        double RepositioningMaxAcceleration { get; set; }
        double RepositioningMaxAccelerationPTP { get; set; }
        double RepositioningMaxJerk { get; set; }
        double RepositioningMaxJerkPTP { get; set; }
        double JoggingMaxSpeed { get; set; }
        double JoggingMaxSpeedPTP { get; set; }
        double JoggingMaxAcceleration { get; set; }
        double JoggingMaxAccelerationPTP { get; set; }
        double JoggingMaxJerk { get; set; }
        double JoggingMaxJerkPTP { get; set; }
        int EmergencyStopFactor { get; set; }
        List<IReducedAxisSpeedSettings> ReducedAxisSpeed { get; set; }
        string OrientationMode { get; set; }
        string RepositionMode { get; set; }
        Version ZalleviaRobotics3Version { get; }

        string ToGVLCode();
    }
}
