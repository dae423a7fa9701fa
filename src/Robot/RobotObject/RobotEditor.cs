using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.ProjectCompare;
using _3S.CoDeSys.Utilities;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Robot.ConfigurationTabs.AdvancedTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.KinematicTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.WristTab;
namespace Zallevia.Robotics.Robot.RobotObject
{
    /// <summary>
    /// Editor view for a robot object that shows its settings on five vertical tabs. Opening a
    /// robot object handle edits the robot object the handle links to.
    /// </summary>
    [TypeGuid("{BF7A1C68-DEBA-4BBD-85B9-4FBBE2B5830F}")]
    public class RobotEditor : UserControl, IEditor, IHasOnlineMode, ICustomEditorObject
    {
        #region fields

        /// <summary>
        /// Tab pages are created in InitAndAddTabPages, not in the constructor, so they stay null
        /// until that call; Save checks for null, while Reload and OnHandleDestroyed do not.
        /// </summary>
        private AdvancedConfigTabPage _advancedKinematicTabPage;
        private BaseConfigTabPage _baseTabPage;
        private KinematicConfigTabPage _kinematicTabPage;
        private LimitsConfigTabPage _limitsTabPage;
        private WristConfigTabPage _toolTabPage;
        private bool _editorIsInitialized;
        private IMetaObject _metaObject;
        private int _projectHandle;
        private Guid _robotObjectGuid;
        private bool _reloading;
        private OnlineState _onlineState;
        private IContainer components;

        #endregion

        #region events
        public event EventHandler EditorIsInitialized;
        #endregion

        #region IEditorView implementation

        /// <summary>
        ///     Gets the UI control, which is shown in this view.
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        ///     Gets the control panes provided by this view.
        /// </summary>
        public Control[] Panes
        {
            get { return new Control[] {this}; }
        }

        /// <summary>
        ///     Gets the caption of this view.
        /// </summary>
        public string Caption
        {
            get
            {
                try
                {
                    // Returns an empty caption when the object no longer exists or the lookup
                    // throws, so a stale editor never fails while the frame draws its title.
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid))
                        return APEnvironment.ObjectMgr.GetMetaObjectStub(_projectHandle, _robotObjectGuid).Name;
                }
                catch (Exception)
                {
                }
                return ""; //$NON-NLS$
            }
        }

        /// <summary>
        ///     Returns Name plus extended information about the object.
        /// </summary>
        /// <returns>A string with information about the object.</returns>
        public string Description
        {
            get
            {
                try
                {
                    // Same rule as Caption: a missing object or any exception yields an empty
                    // string instead of propagating.
                    if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid))
                        return APEnvironment.ObjectMgr.GetFullName(_projectHandle, _robotObjectGuid);
                }
                catch (Exception)
                {
                }
                return ""; //$NON-NLS$
            }
        }

        /// <summary>
        ///     Gets the small icon of this object, if exist.
        /// </summary>
        public Icon SmallIcon
        {
            // Builds a new 16x16 icon from the robot resource on every call.
            get { return new Icon(Resources.Resources.robot, new Size(16, 16)); }
        }

        /// <summary>
        ///     Gets the large icon of this object, if exist.
        /// </summary>
        public Icon LargeIcon
        {
            get { return Resources.Resources.robot; }
        }

        /// <summary>
        ///     Gets the docking position of this view.
        /// </summary>
        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Document; }
        }

        /// <summary>
        ///     Gets possible docking positions of this view.
        /// </summary>
        public DockingPosition PossibleDockingPositions
        {
            get { return DockingPosition.Document; }
        }

        public VerticalTabControl VerticalTabControl { get; set; }

        public bool IsDummy { get; set; }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Default constructor for <see cref="RobotEditor"/>
        /// </summary>
        public RobotEditor()
        {
            InitializeComponent();

            // The tab control is created here so the editor has a fill-docked child before any tab
            // pages exist.
            VerticalTabControl = new VerticalTabControl
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(VerticalTabControl);
        }

        /// <summary>
        /// Replaces the tab control with a new, fill-docked instance and adds it to Controls.
        /// </summary>
        private void ReInitializeVerticalTabControl()
        {
            VerticalTabControl = new VerticalTabControl
            {
                Dock = DockStyle.Fill
            };
            Controls.Add(VerticalTabControl);
        }

        /// <summary>
        /// Must run once before SetObject, Reload or the event handlers are used, because they
        /// dereference the page fields without null checks.
        /// </summary>
        public void InitAndAddTabPages()
        {
            _kinematicTabPage = new KinematicConfigTabPage(Resources.Resources.Kinematic, this);
            _advancedKinematicTabPage = new AdvancedConfigTabPage(Resources.Resources.TabAxisLabel, this);
            _limitsTabPage = new LimitsConfigTabPage(Resources.Resources.LimitsTabLabel, this);
            _baseTabPage = new BaseConfigTabPage(Resources.Resources.BaseTabLabel, this);
            _toolTabPage = new WristConfigTabPage(Resources.Resources.ToolConfigHeader, this);

            // pages should only be reinitialized if something went wrong
            if (VerticalTabControl.IsDisposed)
            {
                ReInitializeVerticalTabControl();
            }
            
            // The order of this array is the order the tabs appear in.
            VerticalTabControl?.TabPages.AddRange(new TabPage[] { _kinematicTabPage, _advancedKinematicTabPage, _limitsTabPage, _baseTabPage, _toolTabPage });

            CreateAndRegisterEvents();
        }

        /// <summary>
        /// Registers Event Handler to events to keep RobotEditor consistent
        /// </summary>
        private void CreateAndRegisterEvents()
        {
            // The main kinematic drives the axis, limits and wrist pages; the tool kinematic
            // drives only limits and wrist, so each handler reloads just the pages that depend on
            // it.
            _kinematicTabPage.MainKinematicChanged += KinematicTabPageOnMainKinematicChanged;
            _advancedKinematicTabPage.ToolKinematicChanged += AdvancedKinematicTabPageOnToolKinematicChanged;
        }

        /// <summary>
        /// The axis page is not reloaded here because it raised the change itself.
        /// </summary>
        private void AdvancedKinematicTabPageOnToolKinematicChanged(object sender, EventArgs e)
        {
            _limitsTabPage.Reload();
            _toolTabPage.Reload();
        }

        private void KinematicTabPageOnMainKinematicChanged(object sender, EventArgs e)
        {
            _advancedKinematicTabPage.Reload();
            _limitsTabPage.Reload();
            _toolTabPage.Reload();
        }

        /// <summary>
        /// Returns null when the object cannot be checked out for modification, for example when it
        /// is in use elsewhere. In that case all pages reload so they show the stored state again
        /// instead of unsaved edits.
        /// </summary>
        public IRobotObject GetRobotObjectToModifyByEditor()
        {
            var metaObject = GetObjectToModify();
            if (metaObject == null)
            {
                Reload();
                return null;
            }
            return metaObject.Object as IRobotObject;
        }
    
        /// <summary>
        /// Two editors are equal only if they show the same object in the same project and the same
        /// online state. The framework can use this to tell an offline view apart from an online
        /// view of the same object.
        /// </summary>
        public override bool Equals(object obj)
        {
            var editor = obj as RobotEditor;
            if (editor == null)
                return false;

            return _projectHandle == editor.ProjectHandle
                && _robotObjectGuid == editor.ObjectGuid
                && _onlineState.Equals(editor._onlineState);
        }

        public override int GetHashCode()
        {
            // XOR of the same three fields that Equals compares, so equal editors always give
            // equal hash codes.
            return _projectHandle.GetHashCode() ^ _robotObjectGuid.GetHashCode() ^ _onlineState.GetHashCode();
        }

        /// <summary>
        /// bToModify decides whether the object is checked out for editing (and cached in
        /// _metaObject) or only read.
        /// </summary>
        public IAxisGroupObject GetAxisGroupObject(bool bToModify)
        {
            if (bToModify)
                return GetRobotObjectToModifyByEditor();
            
            return GetRobotObjectToRead();
        }

        public IKinematicsConfig GetMainKinematics(bool bToModify)
        {
            if (bToModify) 
                return GetRobotObjectToModifyByEditor()?.MainKinematics;
            
            return GetRobotObjectToRead()?.MainKinematics;
        }

        public IKinematicsConfig GetToolKinematics(bool bToModify)
        {
            if (bToModify) 
                return GetRobotObjectToModifyByEditor()?.ToolKinematics;
            
            return GetRobotObjectToRead()?.ToolKinematics;
        }

        #endregion

        #region IEditorViewObject implementation
        /// <summary>
        ///     Gets the project handle of the object, which is shown in this view.
        /// </summary>
        public int ProjectHandle
        {
            get { return _projectHandle; }
        }

        /// <summary>
        ///     Gets the object guid of the object, which is shown in this view.
        /// </summary>
        public Guid ObjectGuid
        {
            get { return _robotObjectGuid; }
        }

        /// <summary>
        ///     Sets the object, which is shown in this view.
        /// </summary>
        public void SetObject(int projectHandle, Guid objectGuid)
        {
            // If the target is a robot object handle, the guid is redirected to the linked robot
            // object, so the rest of the editor only ever sees the robot object.
            var objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            if (typeof(IRobotObjectHandle).IsAssignableFrom(objectStub.ObjectType))
            {
                var handle = (IRobotObjectHandle)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, objectStub.ObjectGuid).Object;

                objectGuid = handle.LinkedRobotObjectGuid;
            }

            // Clearing the cache forces the next read or modify to fetch the object for the new
            // guid.
            _metaObject = null;
            _projectHandle = projectHandle;
            _robotObjectGuid = objectGuid;

            // EditorIsInitialized fires at most once per editor and never for a dummy editor, even
            // if SetObject is called again for another object.
            if (IsDummy || _editorIsInitialized)
                return;

            EditorIsInitialized?.Invoke(this, null);

            _editorIsInitialized = true;
        }

        /// <summary>
        ///     Calls object manager to reload the current object.
        /// </summary>
        public void Reload()
        {
            // The guard stops re-entry if a page reload triggers another Reload, for example
            // through the kinematic change events.
            if (_reloading)
                return;

            _reloading = true;

            // Clearing the cached object first makes every page read a fresh copy from the object
            // manager.
            _metaObject = null;

            _kinematicTabPage.Reload();
            _advancedKinematicTabPage.Reload();
            _limitsTabPage.Reload();
            _baseTabPage.Reload();
            _toolTabPage.Reload();

            _reloading = false;
        }

        /// <summary>
        ///     Save the current object and call object manager for saving the current object.
        /// </summary>
        public void Save(bool bCommit)
        {
            // Pages write their values into the object they checked out, so they must all run
            // before that object is handed to the object manager below.
            _kinematicTabPage?.Save(bCommit);
            _advancedKinematicTabPage?.Save(bCommit);
            _limitsTabPage?.Save(bCommit);
            _baseTabPage?.Save(bCommit);
            _toolTabPage?.Save(bCommit);
          
            // Only a checked-out object is written back; a cached read-only object is left alone.
            if (_metaObject != null && _metaObject.IsToModify)
            {
                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);
                // update linked robot object
                if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid))
                {
                    // The robot object is read again after SetObject so the handle receives the
                    // saved state.
                    IObject robotObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _robotObjectGuid)?.Object;
                    // Robot objects without a linked handle give Guid.Empty, and then nothing more
                    // is done.
                    Guid handleGuid = (robotObject as INeedRobotObjectHandle)?.LinkedRobotObjectHandleGuid ?? Guid.Empty;
                    if (handleGuid != Guid.Empty)
                    {
                        CoDeSysHelper.ModifyObject<IRobotObjectHandle>(ProjectHandle, handleGuid,
                            handleObject =>
                                {
                                    handleObject.SetLinkedRobotObject(ObjectGuid, robotObject as IRobotObject);
                                    return handleObject.MetaObject;
                                });
                    }
                }
                // Dropping the cache after saving makes the next access fetch a new copy instead
                // of reusing the committed one.
                _metaObject = null;
            }
        }

        /// <summary>
        /// Retrieves the MetaObject representation of the robot object to read
        /// </summary>
        /// <returns>Robot object to read or null</returns>
        public IMetaObject GetObjectToRead()
        {
            // A cached object is returned even if it was checked out for modification, so reads
            // during editing see the unsaved changes.
            if (_metaObject != null)
                return _metaObject;

            if (_robotObjectGuid == Guid.Empty)
                return null;

            if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid))
                _metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _robotObjectGuid);

            return _metaObject;
        }

        /// <summary>
        /// Retrieves the robot object to read
        /// </summary>
        /// <returns>Robot object to read or null</returns>
        public IRobotObject GetRobotObjectToRead()
        {
            return GetObjectToRead()?.Object as IRobotObject;
        }

        /// <summary>
        /// Retrieves the MetaObject representation of the robot object to modify
        /// </summary>
        /// <returns>Robot object to modify or null</returns>
        public IMetaObject GetObjectToModify()
        {
            // A cached object that is only read-only does not satisfy this, so a modifiable copy
            // is requested and replaces it.
            if (_metaObject != null && _metaObject.IsToModify)
                return _metaObject;

            if (_robotObjectGuid == Guid.Empty)
                return null;

            if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _robotObjectGuid))
            {
                try
                {
                    // Assignment and return in one step, so the modifiable object is cached for
                    // Save to write back.
                    return _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle, _robotObjectGuid);
                }
                catch (ObjectAlreadyInUseException)
                {
                }
                catch (CannotModifyWhileComparingException)
                {
                    // Checking out the object is refused while a project compare is running, and
                    // the user is told why.
                    APEnvironment.Engine.MessageService.Error(
                        string.Format(
                            Resources.Resources.Error_ObjectTypeNotSupported_Message, "RobotObject"));
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        #endregion

        #region IEditor implementation

        /// <summary>
        /// Gets the editor itself.
        /// </summary>
        public IEditor Editor
        {
            get { return this; }
        }

        /// <summary>
        /// This method compares to position of different objects
        /// </summary>
        /// <param name="nPosition1">Position of the first object</param>
        /// <param name="nPosition2">Position of the second object</param>
        /// <returns>
        /// -1, if the first position is before the second one;
        ///  0, if both are the same;
        ///  1, if the first position is after the second one
        /// </returns>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            // The editor has no text positions, so every position compares equal.
            return 0;
        }

        /// <summary>
        /// This method gets the position and the length of the current selection
        /// </summary>
        /// <param name="nPosition">Position of the current selection</param>
        /// <param name="nLength">Length of the current selection</param>
        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = 0;
            nLength = 0;
        }

        /// <summary>
        /// This method marks a source code location for example to display a compile error.
        /// </summary>
        /// <param name="nPosition">The position of the desired source code location</param>
        /// <param name="nLength">The length of the desired source code location</param>
        /// <param name="tag">A user specific flag which identifies a kind of mark. This flag can be used to individually remove marks (parameter tag in <see cref="M:_3S.CoDeSys.Core.Objects.IEditor.UnmarkAll(System.Object)"/>).</param>
        public void Mark(long nPosition, int nLength, object tag)
        {
        }

        /// <summary>
        /// This method selects a text range and shows the corresponding cursor
        /// position in the current view.
        /// </summary>
        /// <param name="nPosition">Position of the text to be marked in the code</param>
        /// <param name="nLength">Length of the text to be marked in the code</param>
        public void Select(long nPosition, int nLength)
        {
        }

        /// <summary>
        /// Unmarks all marked compiler error. The flag tag identifies the kind of marks, which have to be unmarked.
        /// </summary>
        /// <param name="tag">User specific flag to identify kind of marks.</param>
        public void UnmarkAll(object tag)
        {
        }

        /// <summary>
        /// Sets the current device online state for this editor. This method opens a dialog
        /// for selecting the current application and the current task.
        /// </summary>
        /// <param name="uiServices">Interface to online functions.</param>
        /// <param name="onlineState">Selected <see cref="T:_3S.CoDeSys.OnlineUI.OnlineState"/> by user. Only available if user has chosen desired <see cref="T:_3S.CoDeSys.OnlineUI.OnlineState"/>.</param>
        /// <returns><see langword="false"/> if the user presses cancel; otherwise <see langword="true"/></returns>
        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            if (uiServices == null)
                throw new ArgumentNullException("uiServices");

            // Assigned before the try so the out parameter has a value even when the exception
            // path returns false.
            onlineState = new OnlineState();
            
            try
            {
                return uiServices.SelectOnlineState(Editor.ProjectHandle, Editor.ObjectGuid, out onlineState);
            }
            catch (InvalidObjectGuidException)
            {
                // The warning is shown only for a real guid, so an editor with no object set fails
                // silently.
                if (Editor.ObjectGuid != Guid.Empty)
                {
                    APEnvironment.Engine?.MessageService?.Warning(
                        string.Format(Resources.Resources.Error_FailedToSelectOnlineState_Message,
                            Editor.ObjectGuid));
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the <see cref="T:_3S.CoDeSys.OnlineUI.OnlineState"/> of the current item
        /// </summary>
        public OnlineState OnlineState
        {
            get
            {
                return _onlineState;
            }
            set
            {
                // A state without both an application and an instance path is normalised to
                // offline (empty application), so Equals treats all such states alike.
                if (value.OnlineApplication == Guid.Empty || value.InstancePath == null)
                {
                    value.OnlineApplication = Guid.Empty;
                }
                _onlineState = value;
                // Equals and the caption depend on the online state, so the caption is refreshed
                // on every change.
                APEnvironment.Engine?.Frame?.UpdateCaption(this);
            }
        }

        /// <summary>
        /// Determines whether the Editor can execute <see cref="T:_3S.CoDeSys.RuntimeCoreWin.Commands.StandardCommand"/>.
        /// </summary>
        /// <param name="commandGuid">The command unique identifier.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute the specified command; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            return false;
        }

        /// <summary>
        /// Executes the <see cref="T:_3S.CoDeSys.RuntimeCoreWin.Commands.StandardCommand"/>.
        /// </summary>
        /// <param name="commandGuid">The command unique identifier.</param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
        }

        #endregion

        #region Other methods

        protected override void Dispose(bool disposing)
        {
            // Event handlers are removed whether or not disposing is true. The null checks cover
            // an editor whose tab pages were never created.
            if (_kinematicTabPage != null)
            {
                _kinematicTabPage.MainKinematicChanged -= KinematicTabPageOnMainKinematicChanged;
            }
            if (_advancedKinematicTabPage != null)
            {
                _advancedKinematicTabPage.ToolKinematicChanged -= AdvancedKinematicTabPageOnToolKinematicChanged;
            }
            if (disposing)
            {
                // The pages are disposed individually before the collection is cleared, because
                // Clear only detaches them.
                if (VerticalTabControl?.TabPages != null && !VerticalTabControl.IsDisposed)
                {
                    foreach (var t in VerticalTabControl.TabPages)
                    {
                        var tabpage = (TabPage)t;
                        tabpage.Dispose();
                    }
                }

                if (VerticalTabControl?.TabPages != null && !VerticalTabControl.IsDisposed)
                {
                    VerticalTabControl.TabPages.Clear();
                }
                VerticalTabControl?.Dispose();

                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Unlike Dispose, this does not check for null, so destroying the handle before
        /// InitAndAddTabPages has run would throw.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            _kinematicTabPage.MainKinematicChanged -= KinematicTabPageOnMainKinematicChanged;
            _advancedKinematicTabPage.ToolKinematicChanged -= AdvancedKinematicTabPageOnToolKinematicChanged;
            base.OnHandleDestroyed(e);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // RobotEditor
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            Name = "RobotEditor";
            Size = new Size(1215, 856);
            ResumeLayout(false);

        }
        #endregion

    }
}
