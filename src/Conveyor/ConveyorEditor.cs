/*
 * Hosts a conveyor object in the CoDeSys editor frame as a Windows Forms control. The host passes
 * a project handle and object GUID through SetObject, and the embedded ConveyorConfigPanel
 * receives this editor so it can read or change the object through it. One cached IMetaObject
 * serves the read, modify and save paths. SetObject, Reload and a successful Save clear that
 * cache, so the next access fetches the object from the object manager again. The IEditor
 * selection and marking members do nothing, every standard command is refused, and equality
 * combines project handle, object GUID and online state.
 */
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.ProjectCompare;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace Zallevia.Robotics.Conveyor
{
    [TypeGuid("{21691683-0C5E-4D69-B25B-AC8600C659A4}")]
    public class ConveyorEditor : UserControl, IEditor, IEditorView, IHasOnlineMode
    {
        #region private fields

        private bool _editorIsInitialized = false;
        /// <summary>
        /// Cache shared by GetObjectToRead, GetObjectToModify and Save; it holds either a read-only
        /// or a modifiable copy, told apart by IsToModify.
        /// </summary>
        private IMetaObject _metaObject = null;
        private int _projectHandle;
        private Guid _conveyorObjectGuid;
        private ConveyorConfigPanel _conveyorPanel;
        /// <summary>
        /// Set and cleared inside Reload, which returns at once while it is true.
        /// </summary>
        private bool _reloading;
        /// <summary>
        /// Part of the editor's identity in Equals and GetHashCode; the OnlineState setter
        /// normalizes it before storing.
        /// </summary>
        private OnlineState _onlineState;
        private System.ComponentModel.IContainer components = null;

        #endregion private fields

        public event EventHandler EditorIsInitialized;

        #region public members

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public System.Windows.Forms.Control[] Panes
        {
            // The editor exposes exactly one pane, itself, so Control and Panes refer to the same
            // control.
            get { return new Control[] { this }; }
        }

        public string Caption
        {
            get
            {
                try
                {
                    // Falls back to an empty caption when the object does not exist or the lookup
                    // throws, instead of letting the exception reach the frame.
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _conveyorObjectGuid))
                    {
                        return APEnvironment.ObjectMgr.GetMetaObjectStub(_projectHandle, _conveyorObjectGuid).Name;
                    }

                }
                catch (Exception)
                {
                }
                return "";
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    // Same fallback as Caption, but returns the full name that the object manager
                    // gives for the object.
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _conveyorObjectGuid))
                    {
                        return APEnvironment.ObjectMgr.GetFullName(_projectHandle, _conveyorObjectGuid);
                    }
                }
                catch (Exception)
                {
                }
                return "";
            }
        }

        public Icon SmallIcon
        {
            get { return Resources.Resources.conveyor; }
        }

        public Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }

        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Center; }
        }

        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Center; }
        }

        #endregion public members

        #region constructors

        public ConveyorEditor()
        {
            InitializeComponent();
            // The panel receives this editor and, docked with Fill, covers the whole control area.
            _conveyorPanel = new ConveyorConfigPanel(Resources.Resources.ConveyorEditorName, this) { Dock = DockStyle.Fill };
            if (!Controls.Contains(_conveyorPanel))
            {
                Controls.Add(_conveyorPanel);
            }
        }

        #endregion constructors

        #region IEditorView Members

        public override bool Equals(object obj)
        {
            ConveyorEditor editor = obj as ConveyorEditor;
            if (editor == null)
            {
                return false;
            }
            // Two editors are equal only when they show the same object in the same project with
            // the same online state, so two views of one object in different online states are
            // distinct.
            return
                this._projectHandle == editor.ProjectHandle &&
                this._conveyorObjectGuid == editor.ObjectGuid &&
                this._onlineState.Equals(editor._onlineState);
        }

        public override int GetHashCode()
        {
            // Combines exactly the fields Equals compares, so equal editors always produce equal
            // hashes.
            return this._projectHandle.GetHashCode()
                   ^ this._conveyorObjectGuid.GetHashCode()
                   ^ this._onlineState.GetHashCode();
        }

        public int ProjectHandle
        {
            get { return _projectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _conveyorObjectGuid; }
        }

        public void SetObject(int projectHandle, Guid objectGuid)
        {
            // Dropping the cache makes the first read after a switch fetch the new object instead
            // of returning the previous one.
            _metaObject = null;
            _projectHandle = projectHandle;
            _conveyorObjectGuid = objectGuid;

            // The event fires once, on the first SetObject call, with null event args; later calls
            // only switch the object.
            if (!_editorIsInitialized)
            {
                EditorIsInitialized?.Invoke(this, null);
                _editorIsInitialized = true;
            }
        }

        public void Reload()
        {
            if (_reloading)
            {
                return;
            }
            _reloading = true;
            // Clearing the cache discards any unsaved modifiable copy; the next GetObjectToRead or
            // GetObjectToModify fetches from the object manager.
            _metaObject = null;
            _reloading = false;
        }

        public void Save(bool bCommit)
        {
            // save all modified data.
            if (_metaObject != null && _metaObject.IsToModify)
            {
                // Only a modifiable copy is written; a read-only cache or an empty cache makes
                // Save do nothing. The cache is dropped after writing so later reads fetch the
                // stored state.
                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }
        }

        public IMetaObject GetObjectToRead()
        {
            // use cached read access if possible.
            if (_metaObject != null)
            {
                // This may be a modifiable copy cached by GetObjectToModify; readers get that same
                // instance.
                return _metaObject;
            }

            if (_conveyorObjectGuid == Guid.Empty)
            {
                return null;
            }

            // check if object exists, if yes then read it.
            if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _conveyorObjectGuid))
            {
                // If the object is missing the cache stays null, so the next call checks existence
                // again.
                _metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _conveyorObjectGuid);
            }
            return _metaObject;
        }

        public IConveyorObject GetConveyorObjectToRead()
        {
            // Null when there is no object or its content is not an IConveyorObject.
            return GetObjectToRead()?.Object as IConveyorObject;
        }

        public IConveyorObject GetConveyorObjectToModifyByEditor()
        {
            IMetaObject pMetaObj = GetObjectToModify();
            if (object.ReferenceEquals(pMetaObj, null))
            {
                // Reload also drops any cached read-only copy before null is returned.
                Reload();
                return null;
            }

            return pMetaObj.Object as IConveyorObject;
        }

        /// <summary>
        /// A read-only cached copy is replaced, never returned, because callers need write access.
        /// Returns null when the object is missing, in use elsewhere, blocked by a running
        /// comparison (after showing an error), or on any other failure (after showing it).
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            // use cached read access if possible.
            if (_metaObject != null && _metaObject.IsToModify)
            {
                return _metaObject;
            }

            if (_conveyorObjectGuid == Guid.Empty)
            {
                return null;
            }

            // check if object exists, if yes then read it.
            if (!APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _conveyorObjectGuid))
            {
                return null;
            }

            try
            {
                // The modifiable copy replaces the cache, so a later Save writes this instance
                // back.
                return _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle, _conveyorObjectGuid);
            }
            catch (ObjectAlreadyInUseException)
            {
                // This case returns null without showing a message.
                return null;
            }
            catch (CannotModifyWhileComparingException)
            {
                APEnvironment.Engine.MessageService.Error(string.Format(Resources.Resources.Error_ObjectTypeNotSupported_Message, nameof(ConveyorEditor)));
            }
            catch (Exception ex)
            {
                APEnvironment.Engine.MessageService.Error(string.Format(Resources.Resources.Error_CouldNotModifyObject_Message, nameof(ConveyorObject), _conveyorObjectGuid) + "\n\n" + ex.Message);
            }
            return null;
        }

        public IEditor Editor
        {
            get { return this; }
        }

        #endregion IEditorView Members

        #region IEditor Members

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            // Reports position -1 and length 0; the editor keeps no positions, and
            // ComparePositions reports every pair as equal.
            nPosition = -1;
            nLength = 0;
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        public void Select(long nPosition, int nLength)
        {
        }

        public void UnmarkAll(object tag)
        {
        }

        #endregion IEditor Members

        #region IHasOnlineMode Members

        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            if (uiServices == null)
            {
                throw new ArgumentNullException(nameof(uiServices));
            }

            onlineState = default(OnlineState);
            try
            {
                // Lets the online UI services choose a state for this editor's project and object;
                // the result comes back through onlineState.
                return uiServices.SelectOnlineState(this.Editor.ProjectHandle, this.Editor.ObjectGuid, out onlineState);
            }
            catch (InvalidObjectGuidException)
            {
                // An editor without an object fails silently; a warning appears only when a
                // non-empty GUID is rejected.
                if (Editor.ObjectGuid != Guid.Empty)
                {
                    APEnvironment.Engine?.MessageService?.Warning(string.Format(Resources.Resources.Error_FailedToSelectOnlineState_Message, Editor.ObjectGuid));
                }
                return false;
            }
        }

        public OnlineState OnlineState
        {
            get
            {
                return _onlineState;
            }
            set
            {
                // fix invalid online states afterwards
                if (value.OnlineApplication == Guid.Empty || value.InstancePath == null)
                {
                    value.OnlineApplication = Guid.Empty;
                }
                _onlineState = value;

                // Refreshes the frame caption after every assignment; this is skipped when the
                // engine or frame is null.
                APEnvironment.Engine?.Frame?.UpdateCaption(this);
            }
        }

        #endregion IHasOnlineMode Members

        #region IStandardCommands

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Every standard command is reported as unavailable, so ExecuteStandardCommand has
            // nothing to run.
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        #endregion IStandardCommands

        #region private methods

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
        }

        #region Code created by Windows Forms Designer

        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // ConveyorEditor
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "ConveyorEditor";
            this.Size = new System.Drawing.Size(1215, 856);
            this.ResumeLayout(false);
        }

        #endregion Code created by Windows Forms Designer

        #endregion private methods
    }
}
