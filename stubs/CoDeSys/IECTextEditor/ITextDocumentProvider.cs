// Stand-in for CODESYS: the provider through which text editors find the text document of an object.
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.TextDocument;

namespace _3S.CoDeSys.IECTextEditor
{
    public interface ITextDocumentProvider
    {
        ITextDocument GetTextDocument(IObject obj);
    }
}
