// Stand-in for CODESYS: a global variable list object (declaration text) that puts its GVL into the language model.
using System;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.HostObjects
{
    public class GlobalVarListObject : HostObject, IStructuredLanguageModelProvider
    {
        public GlobalVarListObject() : this("VAR_GLOBAL\r\nEND_VAR") { }

        public GlobalVarListObject(string declaration) { Declaration = declaration; }

        [DefaultSerialization("Declaration")]
        public string Declaration { get; set; }

        public override bool CheckName(string stName) => IsIdentifier(stName);

        public string GetLanguageModel() => "";

        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            var builder = (ILanguageModelBuilder8)lmBuilder;
            var lm = builder.CreateLanguageModelOfXml("");
            var gvl = builder.CreateGlobVarlist(MetaObject?.Name ?? "GVL", MetaObject?.ObjectGuid ?? Guid.Empty);
            gvl.Interface = builder.ParseInterfaceSnippet(Declaration ?? "", false);
            lm.AddGlobalVariableList(gvl);
            return lm;
        }
    }
}
