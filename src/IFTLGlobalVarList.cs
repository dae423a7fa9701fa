using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.VarDeclObject;

namespace Zallevia.Robotics
{
    /// <summary>
    /// The FTL global variable list of a robot container.
    /// </summary>
    public interface IFTLGlobalVarList : IObject
    {
        ITextVarDeclObject Interface { get; }
    }
}
