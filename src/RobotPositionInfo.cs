namespace Zallevia.Robotics
{
    /// <summary>
    /// Positions of the robot settings that an error message can point at.
    /// </summary>
    public enum RobotPositionInfo
    {
        RobotLimitSpeedSetting = 1,
        MovementMaximumSpeedSetting,
        ReducedSpeedPercentage,
        StopCategory1RampDurationFactor
    }
}
