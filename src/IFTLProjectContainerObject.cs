using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The container of a robot's FTL projects.
    /// </summary>
    public interface IFTLProjectContainerObject : IObject
    {
    }
}
