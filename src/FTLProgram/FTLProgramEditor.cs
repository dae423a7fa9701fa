/*
 * Shows one FTL program object in two stacked text panes, variables on top and statements below,
 * and writes pane edits back into that object. SetObject records the project handle and object
 * guid, and a later Reload reads the object through ObjectMgr and fills both panes. While the
 * panes are being filled, _programmaticChange is raised so the edit handlers ignore the refill.
 * Every content event from a pane calls UpdateVariables or UpdateCode, which get a modifiable
 * object through GetObjectToModify and overwrite the whole property with the pane's text. The
 * cached _metaObject is shared by reads and writes and is cleared by SetObject, Reload and Save.
 * Standard commands, marking, selection and position comparison go to whichever pane last received
 * focus.
 */
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.TextDocument;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLProgram
{
    [TypeGuid("{A8C4C63F-A463-4C65-86DC-D4968B16EF22}")]
    public partial class FTLProgramEditor : UserControl, IEditor, IEditorView, IView, IDisposable
    {
        #region Constructor / Destructor

        public FTLProgramEditor()
        {
            // The panes must exist before the Init methods run, because those methods return early
            // when a pane's text area, buffer or properties are missing.
            InitializeComponent();

            // set the text editor properties according to the FTL-properties and register GUI events
            InitVariablesEditor();
            InitCodeEditor();
        }
        #endregion

        #region IView Member


        public Control Control
        {
            get
            {
                return this;
            }
        }

        public Control[] Panes
        {
            get
            {
                // Panes are listed top to bottom, variables first, and a new array is built on
                // each call.
                return new Control[] { VariablesEditor, CodeEditor };
            }
        }

        public string Caption
        {
            get
            {
                // Falls back to the default name when the object can't be found under the current
                // handle and guid, so the caption never reads a missing object.
                if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _ftlProgramObjectGuid))
                {
                    return APEnvironment.ObjectMgr.GetMetaObjectStub(_projectHandle, _ftlProgramObjectGuid).Name;
                }
                return FTLProgramObject.DefaultName;
            }
        }

        public string Description { 
            get
            {
                if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, _ftlProgramObjectGuid))
                {
                    return APEnvironment.ObjectMgr.GetFullName(_projectHandle, _ftlProgramObjectGuid);
                }
                return FTLProgramObject.DefaultName;
            }
        }

        public Icon SmallIcon
        {
            get
            {
                // Builds a new Icon on every call, choosing the 16x16 image from the resource
                // icon.
                return new Icon(Resources.Resources.ftl_program, new Size(16, 16));
            }
        }

        public Icon LargeIcon
        {
            get
            {
                return Resources.Resources.ftl_program;
            }
        }

        public DockingPosition DefaultDockingPosition
        {
            get
            {
                //docking not possible
                return DockingPosition.Document;
            }
        }

        public DockingPosition PossibleDockingPositions
        {
            get
            {
                // Document is the only position offered, so the view can only open as a document
                // tab.
                return DockingPosition.Document;
            }
        }

        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Commands target the pane entered last; before either pane has had focus,
            // _codeEditorActive is false, so the variables pane is used.
            SynEdControl editor = VariablesEditor;
            if (_codeEditorActive)
            {
                editor = CodeEditor;
            }
            if (commandGuid == Common.GUID_EDITUNDO)
            {
                return editor.CanUndo;
            }
            if (commandGuid == Common.GUID_EDITREDO)
            {
                return editor.CanRedo;
            }
            if (commandGuid == Common.GUID_EDITCUT)
            {
                return editor.CanCut;
            }
            if (commandGuid == Common.GUID_EDITCOPY)
            {
                return editor.CanCopy;
            }
            if (commandGuid == Common.GUID_EDITPASTE)
            {
                return editor.CanPaste;
            }
            if (commandGuid == Common.GUID_EDITDELETE)
            {
                return editor.CanDelete;
            }
            if (commandGuid == Common.GUID_EDITSELECTALL)
            {
                return editor.CanSelectAll;
            }

            // Unknown command guids are reported as not executable, and ExecuteStandardCommand
            // ignores them too.
            return false;
        }

        public void ExecuteStandardCommand(Guid commandGuid)
        {
            SynEdControl editor = VariablesEditor;
            if (_codeEditorActive)
            {
                editor = CodeEditor;
            }
            if (commandGuid == Common.GUID_EDITUNDO)
            {
                editor.Undo();
            }
            else if (commandGuid == Common.GUID_EDITREDO)
            {
                editor.Redo();
            }
            else if (commandGuid == Common.GUID_EDITCUT)
            {
                editor.Cut();
            }
            else if (commandGuid == Common.GUID_EDITCOPY)
            {
                editor.Copy();
            }
            else if (commandGuid == Common.GUID_EDITPASTE)
            {
                editor.Paste();
            }
            else if (commandGuid == Common.GUID_EDITDELETE)
            {
                editor.Delete();
            }
            else if (commandGuid == Common.GUID_EDITSELECTALL)
            {
                editor.SelectAll();
            }
            
        }

        #endregion

        #region TextBox methods

        /// <summary>
        /// Refills both panes from the object read. _programmaticChange stays true for the whole
        /// refill, even when an exception occurs, so the content events raised by assigning Text
        /// don't write the same text back into a modifiable object. If no FTL program can be read,
        /// both panes are emptied. ObjectAlreadyInUseException is swallowed, which leaves the panes
        /// as they were.
        /// </summary>
        private void UpdateTextBox()
        {
            try
            {
                _programmaticChange = true;

                // get current object editor is showing
                IFTLProgramObject ftlProgram = (GetObjectToRead()?.Object) as IFTLProgramObject;

                if (ftlProgram != null && VariablesEditor?.Text != null)
                {
                    VariablesEditor.Text = ftlProgram.Variables;
                    CodeEditor.Text = ftlProgram.Statements;
                }
                else if(VariablesEditor != null && CodeEditor != null)
                {
                    VariablesEditor.Text = "";
                    CodeEditor.Text = "";
                }

            }
            catch (ObjectAlreadyInUseException) { }
            finally
            {
                _programmaticChange = false;
            }
        }

        private void OnCodeEditorEnter(object sender, EventArgs e)
        {
            // Set from the text area's Enter event, so the flag follows the pane that last got
            // keyboard focus.
            _codeEditorActive = true;
        }

        private void OnVariablesEditorEnter(object sender, EventArgs e)
        {
            _codeEditorActive = false;
        }

        /// <summary>
        /// All three content events of a pane lead to the same full write of that pane's text into
        /// the object.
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

        private void CodeEditor_ContentInserted(object sender, ContentChangedEventArgs e)
        {
            UpdateCode();
        }

        private void CodeEditor_ContentModifying(object sender, CancelEventArgs e)
        {
            UpdateCode();
        }

        private void CodeEditor_ContentRemoved(object sender, ContentChangedEventArgs e)
        {
            UpdateCode();
        }

        private void InitCodeEditor()
        {
            // Returns without wiring focus tracking or highlighting if any part of the control is
            // missing. In that case, entering this pane never sets _codeEditorActive.
            if (CodeEditor?.TextArea == null || CodeEditor.Buffer == null || CodeEditor?.Properties == null) return;
            CodeEditor.TextArea.Enter += OnCodeEditorEnter;
            // Each pane gets its own token marker instance, and SetObject later tells both markers
            // which object they belong to.
            CodeEditor.Buffer.TokenMarker = new FTLTokenMarker();
            FTLHelper.SetSyntaxStyles(CodeEditor.Properties);
        }

        private void InitVariablesEditor()
        {
            if(VariablesEditor?.TextArea == null || VariablesEditor?.Buffer == null || VariablesEditor?.Properties == null) return;
            VariablesEditor.TextArea.Enter += OnVariablesEditorEnter;
            VariablesEditor.Buffer.TokenMarker = new FTLTokenMarker();
            FTLHelper.SetSyntaxStyles(VariablesEditor.Properties);
        }
        #endregion

        #region Workarounds

        /// <summary>
        /// Raised only inside UpdateTextBox; while it is true, pane edits are not written back.
        /// </summary>
        private bool _programmaticChange = false;

        /// <summary>
        /// Returns null both for programmatic changes and when no modifiable object can be
        /// obtained. In the second case it reloads, which drops the pane edit and shows the stored
        /// text again.
        /// </summary>
        private IFTLProgramObject GetFTLProgramToModifyByEditor()
        {
            if (_programmaticChange)
            {
                // Text change by update textbox function -> ignore
                return null;
            }
            IMetaObject metaObject = GetObjectToModify();
            if (metaObject == null)
            {
                // Reload clears the cache and calls UpdateTextBox. That method sets the text with
                // _programmaticChange raised, so the content events it causes return at the first
                // check instead of looping back here.
                Reload();
                return null;
            }
            return metaObject.Object as IFTLProgramObject;
        }

        private void UpdateVariables()
        {
            IFTLProgramObject ftlProgram = GetFTLProgramToModifyByEditor();
            if(ftlProgram == null)
            {
                return;
            }
            // The whole Variables string is replaced on every event rather than patched. A null
            // pane text is stored as an empty string.
            ftlProgram.Variables = VariablesEditor?.Text ?? "";
        }

        private void UpdateCode()
        {
            IFTLProgramObject ftlProgram = GetFTLProgramToModifyByEditor();
            if (ftlProgram == null)
            {
                return;
            }
            
            // Same whole-text replacement as UpdateVariables, applied to the statements pane.
            ftlProgram.Statements = CodeEditor?.Text ?? "";
        }
        #endregion

        #region Equality check
        /// <summary>
        /// Two editors are equal when they show the same object in the same project, whatever their
        /// pane content or focus.
        /// </summary>
        public override bool Equals(object obj)
        {
            FTLProgramEditor other = obj as FTLProgramEditor;
            if (other == null)
            {
                return false;
            }

            return _projectHandle == other.ProjectHandle &&
                    _ftlProgramObjectGuid == other.ObjectGuid;
        }

        public override int GetHashCode()
        {
            // XOR of the two keys Equals compares, so equal editors share a hash code.
            return _projectHandle.GetHashCode() ^ _ftlProgramObjectGuid.GetHashCode();
        }

        #endregion

        #region IEditor

        public int ProjectHandle
        {
            get { return _projectHandle; }
        }

        public Guid ObjectGuid
        {
            get { return _ftlProgramObjectGuid; }
        }

        /// <summary>
        /// The cached object belongs to the previous project/object and must not be reused. The
        /// token markers of both panes are told the new object.
        /// </summary>
        public void SetObject(int projectHandle, Guid objectGuid)
        {
            _metaObject = null;
            _projectHandle = projectHandle;
            _ftlProgramObjectGuid = objectGuid;

            // A pane whose marker is not an IFTLTokenMarker is left unchanged.
            if (CodeEditor?.Buffer?.TokenMarker is CSWrapperInterfaces.IFTLTokenMarker marker)
            {
                marker.ParentProgramEditorGuid = objectGuid;
            }

            if (VariablesEditor?.Buffer?.TokenMarker is CSWrapperInterfaces.IFTLTokenMarker variablesMarker)
            {
                variablesMarker.ParentProgramEditorGuid = objectGuid;
            }
        }

        public void Reload()
        {
            // Clearing the cache makes UpdateTextBox fetch the object from ObjectMgr again instead
            // of showing a cached copy.
            _metaObject = null;

            UpdateTextBox();
        }

        public void Save(bool bCommit)
        {
            // Only a modifiable cached object is written back, and a read-only one is kept. After
            // writing, the cache is dropped, so the next edit fetches a new modifiable object.
            if ((null != _metaObject) && (_metaObject.IsToModify))
            {

                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);

                _metaObject = null;
            }
        }

        
        public IMetaObject GetObjectToRead()
        {
            // Caches the object lazily. If the cache already holds a modifiable object from
            // GetObjectToModify, that object is returned, so reads see unsaved edits.
            return _metaObject ?? (_metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _ftlProgramObjectGuid));
        }

        IMetaObject _metaObject;

        public IMetaObject GetObjectToModify()
        {
            try
            {
                // A read-only cached object is replaced by a modifiable one. A modifiable one is
                // reused, so successive edits build up in one object until Save.
                if (_metaObject != null && _metaObject.IsToModify)
                    return _metaObject;

                _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle, _ftlProgramObjectGuid);

                return _metaObject;
            }
            catch
            {
                // Any failure yields null, which GetFTLProgramToModifyByEditor answers with
                // Reload.
                return null;
            }
        }

        public IEditor Editor
        {
            get
            {
                return this;
            }
        }

        public void Mark(long nPosition, int nLength, object tag)
        {
            // Marks apply only to the pane that last had focus. If that pane isn't an IEditorView,
            // nothing happens.
            if(_codeEditorActive)
            {
                (CodeEditor as IEditorView)?.Mark(nPosition, nLength, tag);
                return;
            }
            (VariablesEditor as IEditorView)?.Mark(nPosition, nLength, tag);
        }

        public void UnmarkAll(object tag)
        {
            if (_codeEditorActive)
            {
                (CodeEditor as IEditorView)?.UnmarkAll(tag);
                return;
            }
            (VariablesEditor as IEditorView)?.UnmarkAll(tag);
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            // These defaults of -1 and 0 remain when the active pane isn't an IEditorView.
            nPosition = -1L;
            nLength = 0;
            if (_codeEditorActive)
            {
                (CodeEditor as IEditorView)?.GetSelection(out nPosition, out nLength);
                return;
            }
            (VariablesEditor as IEditorView)?.GetSelection(out nPosition, out nLength);
        }

        /// <summary>
        /// Picks the pane by sign and treats the value as a 1-based line number: a negative value
        /// selects line |line| in the variables pane, a positive one selects that line in the
        /// statements pane. For example, -3 selects line index 2 of the variables pane and 5
        /// selects line index 4 of the statements pane. 0 does nothing.
        /// </summary>
        public void Select(long line, int _unused)
        {
            if (line == 0) return;
            try{ 
                if (line < 0)
                {
                    long absLine = Math.Abs(line);

                    // Start and end are nullable, so a missing buffer makes .Value throw. That
                    // exception, like any other from the buffer calls, is swallowed by the catch,
                    // and the selection stays unchanged.
                    int? start = VariablesEditor?.Buffer?.GetLineStartOffset((int)absLine - 1);
                    int? end = VariablesEditor?.Buffer?.GetLineEndOffset((int)absLine - 1);
                    Selection selection = new RangeSelection(start.Value, end.Value);

                    VariablesEditor.SetCaretPosition(end.Value, status: true);
                    VariablesEditor?.SetSelection(selection);
                }
                else{
                    int? start = CodeEditor?.Buffer?.GetLineStartOffset((int)line - 1);
                    int? end = CodeEditor?.Buffer?.GetLineEndOffset((int)line - 1);
                    Selection selection = new RangeSelection(start.Value, end.Value);

                    CodeEditor.SetCaretPosition(end.Value, status: true);
                    CodeEditor?.SetSelection(selection);
                }
            }
            catch{
                return;
            }
        }

        public int ComparePositions(long nPosition1, long nPosition2)
        {
            if(_codeEditorActive)
            {
                // Returns 0 when the active pane isn't an IEditorView.
                return (CodeEditor as IEditorView)?.ComparePositions(nPosition1, nPosition2) ?? 0;
            }
            return (VariablesEditor as IEditorView)?.ComparePositions(nPosition1, nPosition2) ?? 0;
        }

        private int _projectHandle;
        private Guid _ftlProgramObjectGuid;
        /// <summary>
        /// Starts false, so the variables pane is the target until the statements pane is entered.
        /// </summary>
        private bool _codeEditorActive;

        #endregion

        

        #region IDisposable Member
        public void Dispose()
        {
            // Detaches the focus handlers wired in the Init methods. base.Dispose() then runs the
            // Dispose(bool) override, which releases components.
            if(CodeEditor?.TextArea != null)
            {
                CodeEditor.TextArea.Enter -= OnCodeEditorEnter;
            }
            if(VariablesEditor?.TextArea != null)
            {
                VariablesEditor.TextArea.Enter -= OnVariablesEditorEnter;
            }
            base.Dispose();
        }
        #endregion

    }
}
