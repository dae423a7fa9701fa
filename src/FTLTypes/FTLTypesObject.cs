using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ObjectManagerUtilities;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Robot;
using System;
using System.Linq;
using System.Text;
using CSharpWrapperZalleviaTeachLanguage;
using Attribute = _3S.CoDeSys.AttributeHandlingBase.Attribute;

namespace Zallevia.Robotics.FTLTypes {
    /// <summary>
    /// Represents FTL type information as gvl-list in code preview.
    /// 
    /// Purpose: 
    /// Ensures that type information (e.g. of custom FTL types)
    /// from our C# backend can be used by the FTL backend.
    /// Requirement:
    /// the interface of type information in FTL has to match the respective interface in C#
    /// I suggest reviewing [Zallevia.Robotics.FTLValidation.GenericValidationObjectBase] before going along with this class and its derived classes.
    /// </summary>
    [TypeGuid("7E41248E-4493-4381-8515-A571815F8581")]
    [StorageVersion(@"1.2.0.0")]
    public class FTLTypesObject : GenericValidationObjectBase, IFTLTypes {
        public FTLTypesObject() {
            // If creating the tree throws NullReferenceException, construction still succeeds and
            // ValidFTLTypes stays null.
            try {
                ValidFTLTypes = new FtlTree();
            }
            catch (NullReferenceException ex) {
            }
        }

        public override bool CanRename {
            get { return false; }
        }

        public FtlTree ValidFTLTypes { get; set; }

        /// <summary>
        /// Persisted under the name FTLTypesGuid. It is the guid passed when creating the FTL types
        /// GVL, while the warning GVL uses the meta object guid.
        /// </summary>
        [DefaultSerialization("FTLTypesGuid")]
        [StorageVersion(@"1.2.0.0")]
        [DefaultDuplication(DuplicationMethod.New)]
        [StorageDefaultValue(null)]
        public Guid FTLTypesGuid = Guid.NewGuid();

        /// <summary>
        /// Static and mutable; the factory, editor factory, wizard page and API source lookup all
        /// read it.
        /// </summary>
        public static string DefaultName = @"FTLTypes";

        protected override string GetDefaultName()
        {
            // Uses the meta object's name when it is set and falls back to DefaultName otherwise,
            // including when MetaObject is null.
            return string.IsNullOrEmpty(this.MetaObject?.Name)? DefaultName : this.MetaObject?.Name;
        }

        public override ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            // Other builders get no model at all, and pending validation messages are kept for a
            // later build.
            if (!(lmBuilder is ILanguageModelBuilder8 builder))
            {
                return null;
            }

            ILanguageModel buildLanguageModel = builder.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString(), null);

            ISequenceStatement stmt = builder.ParseInterfaceSnippet(GetDeclarationSnippetForFTLTypesGvl(), false);

            ILMGlobVarlist gvl = builder.CreateGlobVarlist(GetDefaultName() + LangModelNamingConstants.VarInfoGvlSuffix, this.FTLTypesGuid);
            gvl.Interface = stmt;
            gvl.ObjectGuid = MetaObject.ObjectGuid;

            buildLanguageModel?.AddGlobalVariableList(gvl);

            if (SystemInstances.IsMessageStorageAvailable) {
                if (FTLValidationMessages?.Count > 0) {
                    var stmtWarning = builder.ParseInterfaceSnippet(GetDeclarationSnippetForWarningGvl(), false);
                    var gvlWarning = builder.CreateGlobVarlist(GetDefaultName() + LangModelNamingConstants.WarningGvlSuffix, this.MetaObject.ObjectGuid);
                    gvlWarning.Interface = stmtWarning;
                    gvlWarning.ObjectGuid = this.MetaObject.ObjectGuid;
                    buildLanguageModel?.AddGlobalVariableList(gvlWarning);

                    foreach (IMessage validationMessage in this.FTLValidationMessages) {
                        // A message is added only if no stored message in the FTL validation
                        // category has equal text, so repeated builds do not create duplicate
                        // entries.
                        if (!SystemInstances.MessageStorage.GetMessages(FTLValidationMessageCategory.Instance).Any(m => m.Text.Equals(validationMessage.Text))) {
                            SystemInstances.MessageStorage.AddMessage(FTLValidationMessageCategory.Instance, validationMessage);
                        }
                    }
                }
            }

            // Cleared even when message storage is unavailable, in which case those messages are
            // dropped without being stored.
            FTLValidationMessages?.Clear();
            return buildLanguageModel;
        }

        private string GetDeclarationSnippetForWarningGvl() {
            // Returns an empty snippet when there is nothing to warn about; the caller asks for it
            // only when the count is positive.
            if (this.FTLValidationMessages == null || !(FTLValidationMessages.Count > 0)) return "";
            var sb = new StringBuilder();
            sb.AppendLine("{attribute '" +CompileAttributes.ATTRIBUTE_LINK_ALWAYS+"'}");
            sb.AppendLine(@"VAR_GLOBAL");
            foreach (IMessage validationMessage in this.FTLValidationMessages) {
                sb.AppendLine("{messageguid '"+validationMessage.ObjectGuid.ToString()+"'}");
                sb.AppendLine("{warning '"+EscapeWarningText(validationMessage.Text)+"'}");
            }
            sb.AppendLine(@"END_VAR");
            return sb.ToString();
        }

        private string GetDeclarationSnippetForFTLTypesGvl()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT + "' := '"+ Common.ATTRIBUTE_GLOBAL_INIT_SLOT_FTL_TYPES_OBJECT + "'}");
            sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
            sb.AppendLine("{attribute 'generated_intellisense_item'}");

            sb.AppendLine(@"VAR_GLOBAL");
            // The initialiser takes the count and the addresses of the name, implementation and
            // CRC arrays named API_POU_*.
            sb.AppendLine("\tFtlPouList : FTL_HOST_POU_LIST := (\n \t\tpou_count := API_POU_COUNT_,\n\t\tpou_names := ADR(API_POU_NAMES_),\n\t\tpou_impls := ADR(API_POU_IMPLS_),\n\t\tpou_crcs := ADR(API_POU_CRCS_) );");
            sb.AppendLine(@"END_VAR");
            return sb.ToString();
        }

        #region valid parent/child objects

        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        protected override bool IsValidChild(Type childObjectType)
        {
            return true;
        }

        private static bool _IsValidParent(IObject parentObject)
        {
            return parentObject is IRobotContainerObject;
        }

        public override bool AcceptsParentObject(IObject parentObject)
        {
            return AcceptsParent(parentObject);
        }

        /// <summary>
        /// Example: a robot container that already has one IFTLTypes child yields false, as does
        /// any parent that is not an IRobotContainerObject.
        /// </summary>
        public static bool AcceptsParent(IObject parentObject)
        {
            if (_IsValidParent(parentObject))
            {
                // just one instance per parent allowed
                if (APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IFTLTypes)) == 0)
                {
                    return true;
                }
            }
            return false;
        }
#endregion
    }
}
