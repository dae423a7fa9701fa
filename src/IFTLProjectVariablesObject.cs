using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The variables of an FTL project.
    /// </summary>
    public interface IFTLProjectVariablesObject : IObject
    {
        string Variables { get; set; }
    }
}
