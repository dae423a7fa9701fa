/*
 * A project object that also provides a structured language model, holding the tree of valid FTL
 * types and a text variable-declaration interface.
 */
using CSharpWrapperZalleviaTeachLanguage;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.VarDeclObject;

namespace Zallevia.Robotics.FTLTypes.Interface
{
    public interface IFTLTypes : IObject2, IStructuredLanguageModelProvider
    {
        FtlTree ValidFTLTypes { get; set; }
        ITextVarDeclObject Interface { get; set; }
    }
}
