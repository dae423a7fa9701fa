using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    /// <summary>
    /// An FTL program: its variables and its statements.
    /// </summary>
    public interface IFTLProgramObject : IObject
    {
        string Variables { get; set; }

        string Statements { get; set; }
    }
}
