// Stand-in for CODESYS: the structured text (ST) implementation of a POU.
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.ImplementationObject;
using _3S.CoDeSys.TextDocument;

namespace _3S.CoDeSys.STObject
{
    public interface ISTImplementationObject : IImplementationObject
    {
        ITextDocument TextDocument { get; }
    }

    [TypeGuid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}")]
    public class STImplementationObject : ISTImplementationObject
    {
        public ITextDocument TextDocument { get; } = new StringTextDocument { Text = "" };
    }
}
