/*
 * Base for validation objects that publish collected validation messages through the language
 * model. The constructor creates an empty declaration interface and subscribes to object-modified,
 * object-removing and before-compile events. Modification and compile both go through
 * PutUpdatedLanguageModel, which hands this object to the language model manager's
 * PutLanguageModel. GetStructuredLanguageModel turns pending FTLValidationMessages into a warning
 * global variable list, posts them to message storage, then clears them. Removal drops the
 * language models of the object and its children, and Dispose undoes the event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.VarDeclObject;
using Zallevia.Robotics.FTLValidation.Interface;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Robot;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLValidation
{
    public abstract class GenericValidationObjectBase : GenericObjectBase, ILanguageModelProvider, IStructuredLanguageModelProvider, IFTLValidationObject, IDisposable
    {
        #region Properties
        /// <summary>
        /// Emptied at the end of every GetStructuredLanguageModel call that gets past its early
        /// return, whether or not the messages were published.
        /// </summary>
        public virtual List<IMessage> FTLValidationMessages { get; set; } = new List<IMessage>();

        /// <summary>
        /// Placeholder name: GetStructuredLanguageModel treats an object whose resolved name equals
        /// it as unnamed and builds no model.
        /// </summary>
        public string DefaultName { get; } = "GenericValidationObjectBase";
        #region Declaration

        private ITextVarDeclObject _interface;

        /// <summary>Interface</summary>
        [DefaultSerialization("Interface")]
        [StorageVersion("1.2.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue(null)]
        public ITextVarDeclObject Interface
        {
            get => _interface;
            // Every non-null interface assigned here, by whatever path, gets this object as its
            // owner.
            set
            {
                _interface = value;
                // Stored data from before 1.2 assigns the storage default null.
                if (_interface != null)
                    _interface.OwnerObject = this;
            }
        }
        #endregion Declaration

        private LocalUniqueIdGenerator _localUniqueIdGenerator;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public override IUniqueIdGenerator UniqueIdGenerator =>
            _localUniqueIdGenerator ?? (_localUniqueIdGenerator = new LocalUniqueIdGenerator());

        protected RobotVariableDeclarationVisitor RobotVariableDeclarationVisitor { get; } =
            new RobotVariableDeclarationVisitor();
        #endregion Properties

        public GenericValidationObjectBase()
        {
            // If any step hits a null, the later steps are skipped silently, so the object may
            // lack its interface text or some event subscriptions.
            try
            {
                Interface = APEnvironment.CreateVarDeclObject;
                Interface.TextDocument.Text = string.Empty;
                APEnvironment.ObjectMgr.ObjectModified += ObjectMgrOnObjectModified;
                APEnvironment.LanguageModelMgr.BeforeCompile += LanguageModelMgrOnBeforeCompile;
                APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
            }
            catch (NullReferenceException)
            {}
        }


        private void ObjectMgrOnObjectModified(object sender, ObjectModifiedEventArgs e)
        {
            // Only events about this very object trigger a refresh; an unattached object (null
            // MetaObject) never matches, since the nullable guid compares unequal.
            if (e == null || e.ObjectGuid == Guid.Empty || e.ObjectGuid != MetaObject?.ObjectGuid)
            {
                return;
            }

            PutUpdatedLanguageModel();
        }
        private void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            if (e.ObjectGuid == MetaObject?.ObjectGuid)
            {
                try
                {
                    // Child language models are removed before the object's own; exceptions are
                    // swallowed, so this handler never interrupts or cancels the removal.
                    foreach (var guid in APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid).Object
                                 .MetaObject.SubObjectGuids)
                    {
                        APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, guid);
                    }

                    APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, e.ObjectGuid);
                }
                catch (Exception)
                {}
            }

        }

        private void LanguageModelMgrOnBeforeCompile(object sender, CompileEventArgs e)
        {
            // Refreshes before every compile, whether or not the object was modified.
            PutUpdatedLanguageModel();
        }

        protected virtual string GetDefaultName()
        {
            // Falls back to DefaultName when the object is unattached or its name is null or
            // empty.
            return string.IsNullOrEmpty(MetaObject?.Name) ? DefaultName : MetaObject?.Name;
        }

        public virtual ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            // On this early return the messages are not cleared, so they stay queued for a later
            // call.
            if (!(lmBuilder is ILanguageModelBuilder8 structuredLanguageModelBuilder) ||
                 GetDefaultName() == DefaultName)
            {
                //no builder for structured language model available or invalid object name
                return null;
            }

            //create LM
            var defaultLanguageModel =
                structuredLanguageModelBuilder.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString(),
                    null);

            // A null message list makes the comparison false and takes the removal branch.
            if (FTLValidationMessages?.Count > 0 && SystemInstances.IsMessageStorageAvailable)
            {
                //add global variable list to LM
                
                ISequenceStatement gvlDeclSnippet =
                    structuredLanguageModelBuilder.ParseInterfaceSnippet(GetDeclarationSnippetForWarningGvl(), false);
                // The list is named after the object plus the warning suffix and carries this
                // object's guid.
                var globalVarlist = structuredLanguageModelBuilder.CreateGlobVarlist(GetDefaultName() + LangModelNamingConstants.WarningGvlSuffix,
                    MetaObject.ObjectGuid);
                globalVarlist.Interface = gvlDeclSnippet;
                globalVarlist.ObjectGuid = MetaObject.ObjectGuid;
                

                defaultLanguageModel?.AddGlobalVariableList(globalVarlist);
                foreach (var message in FTLValidationMessages)
                {
                    // Each message is also posted to message storage under the FTL validation
                    // category.
                    SystemInstances.MessageStorage.AddMessage(FTLValidationMessageCategory.Instance, message);
                }
            }
            else
            {
                // With no messages or no message storage, any model stored for this object is
                // removed, yet the fresh default model is still returned.
                APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(
                    MetaObject.ProjectHandle,
                    MetaObject.ObjectGuid);
            }

            // Clearing here means a message is published by one call only; the next call without
            // new messages takes the removal branch.
            FTLValidationMessages?.Clear();

            
            return defaultLanguageModel;
        }

        protected string GetDeclarationSnippetForWarningGvl()
        {
            // Returns an empty string for no messages; GetStructuredLanguageModel only calls this
            // when messages exist.
            if (FTLValidationMessages == null || FTLValidationMessages.Count <= 0)
                return "";
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("VAR_GLOBAL");
            foreach (var message in FTLValidationMessages)
            {
                builder.AppendLine("{messageguid '" + message.ObjectGuid.ToString() + "'}");
                builder.AppendLine("{warning '" + EscapeWarningText(message.Text) + "'}");
            }
            builder.AppendLine("END_VAR");
            return builder.ToString();
        }

        /// <summary>
        /// Message text is inserted between single quotes, with '$' and a quote escaped by '$'.
        /// </summary>
        protected static string EscapeWarningText(string text)
        {
            // Dollars are doubled first so the '$' added before quotes is not doubled again:
            // "it's" becomes "it$'s" and "$5" becomes "$$5".
            return text.Replace("$", "$$").Replace("'", "$'");
        }



        private void PutUpdatedLanguageModel()
        {
            // Unattached or guid-less objects are never pushed.
            if (MetaObject == null || MetaObject.ObjectGuid == Guid.Empty)
                return;
            try
            {
                // The object must both exist and be readable before the manager is asked to put
                // the model.
                if (APEnvironment.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, MetaObject.ObjectGuid))
                {
                    if (APEnvironment.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, MetaObject.ObjectGuid) == null)
                        return;
                    APEnvironment.LanguageModelMgr.PutLanguageModel(this, false);
                }
            }
            //Something failed in compilation, ignore.
            catch (InvalidProjectHandleException)
            { }
            //OEM shut down but some other process is still running
            catch (NullReferenceException)
            { }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The plain model is always empty; content is supplied only by GetStructuredLanguageModel.
        /// </summary>
        public string GetLanguageModel()  => string.Empty;

        public void Dispose()
        {
            // The null checks let Dispose run after the environment's managers are gone;
            // unsubscribing keeps handlers from firing on a disposed object.
            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ObjectModified -= ObjectMgrOnObjectModified;
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;

            }

            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }
        }

    }
}
