// Stand-in for CODESYS: declaration objects (the textual declaration part embedded in an object).
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.TextDocument;

namespace _3S.CoDeSys.VarDeclObject
{
    public interface IVarDeclObject : IEmbeddedObject
    {
        IObject OwnerObject { get; set; }
    }

    public interface ITextVarDeclObject : IVarDeclObject
    {
        ITextDocument TextDocument { get; }

        /// <summary>The declaration text as the language model builder parses it.</summary>
        string GetDeclarationSnippet();
    }

    [TypeGuid("{565CE57B-15FF-4048-A2A9-92D9C3EFC511}")]
    public sealed class TextVarDeclObject : ITextVarDeclObject
    {
        public IObject OwnerObject { get; set; }
        [DefaultSerialization("TextDocument")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public ITextDocument TextDocument { get; } = new StringTextDocument();
        public string GetDeclarationSnippet() => TextDocument.Text ?? string.Empty;
    }
}
