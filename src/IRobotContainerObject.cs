using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The container that holds a robot system in the application.
    /// </summary>
    public interface IRobotContainerObject : IObject
    {
    }
}
