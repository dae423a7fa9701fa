using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.FTLProject;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Views;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    [TypeGuidAttribute("{1941EBB6-2AC2-4C67-98C6-C3152957B002}")]
    public partial class RobotVariablesEditor : UserControl, IEditor, IEditorView, IView
    {
        private IMetaObject _metaObject;
        private int _projectHandle;
        private Guid _robotVariablesObjectGuid;
        /// <summary>
        /// Set while UpdateTextBox writes text into the pane, so the content events it raises do
        /// not write that same text back to the project object.
        /// </summary>
        private bool _programmaticChange;

        public RobotVariablesEditor()
        {
            InitializeComponent();
            InitEditor();
        }

        public int ProjectHandle => _projectHandle;

        public Guid ObjectGuid => _robotVariablesObjectGuid;

        public void SetObject(int projectHandle, Guid objectGuid)
        {
            // The cached object belongs to the previous handle and guid and must not be reused for
            // the new ones.
            _metaObject = null;
            _projectHandle = projectHandle;
            _robotVariablesObjectGuid = objectGuid;

            // The token marker is told which object it colours for.
            if (VariablesEditor.Buffer.TokenMarker is IFTLTokenMarker tokenMarker)
            {
                tokenMarker.ParentProgramEditorGuid = objectGuid;
            }
        }

        public IMetaObject GetObjectToModify()
        {
            try
            {
                // A cached object is reused only if it is already open for modification. One
                // opened only for reading is replaced by a modifiable one.
                if (_metaObject != null && _metaObject.IsToModify) return _metaObject;
                _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle,
                    _robotVariablesObjectGuid);
                return _metaObject;
            }
            catch
            {
                // A failure is reported as null. The caller then reloads the pane instead of
                // storing the edit.
                return null;
            }
        }

        public IMetaObject GetObjectToRead()
        {
            // do not rebuild the metaobject if the current metaObject is still fine
            return _metaObject ?? (_metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _robotVariablesObjectGuid));
        }

        public void Reload()
        {
            // Since we have an IMetaObject to read (_metaObject) that is likely
            // outdated and invalid, we need to discard it and reload it to avoid
            // the "IMetaObject is not initialized to read" exception.
            _metaObject = null;
            UpdateTextBox();
        }

        public void Save(bool bCommit)
        {
            if (_metaObject != null && _metaObject.IsToModify)
            {
                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);
                // The committed object is dropped, so the next read or edit fetches a fresh one.
                _metaObject = null;
            }
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            nPosition = 0;
            nLength = 0;
        }

        public void Select(long line, int _unused)
        {
            if (line <= 0)
                return;

            try
            {
                var lineStartOffset = VariablesEditor?.Buffer?.GetLineStartOffset((int) line - 1);
                var lineEndOffset = VariablesEditor?.Buffer?.GetLineEndOffset((int) line - 1);
                var sel = new RangeSelection(lineStartOffset.Value, lineEndOffset.Value);
                // The caret goes to the end of the line before the whole line is selected.
                VariablesEditor.SetCaretPosition(lineEndOffset.Value, true);
                VariablesEditor?.SetSelection(sel);
            }
            catch
            {
                // The Select method goes to the row where an error occured and the error position (column) is always 0.
                // The Select method doesn't support color of the errors and the error highlight.
            }
        }

        public void Mark(long nPosition, int nLength, object tag){}

        public void UnmarkAll(object tag){}

        public IEditor Editor => this;

        public Control Control => this;

        public Control[] Panes => new Control[0];

        public string Caption => RobotVariablesObject.DefaultName;

        public string Description => RobotVariablesObject.DefaultName;

        public Icon SmallIcon => Resources.Resources.ftl_variables;

        public Icon LargeIcon => Resources.Resources.ftl_variables;

        public DockingPosition DefaultDockingPosition => DockingPosition.Document;

        public DockingPosition PossibleDockingPositions => DockingPosition.Document;

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITUNDO)
                return VariablesEditor.CanUndo;
            if (commandGuid == Common.GUID_EDITREDO)
                return VariablesEditor.CanRedo;
            if (commandGuid == Common.GUID_EDITCUT)
                return VariablesEditor.CanCut;
            if (commandGuid == Common.GUID_EDITCOPY)
                return VariablesEditor.CanCopy;
            if (commandGuid == Common.GUID_EDITPASTE)
                return VariablesEditor.CanPaste;
            if (commandGuid == Common.GUID_EDITDELETE)
                return VariablesEditor.CanDelete;
            // Any command not listed above is reported as unavailable.
            return commandGuid == Common.GUID_EDITSELECTALL && VariablesEditor.CanSelectAll;
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITUNDO)
                VariablesEditor.Undo();
            else if (commandGuid == Common.GUID_EDITREDO)
                VariablesEditor.Redo();
            else if (commandGuid == Common.GUID_EDITCUT)
                VariablesEditor.Cut();
            else if (commandGuid == Common.GUID_EDITCOPY)
                VariablesEditor.Copy();
            else if (commandGuid == Common.GUID_EDITPASTE)
                VariablesEditor.Paste();
            else if (commandGuid == Common.GUID_EDITDELETE)
                VariablesEditor.Delete();
            else if (commandGuid == Common.GUID_EDITSELECTALL)
                VariablesEditor.SelectAll();
        }

        private void UpdateTextBox()
        {
            try
            {
                // The flag is cleared in the finally block, so a failed read cannot leave
                // write-back switched off.
                _programmaticChange = true;
                var robotVariablesObject = GetObjectToRead()?.Object as IRobotVariablesObject;
                // A missing object or one of another type shows an empty pane.
                VariablesEditor.Text = robotVariablesObject != null ? robotVariablesObject.RobotVariables : "";
            }
            finally
            {
                _programmaticChange = false;
            }
        }

        private void VariablesEditor_ContentInserted(object sender, ContentChangedEventArgs e)
        {
            UpdateVariables();
        }

        private void VariablesEditor_ContentModifying(object sender, CancelEventArgs e)
        {
            // The same write-back runs here as for inserts and removals, so the object to modify
            // is opened before the change is applied.
            UpdateVariables();
        }

        private void VariablesEditor_ContentRemoved(object sender, ContentChangedEventArgs e)
        {
            UpdateVariables();
        }

        private void InitEditor()
        {
            VariablesEditor.Buffer.TokenMarker = new FTLTokenMarker();
            FTLHelper.SetSyntaxStyles(VariablesEditor.Properties);
        }

        private IRobotVariablesObject GetRobotVariablesToModifyByEditor()
        {
            // The text was set by UpdateTextBox, so there is no user edit to store.
            if (_programmaticChange)
                return null;

            var metaObjectToModify = GetObjectToModify();
            if (metaObjectToModify == null)
            {
                // Without an object to modify, the pane is refilled from the object to read, which
                // drops the edit just typed.
                Reload();
                return null;
            }

            return metaObjectToModify.Object as IRobotVariablesObject; // Can be null
        }

        private void UpdateVariables()
        {
            var variables = GetRobotVariablesToModifyByEditor();
            if (variables == null)
                return;

            variables.RobotVariables = VariablesEditor.Text;
        }

        public override bool Equals(object obj)
        {
            // Equal to a robot or project variables editor on the same project handle and object guid.
            if (obj is RobotVariablesEditor editor)
                return _projectHandle == editor.ProjectHandle && _robotVariablesObjectGuid == editor.ObjectGuid;

            return obj is FTLProjectVariablesEditor projectVariablesEditor && _projectHandle == projectVariablesEditor.ProjectHandle && _robotVariablesObjectGuid == projectVariablesEditor.ObjectGuid;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that Equals compares.
            return _projectHandle.GetHashCode() ^ _robotVariablesObjectGuid.GetHashCode();
        }
    }
}
