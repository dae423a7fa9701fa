using System;
using System.Collections.Generic;
using System.Text;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using Zallevia.Robotics.Conveyor;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.RobotObject;
using Zallevia.Robotics.SingleAxis;

namespace Zallevia.Robotics.Robot.ConfigurationTabs
{
    public class TabItemViewModel : ObservableBase, ICustomErrorMessages, IStructuredLanguageModelProvider, IDisposable
    {
        private bool _isModificationEnabled;
        private bool _isToolKinematicConfigurable;
        private string _title;
        private int _projectHandle;

        /// <summary>
        /// The editor this view model was constructed with.
        /// </summary>
        protected ConveyorEditor ConveyorEditor;
        protected RobotEditor Editor;
        protected SingleAxisEditor SingleAxisEditor;

        /// <summary>
        ///     The default guid which is used to generate LM for global error list
        /// </summary>
        [DefaultSerialization("ErrorGvlGuid")]
        [StorageVersion("1.2.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [StorageDefaultValue(null)]
        public Guid ErrorGvlGuid = Guid.NewGuid();

        public bool IsModificationEnabled
        {
            get { return _isModificationEnabled; }
            set
            {
                if (_isModificationEnabled == value)
                    return;

                _isModificationEnabled = value;
                OnPropertyChanged(nameof(IsModificationEnabled));
            }
        }

        public bool IsToolKinematicConfigurable
        {
            get { return _isToolKinematicConfigurable; }
            set
            {
                if (_isToolKinematicConfigurable == value)
                    return;

                _isToolKinematicConfigurable = value;
                OnPropertyChanged(nameof(IsToolKinematicConfigurable));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public TabItemViewModel() { ErrorMessages = new Dictionary<string, string>(); }

        protected TabItemViewModel(RobotEditor editor)
        {
            Editor = editor;
            // With a null editor the primary project's handle is used, and the title stays null.
            Initialize(editor?.ProjectHandle ?? APEnvironment.Engine.Projects.PrimaryProject.Handle);
            Title = editor?.Caption;
        }

        protected TabItemViewModel(ConveyorEditor editor)
        {
            ConveyorEditor = editor;

            Initialize(editor?.ProjectHandle ?? APEnvironment.Engine.Projects.PrimaryProject.Handle);
            Title = editor?.Caption;
        }

        protected TabItemViewModel(SingleAxisEditor editor)
        {
            SingleAxisEditor = editor;

            Initialize(editor?.ProjectHandle ?? APEnvironment.Engine.Projects.PrimaryProject.Handle);
            Title = editor?.Caption;
        }

        private void Initialize(int projectHandle)
        {
            _projectHandle = projectHandle;
            ErrorMessages = new Dictionary<string, string>();

            // Modification is enabled only when a device is found and disconnected; no online
            // device leaves it false.
            IsModificationEnabled = CoDeSysHelper.GetOnlineDevice(_projectHandle)?.IsConnected == false;
            var onlineDevice = CoDeSysHelper.GetOnlineDevice(_projectHandle);
            if (onlineDevice != null)
            {
                onlineDevice.AfterDeviceLogin += OnDeviceOnlineStateChange;
                onlineDevice.AfterDeviceLogout += OnDeviceOnlineStateChange;
            }
            // This subscription is removed in PrepareDispose and in Dispose.
            APEnvironment.LanguageModelMgr.BeforeCompile += LanguageModelMgrOnBeforeCompile;
        }

        private void OnDeviceOnlineStateChange(object sender, OnlineEventArgs unused)
        {
            var device = sender as IOnlineDevice;
            if (device != null)
            {
                // Senders that are not online devices keep the current modification state, but
                // visibility is reloaded in either case.
                IsModificationEnabled = !device.IsConnected;
            }

            ReloadControlVisibility();
        }

        /// <summary>
        ///     Is called if an online state login or logout was executed
        /// </summary>
        protected virtual void ReloadControlVisibility()
        {
        }

        /// <summary>
        ///     Is called if the UserControl is disposed
        /// </summary>
        protected internal void PrepareDispose()
        {
            // Clearing the errors and putting the model once more, below, drops the error list
            // from the language model, since no later compile asks this view model.
            ErrorMessages?.Clear();
            var onlineDevice = CoDeSysHelper.GetOnlineDevice(_projectHandle);
            if (onlineDevice != null)
            {
                onlineDevice.AfterDeviceLogin -= OnDeviceOnlineStateChange;
                onlineDevice.AfterDeviceLogout -= OnDeviceOnlineStateChange;
            }

            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }
            LanguageModelMgrOnBeforeCompile(this, null);
        }

        /// <summary>
        ///     Public property for all possible error messages
        /// </summary>
        public Dictionary<string, string> ErrorMessages { get; set; }

        /// <summary>
        ///     Gets the declaration snippet for the global error list LM
        /// </summary>
        /// <returns>LM as string</returns>
        private string GetDeclarationSnippetForErrorGvl()
        {
            // No errors, or no readable object, yields an empty declaration.
            if (ErrorMessages == null || ErrorMessages.Count <= 0)
                return "";

            var editor = (IEditor)Editor ?? (IEditor)ConveyorEditor ?? SingleAxisEditor;
            var objectName = editor?.GetObjectToRead()?.Name;
            if (objectName == null)
                return "";

            var sb = new StringBuilder();
            sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
            sb.AppendLine("VAR_GLOBAL");
            sb.AppendLine("{messageguid '" + editor.ObjectGuid + "'}{p 0}");
            foreach (var item in ErrorMessages)
            {
                sb.AppendLine("{error '" + objectName + ": " + item.Value + "' show_precompile show_compile}");
            }

            sb.AppendLine("END_VAR");

            return sb.ToString();
        }

        /// <summary>
        ///     Gets the structured language model for a workbench view which should display
        ///     the whole model graphically.
        /// </summary>
        /// <param name="lmbuilder">The language model builder</param>
        /// <returns>The language model for this object</returns>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
        {
            var builder = lmbuilder as ILanguageModelBuilder8;
            if (builder == null)
                return null;

            // A default model is always returned; the error list is only added to it when errors
            // exist.
            var lm = builder.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString(), null);

            // create an LM which stores the error messages as an own element
            // This tells the runtime to create an own error gvl, or add the new error entry (from reload tab) in an already existing error gvl
            if (ErrorMessages?.Count > 0)
            {
                // the name is important so the compiler matches this information!
                // it uses messageguid for this: <editorname>_GlobalErrorGVL
                var gvlName = Editor?.Name + LangModelNamingConstants.Gvl + "_" + Title;
                var declarationCodeSnippet = builder.ParseInterfaceSnippet(GetDeclarationSnippetForErrorGvl(), false);

                var globVarList =
                    lmbuilder.CreateGlobVarlist(gvlName + LangModelNamingConstants.ErrorGvlSuffix, ErrorGvlGuid);
                globVarList.Interface = declarationCodeSnippet;
                lm?.AddGlobalVariableList(globVarList);
            }
            else
            {
                // Without errors, the earlier error list stored under this guid is removed so
                // stale messages vanish from the error list.
                APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(
                    APEnvironment.Engine.Projects.PrimaryProject.Handle, ErrorGvlGuid);
            }

            return lm;
        }

        /// <summary>
        /// Before every compile the current errors are pushed as a language model; any failure is
        /// swallowed so the compile is never blocked.
        /// </summary>
        private void LanguageModelMgrOnBeforeCompile(object sender, CompileEventArgs e)
        {
            try
            {
                // store the LM for the error to show faulty values on the robot hmi
                APEnvironment.LanguageModelMgr.PutLanguageModel(this, false);
            }
            catch (InvalidProjectHandleException)
            {
                // ignored
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        ///     Gets the language model as string
        /// </summary>
        /// <returns>Always an empty string</returns>
        public string GetLanguageModel()
        {
            // Only the structured model is used; the string form is always empty.
            return string.Empty;
        }

        /// <summary>
        ///     Removes all registered event handlers
        /// </summary>
        public void Dispose()
        {
            var onlineDevice = CoDeSysHelper.GetOnlineDevice(_projectHandle);
            if (onlineDevice != null)
            {
                onlineDevice.AfterDeviceLogin -= OnDeviceOnlineStateChange;
                onlineDevice.AfterDeviceLogout -= OnDeviceOnlineStateChange;
            }

            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }

            // No finalizer exists here; this only suppresses one in a derived type.
            GC.SuppressFinalize(this);
        }
    }
}
