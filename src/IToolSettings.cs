namespace Zallevia.Robotics
{
    /// <summary>
    /// The robot's tool offset.
    /// </summary>
    public interface IToolSettings
    {
        double OffsetX { get; set; }
        double OffsetY { get; set; }
        double OffsetZ { get; set; }
        double OffsetC { get; set; }
    }
}
