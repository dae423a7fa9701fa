/*
 * Shows and edits the Variables text of one object, found by project handle and object guid,
 * through the platform object manager. SetObject only records that identity and clears the cached
 * meta object, and the text enters the control through Reload and UpdateTextBox. Each insert,
 * remove or modify event of the control calls UpdateVariables, which fetches a modifiable meta
 * object and copies the whole text into it. Save passes that object back to the object manager and
 * drops the cache. The _programmaticChange flag stops text loaded by the editor itself from being
 * written back as an edit.
 */
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.RobotVariables;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Views;

namespace Zallevia.Robotics.FTLProject
{
    [TypeGuidAttribute("{5F43E812-DDB0-42CF-99EE-15F9EA0B7CC8}")]
    public partial class FTLProjectVariablesEditor : UserControl, IEditor, IEditorView, IView
    {
        /// <summary>
        /// Cache shared by the read and modify paths; it may hold a read-only or a modifiable
        /// object, and setting it to null forces the next access to fetch it again.
        /// </summary>
        private IMetaObject _metaObject;
        private int _projectHandle;
        private Guid _ftlProjectVariablesObjectGuid;
        /// <summary>
        /// True only while UpdateTextBox assigns the control's text, so the content events raised
        /// by that assignment write nothing.
        /// </summary>
        private bool _programmaticChange;

        public FTLProjectVariablesEditor()
        {
            InitializeComponent();
            InitEditor();
        }

        public int ProjectHandle => _projectHandle;

        public Guid ObjectGuid => _ftlProjectVariablesObjectGuid;

        /// <summary>
        /// The control's text is not loaded here; it changes only when Reload runs. The guid is
        /// also handed to the token marker when that marker implements IFTLTokenMarker.
        /// </summary>
        public void SetObject(int projectHandle, Guid objectGuid)
        {
            _metaObject = null;
            _projectHandle = projectHandle;
            _ftlProjectVariablesObjectGuid = objectGuid;

            if (ProjectVariablesEditor.Buffer.TokenMarker is IFTLTokenMarker tokenMarker)
            {
                tokenMarker.ParentProgramEditorGuid = objectGuid;
            }
        }

        /// <summary>
        /// The cache is reused only when it is already modifiable; a read-only cached object is
        /// replaced by a modifiable one. Any exception gives null, which
        /// GetFTLProjectVariablesToModifyByEditor answers by reloading the text.
        /// </summary>
        public IMetaObject GetObjectToModify()
        {
            try
            {
                if (_metaObject != null && _metaObject.IsToModify) return _metaObject;
                _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle,
                    _ftlProjectVariablesObjectGuid);
                return _metaObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Any cached object is returned, including one fetched for modifying.
        /// </summary>
        public IMetaObject GetObjectToRead()
        {
            // do not rebuild the metaobject if the current metaObject is still fine
            return _metaObject ?? (_metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _ftlProjectVariablesObjectGuid));
        }

        public void Reload()
        {
            // Since we have an IMetaObject to read (_metaObject) that is likely
            // outdated and invalid, we need to discard it and reload it to avoid
            // the "IMetaObject is not initialized to read" exception.
            _metaObject = null;
            UpdateTextBox();
        }

        /// <summary>
        /// Writes only when an edit obtained a modifiable object, so an unedited editor commits
        /// nothing. Clearing the cache afterwards makes the next edit fetch a fresh object.
        /// </summary>
        public void Save(bool bCommit)
        {
            if (_metaObject != null && _metaObject.IsToModify)
            {
                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }
        }

        /// <summary>
        /// Always reports position 0 and length 0.
        /// </summary>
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
                var lineStartOffset = ProjectVariablesEditor?.Buffer?.GetLineStartOffset((int) line - 1);
                var lineEndOffset = ProjectVariablesEditor?.Buffer?.GetLineEndOffset((int) line - 1);
                var sel = new RangeSelection(lineStartOffset.Value, lineEndOffset.Value);
                ProjectVariablesEditor.SetCaretPosition(lineEndOffset.Value, true);
                ProjectVariablesEditor?.SetSelection(sel);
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

        public virtual string Caption => FTLProjectVariablesObject.DefaultName;

        public virtual string Description => FTLProjectVariablesObject.DefaultName;

        public Icon SmallIcon => Resources.Resources.ftl_variables;

        public Icon LargeIcon => Resources.Resources.ftl_variables;

        public DockingPosition DefaultDockingPosition => DockingPosition.Document;

        public DockingPosition PossibleDockingPositions => DockingPosition.Document;

        /// <summary>
        /// Each edit command guid maps to the matching capability of the control; any other guid
        /// gives false.
        /// </summary>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITUNDO)
                return ProjectVariablesEditor.CanUndo;
            if (commandGuid == Common.GUID_EDITREDO)
                return ProjectVariablesEditor.CanRedo;
            if (commandGuid == Common.GUID_EDITCUT)
                return ProjectVariablesEditor.CanCut;
            if (commandGuid == Common.GUID_EDITCOPY)
                return ProjectVariablesEditor.CanCopy;
            if (commandGuid == Common.GUID_EDITPASTE)
                return ProjectVariablesEditor.CanPaste;
            if (commandGuid == Common.GUID_EDITDELETE)
                return ProjectVariablesEditor.CanDelete;
            return commandGuid == Common.GUID_EDITSELECTALL && ProjectVariablesEditor.CanSelectAll;
        }

        /// <summary>
        /// Always reports the positions as equal.
        /// </summary>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            return 0;
        }

        /// <summary>
        /// A guid that matches none of these commands does nothing.
        /// </summary>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            if (commandGuid == Common.GUID_EDITUNDO)
                ProjectVariablesEditor.Undo();
            else if (commandGuid == Common.GUID_EDITREDO)
                ProjectVariablesEditor.Redo();
            else if (commandGuid == Common.GUID_EDITCUT)
                ProjectVariablesEditor.Cut();
            else if (commandGuid == Common.GUID_EDITCOPY)
                ProjectVariablesEditor.Copy();
            else if (commandGuid == Common.GUID_EDITPASTE)
                ProjectVariablesEditor.Paste();
            else if (commandGuid == Common.GUID_EDITDELETE)
                ProjectVariablesEditor.Delete();
            else if (commandGuid == Common.GUID_EDITSELECTALL)
                ProjectVariablesEditor.SelectAll();
        }

        /// <summary>
        /// The flag is set inside the try, so the finally clears it even if reading the object
        /// throws. A missing object, or one of another type, gives empty text.
        /// </summary>
        private void UpdateTextBox()
        {
            try
            {
                _programmaticChange = true;
                // This assignment raises the control's content events, which the flag turns into
                // no-ops.
                ProjectVariablesEditor.Text = ReadVariables(GetObjectToRead()?.Object) ?? "";
            }
            finally
            {
                _programmaticChange = false;
            }
        }

        /// <summary>
        /// All three content handlers do the same thing, and none cancels the change.
        /// </summary>
        private void VariablesEditor_ContentInserted(object sender, ContentChangedEventArgs e)
        {
            UpdateVariables();
        }

        private void VariablesEditor_ContentModifying(object sender, CancelEventArgs e)
        {
            UpdateVariables();
        }

        private void VariablesEditor_ContentRemoved(object sender, ContentChangedEventArgs e)
        {
            UpdateVariables();
        }

        private void InitEditor()
        {
            ProjectVariablesEditor.Buffer.TokenMarker = new FTLTokenMarker();
            FTLHelper.SetSyntaxStyles(ProjectVariablesEditor.Properties);
        }

        /// <summary>
        /// Returns null in three cases: during a programmatic load, when the object cannot be
        /// obtained for modifying, and when the meta object holds no object. In the second case
        /// Reload replaces the control's text with the stored text.
        /// </summary>
        private IObject GetFTLProjectVariablesToModifyByEditor()
        {
            if (_programmaticChange)
                return null;

            var metaObjectToModify = GetObjectToModify();
            if (metaObjectToModify == null)
            {
                // Reload clears the cache and reloads the text, and the flag keeps that reload
                // from coming back here.
                Reload();
                return null;
            }

            return metaObjectToModify.Object; // Can be null
        }

        /// <summary>
        /// Copies the entire current text on every event, not just the changed range.
        /// </summary>
        private void UpdateVariables()
        {
            var variables = GetFTLProjectVariablesToModifyByEditor();
            if (variables == null)
                return;

            WriteVariables(variables, ProjectVariablesEditor.Text);
        }

        /// <summary>
        /// The variables text of the edited object; null for an object of another type.
        /// </summary>
        protected virtual string ReadVariables(IObject variables) => (variables as IFTLProjectVariablesObject)?.Variables;

        /// <summary>
        /// Stores the text in the edited object; an object of another type is left as it is.
        /// </summary>
        protected virtual void WriteVariables(IObject variables, string text)
        {
            if (variables is IFTLProjectVariablesObject projectVariables)
                projectVariables.Variables = text;
        }

        /// <summary>
        /// Another editor of this type or a RobotVariablesEditor is equal when its project handle
        /// and object guid match; an object of any other type is not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var editor = obj as FTLProjectVariablesEditor;
            var robotVariablesEditor = obj as RobotVariablesEditor;
            if (editor == null && robotVariablesEditor == null)
                return false;

            if (_projectHandle == editor?.ProjectHandle && _ftlProjectVariablesObjectGuid == editor.ObjectGuid)
                return true;

            if (_projectHandle == robotVariablesEditor?.ProjectHandle && _ftlProjectVariablesObjectGuid == robotVariablesEditor.ObjectGuid)
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same two fields as Equals, so editors that compare equal on them hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _projectHandle.GetHashCode() ^ _ftlProjectVariablesObjectGuid.GetHashCode();
        }
    }
}
