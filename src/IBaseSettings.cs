namespace Zallevia.Robotics
{
    /// <summary>
    /// Where the robot's base sits: its translation and rotation.
    /// </summary>
    public interface IBaseSettings
    {
        double TranslateX { get; set; }
        double TranslateY { get; set; }
        double TranslateZ { get; set; }
        double RotateZ { get; set; }
        double RotateY { get; set; }
        double RotateZStroke { get; set; }

        string ToGVLCode();
    }
}
