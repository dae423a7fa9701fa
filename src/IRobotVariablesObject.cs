using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The robot's global FTL variables.
    /// </summary>
    public interface IRobotVariablesObject : IObject
    {
        string RobotVariables { get; set; }
    }
}
