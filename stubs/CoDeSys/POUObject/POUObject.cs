// Stand-in for CODESYS: POU objects (program, function block, function) with their declaration and implementation.
using System;
using System.Security;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.HostObjects;
using _3S.CoDeSys.ImplementationObject;
using _3S.CoDeSys.STObject;
using _3S.CoDeSys.VarDeclObject;

namespace _3S.CoDeSys.POUObject
{
    public interface IPOUObject : IObject
    {
        IVarDeclObject Interface { get; }
        IImplementationObject Implementation { get; set; }
    }

    [TypeGuid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}")]
    public class POUObject : HostObject, IPOUObject, ILanguageModelProvider
    {
        [DefaultSerialization("Interface")]
        private readonly ITextVarDeclObject _interface;

        public POUObject()
        {
            _interface = new TextVarDeclObject { OwnerObject = this };
            _interface.TextDocument.Text = "";
        }

        /// <summary>A POU from its declaration and its ST implementation.</summary>
        public POUObject(string declaration, string implementation) : this()
        {
            Implementation = new STImplementationObject();
            DeclarationText = declaration;
            ImplementationText = implementation;
        }

        public IVarDeclObject Interface => _interface;

        [DefaultSerialization("Implementation")]
        public IImplementationObject Implementation { get; set; }

        public string DeclarationText
        {
            get => _interface.TextDocument.Text;
            set => _interface.TextDocument.Text = value ?? "";
        }

        public string ImplementationText
        {
            get => (Implementation as ISTImplementationObject)?.TextDocument.Text;
            set
            {
                if (!(Implementation is ISTImplementationObject st)) throw new InvalidOperationException("The POU has no ST implementation.");
                st.TextDocument.Text = value ?? "";
            }
        }

        public override Guid Namespace => new Guid("{E5B60C93-5445-4e40-ADA9-CD9C005549B4}");
        public override bool CheckName(string stName) => IsIdentifier(stName);
        public override bool AcceptsChildObject(Type childObjectType) => false;

        public string GetLanguageModel()
        {
            return "<language-model-list><language-model object-guid=\"" + (MetaObject?.ObjectGuid ?? Guid.Empty).ToString("B") + "\"><pou name=\""
                   + SecurityElement.Escape(MetaObject?.Name ?? "") + "\"><declaration>" + SecurityElement.Escape(DeclarationText)
                   + "</declaration><implementation>" + SecurityElement.Escape(ImplementationText ?? "")
                   + "</implementation></pou></language-model></language-model-list>";
        }
    }
}
