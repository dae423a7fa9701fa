using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// An FTL project below a robot.
    /// </summary>
    public interface IFTLProjectObject : IObject
    {
    }
}
