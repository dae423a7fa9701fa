// Stand-in for CODESYS: text documents (the text of declarations and implementations held by objects).
using System;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.TextDocument
{
    public interface ITextDocument
    {
        string Text { get; set; }
    }

    public sealed class StringTextDocument : ITextDocument
    {
        [DefaultSerialization("Text")]
        public string Text { get; set; } = string.Empty;
        public override string ToString() => Text;
    }
}
