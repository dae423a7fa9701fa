using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// A conveyor of the robot system.
    /// </summary>
    public interface IConveyorObject : IObject
    {
        string Name { get; set; }

        double Resolution { get; set; }

        double DuplicationTolerance { get; set; }

        double DistanceKeepInWorkObjects { get; set; }

        bool EnableCheckbox { get; set; }
    }
}
