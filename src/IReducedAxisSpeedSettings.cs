namespace Zallevia.Robotics
{
    /// <summary>
    /// The reduced speed of one axis, in percent.
    /// </summary>
    public interface IReducedAxisSpeedSettings
    {
        string AxisName { get; set; }

        bool IsEulerWrist { get; set; }

        double Value { get; set; }
    }
}
