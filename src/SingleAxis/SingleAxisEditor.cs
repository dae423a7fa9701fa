/*
 * Provides an editor view, hosted as a document window, for one single-axis object in a project.
 * SetObject chooses the object by project handle and GUID, and raises EditorIsInitialized on its
 * first call. The constructor adds a config panel that fills the control and receives the editor
 * itself. Reads go through GetObjectToRead, which caches the meta object in _metaObject.
 * GetObjectToModify checks out a modifiable copy and keeps it in that same field until Save writes
 * it back and clears it, or Reload discards it. The online state set by the host also takes part
 * in equality and hashing.
 */
namespace Zallevia.Robotics.SingleAxis
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using _3S.CoDeSys;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.ObjectManagerUtilities;
    using _3S.CoDeSys.OnlineUI;
    using _3S.CoDeSys.ProjectCompare;
    using System.Windows.Forms;

    [TypeGuid("{B7586C06-1498-4BD1-BE21-7AEFDCFCF7CA}")]
    public partial class SingleAxisEditor : UserControl, IEditor, IEditorView, IView, IHasOnlineMode
    {
        // Availability
        private bool _editorIsInitialized;

        // GUI
        private IMetaObject _metaObject;
        /// <summary>
        /// The handle and the GUID together identify the edited object; SetObject is the only place
        /// they are set, and until then they are 0 and Guid.Empty.
        /// </summary>
        private int _projectHandle;
        private Guid _singleAxisObjectGuid;
        private readonly SingleAxisConfigPanel _singleAxisPanel;

        #region IEditor Members

        /// <summary>
        /// Raised once, on the first SetObject call, with null event args.
        /// </summary>
        public event EventHandler EditorIsInitialized;

        public Control Control => this;

        /// <summary>
        /// The only pane is the control itself.
        /// </summary>
        public Control[] Panes => new Control[] { this };

        public string Caption
        {
            get
            {
                // Any object manager exception is swallowed, so the caption falls back to an empty
                // string, as it also does when the object does not exist.
                try
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _singleAxisObjectGuid))
                    {
                        return APEnvironment.ObjectMgr.GetMetaObjectStub(_projectHandle, _singleAxisObjectGuid).Name;
                    }
                }
                catch (Exception)
                { }

                return "";
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _singleAxisObjectGuid))
                    {
                        return APEnvironment.ObjectMgr.GetFullName(_projectHandle, _singleAxisObjectGuid);
                    }
                }
                catch (Exception)
                { }

                return "";
            }
        }

        public Icon SmallIcon => Resources.Resources.singleaxis;

        public Icon LargeIcon => Resources.Resources.singleaxis32;

        public DockingPosition DefaultDockingPosition => DockingPosition.DocumentWindow;
        public DockingPosition PossibleDockingPositions => DockingPosition.DocumentWindow;
        #endregion

        public SingleAxisEditor()
        {
            InitializeComponent();
            // Dock Fill makes the panel take the whole client area of the editor.
            _singleAxisPanel = new SingleAxisConfigPanel(Resources.Resources.SingleAxisEditorName, this)
            {
                Dock = DockStyle.Fill
            };
            // The Contains check keeps the panel from being added twice.
            if (!Controls.Contains(_singleAxisPanel))
            {
                Controls.Add(_singleAxisPanel);
            }
        }

        public override bool Equals(object obj)
        {
            SingleAxisEditor otherSingleAxisEditor = obj as SingleAxisEditor;            
            if (otherSingleAxisEditor == null)
            {
                return false;
            }

            // Two editors on the same object are still unequal when their online states differ;
            // GetHashCode uses the same three fields, which keeps it consistent with Equals.
            return this._projectHandle == otherSingleAxisEditor.ProjectHandle && this._singleAxisObjectGuid == otherSingleAxisEditor.ObjectGuid && this._onlineState.Equals(otherSingleAxisEditor._onlineState);
        }

        public override int GetHashCode()
        {
            return _projectHandle.GetHashCode() ^ _singleAxisObjectGuid.GetHashCode() ^ _onlineState.GetHashCode();
        }

        #region MISCELLANEOUS TOOLS/Handlers

        public int ProjectHandle => _projectHandle;

        public Guid ObjectGuid => _singleAxisObjectGuid;

        public void SetObject(int projectHandle, Guid objectGuid)
        {
            // Dropping the cache makes the next read fetch the new object; a modifiable copy of
            // the previous object is discarded without being saved.
            _metaObject = null;
            _projectHandle = projectHandle;
            _singleAxisObjectGuid = objectGuid;

            // Later calls only retarget the editor and raise no event.
            if (!_editorIsInitialized)
            {
                EditorIsInitialized?.Invoke(this, null);
                _editorIsInitialized = true;
            }
        }

        private bool _reloading;

        public void Reload()
        {
            if (_reloading)
            {
                return;
            }

            _reloading = true;
            // This discards any checked-out copy too, so changes not yet passed to Save are not
            // written back.
            _metaObject = null;
            _reloading = false;
        }

        public void Save(bool bCommit)
        {
            // Only a modifiable copy is written; a cached read-only object is ignored. Clearing
            // the field afterwards makes the next access fetch a fresh object.
            if ((this._metaObject != null) && this._metaObject.IsToModify)
            {
                APEnvironment.ObjectMgr.SetObject(this._metaObject, bCommit, this);
                this._metaObject = null;
            }
        }

        public IMetaObject GetObjectToRead()
        {
            // An empty GUID means no object has been assigned through SetObject.
            if (_singleAxisObjectGuid == Guid.Empty)
            {
                return null;
            }

            // A copy checked out for modification is kept, so Save still writes it back. When the
            // object no longer exists, the last cached meta object is returned unchanged, which is
            // null after a reload or a save.
            if ((_metaObject == null || !_metaObject.IsToModify) && APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _singleAxisObjectGuid))
            {
                _metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _singleAxisObjectGuid);
            }

            return _metaObject;
        }

        public ISingleAxisObject GetSingleAxisObjectToRead()
        {
            // Returns null when there is no object or when its payload is not an
            // ISingleAxisObject.
            return GetObjectToRead()?.Object as ISingleAxisObject;
        }

        public ISingleAxisObject GetSingleAxisObjectToModifyByEditor()
        {
            IMetaObject metaObject = GetObjectToModify();
            if (metaObject == null)
            {
                // On failure, Reload drops any cached read-only object before null is returned.
                Reload();
                return null;
            }

            return metaObject.Object as ISingleAxisObject;
        }

        public IMetaObject GetObjectToModify()
        {

            // An existing checked-out copy is reused, so successive edits collect in one copy
            // until Save.
            if (this._metaObject != null && this._metaObject.IsToModify)
            {
                return _metaObject;
            }

            if (_singleAxisObjectGuid == Guid.Empty)
            {
                return null;
            }

            if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _singleAxisObjectGuid))
            {
                try
                {
                    _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle, _singleAxisObjectGuid);
                    return _metaObject;
                }
                catch (ObjectAlreadyInUseException)
                {
                    // The object is checked out elsewhere; null is returned without a message.
                    return null;
                }
                catch (CannotModifyWhileComparingException)
                {
                    // The message is formatted with the editor's name as its argument.
                    APEnvironment.Engine.MessageService.Error(string.Format(Resources.Resources.Error_ObjectTypeNotSupported_Message, "SingleAxisEditor"));
                    return null;
                }
                catch (Exception ex)
                {
                    // The message joins the resource text with the exception text. Control then
                    // reaches the final return null.
                    APEnvironment.Engine.MessageService.Error(string.Format(Resources.Resources.Error_CouldNotModifyObject_Message, nameof(SingleAxisObject), _singleAxisObjectGuid) + "\n\n" + ex.Message);
                }
            }

            return null;
        }

        public IEditor Editor => this;

        /// <summary>
        /// The view has no positions, so all positions compare equal and the selection is empty
        /// (position -1, length 0).
        /// </summary>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }
        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = -1;
            nLength = 0;
        }
        
        public void Mark(long nPosition, int nLength, object tag) {}

        public void Select(long nPosition, int nLength) { }

        public void UnmarkAll(object tag) {}


        #endregion

        #region IHasOnlineMode Members

        // OnlineMethods

        /// <summary>
        /// Shows a dialog to select an online project and application.
        /// </summary>
        /// <param name="uiServices">UIServices object.</param>
        /// <param name="onlineState">Defines the online project and application.</param>
        /// <returns>
        /// The return value indicates whether the OnlineState was changed.
        /// </returns>
        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            if (uiServices == null)
            {
                throw new ArgumentNullException(nameof(uiServices));
            }

            // Assigned before the call so the out parameter has a value when the exception path
            // returns.
            onlineState = new OnlineState();

            try
            {
                return uiServices.SelectOnlineState(this.Editor.ProjectHandle, this.Editor.ObjectGuid, out onlineState);
            }
            catch (InvalidObjectGuidException)
            {
                // A missing object with an empty GUID returns false without a warning.
                if (this.Editor.ObjectGuid != Guid.Empty)
                {
                    APEnvironment.Engine?.MessageService?.Warning(string.Format(Resources.Resources.Error_FailedToSelectOnlineState_Message, Editor.ObjectGuid));
                }
                return false;
            }
        }

        private OnlineState _onlineState;

        public OnlineState OnlineState
        {
            get
            {
                return _onlineState;
            }
            set
            {
                // An incomplete state is normalized. For example, an application GUID with a null
                // InstancePath is stored with OnlineApplication set to Guid.Empty.
                if (value.OnlineApplication == Guid.Empty || value.InstancePath == null)
                {
                    value.OnlineApplication = Guid.Empty;
                }

                this._onlineState = value;

                // The frame is asked to refresh this view's caption after every assignment.
                APEnvironment.Engine?.Frame?.UpdateCaption(this);
            }
        }

        #endregion

        #region IView Members

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // No standard command is supported, and executing one does nothing.
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid) { }

        #endregion
    }
}
