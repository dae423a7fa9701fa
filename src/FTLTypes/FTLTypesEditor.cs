using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using _3S.CoDeSys;
using _3S.CoDeSys.Controls;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;

using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLTypes
{
    /// <summary>
    /// Editor für FTLTypes-Objekte
    /// </summary>
    [TypeGuidAttribute("{EE75E852-AA2A-4D52-A235-AD4C7DA45229}")]
    public class FTLTypesEditor : UserControl, IEditor, IEditorView, IView
    {
        /// <summary>
        /// Anliegendes FTLTypes-Objekt, welches der Editor anzeigt
        /// </summary>
        private IMetaObject _metaObject = null;

        /// <summary>
        /// Das aktuelle Handle der anliegenden FTLProgrammobjektes
        /// </summary>
        private int _projectHandle = 0;

        /// <summary>
        /// Das aktuelle guid der anliegenden FTLProgrammobjektes
        /// </summary>
        private Guid _ftlTypesObjectGuid = Guid.Empty;

        /// <summary>
        /// Flag, für änderngen vom Quelltext wärend dem laden
        /// </summary>
        private bool _programmaticChange;

        /// <summary>
        /// Designer-Komponenten
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Der Texteditor für die Typdeklarationen
        /// </summary>
        private SynEdControl TypesEditor;

        /// <summary>
        /// Konstructor für <see cref="FTLTypesEditor"/>
        /// </summary>
        public FTLTypesEditor()
        {
            // InitEditor uses TypesEditor, which only exists after InitializeComponent.
            InitializeComponent();
            InitEditor();
        }

        /// <summary>
        /// Initialisiert den SourceCodeEditor.
        /// </summary>
        private void InitEditor()
        {
            // The token marker is set before the syntax styles are applied to the control's
            // properties.
            TypesEditor.Buffer.TokenMarker = new FTLTokenMarker();
            FTLHelper.SetSyntaxStyles(TypesEditor.Properties);
        }
        /// <summary>
        /// Gibt handle des bearbeiteten Projektes zurück
        /// </summary>
        public int ProjectHandle
        {
            get { return _projectHandle; }
        }

        /// <summary>
        /// Gibt die Guid des Editierten FTLProgrammobjekt zurück.
        /// </summary>
        public Guid ObjectGuid
        {
            get { return _ftlTypesObjectGuid; }
        }
        /// <summary>
        /// Setzt das zu bearbeitete Objekt
        /// </summary>
        /// <param name="projectHandle">Handle des Projektes, in dem das Objekt verwendet wird</param>
        /// <param name="objectGuid">Guid des Objektes</param>
        public void SetObject(int projectHandle, Guid objectGuid)
        {
            // The cached object belongs to the previous guid, so it is dropped and fetched again
            // on the next read or modify.
            _metaObject = null;
            _projectHandle = projectHandle;
            _ftlTypesObjectGuid = objectGuid;

            // Only token markers that implement IFTLTokenMarker receive the guid; any other marker
            // is left as is.
            var tokenMarker = TypesEditor.Buffer.TokenMarker as IFTLTokenMarker;
            if (tokenMarker != null)
                tokenMarker.ParentProgramEditorGuid = objectGuid;
        }

        /// <summary>
        /// Open the associated variable list for modify.
        /// </summary>
        /// <returns>IMetaObject of the IFTLTypes or null</returns>
        public IMetaObject GetObjectToModify()
        {
            try
            {
                // A cached object that is only open for reading is replaced by one opened for
                // modify.
                if (_metaObject != null && _metaObject.IsToModify)
                    return _metaObject;

                _metaObject = APEnvironment.ObjectMgr.GetObjectToModify(_projectHandle, _ftlTypesObjectGuid);
                return _metaObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Informiert den Editor, daß sich das Objekt geändert hat und neu geladen werden muß.
        /// </summary>
        public void Reload()
        {
            // Clearing the cache makes UpdateTextBox fetch the object again instead of showing
            // cached content.
            _metaObject = null;
            UpdateTextBox();
        }

        /// <summary>
        /// Given CMD calls save method of MetaObject and commits changes to objectmanager
        /// </summary>
        /// <param name="bCommit">Whether to commit changes or to release metaobjec</param>
        public void Save(bool bCommit)
        {
            if (_metaObject != null && _metaObject.IsToModify)
            {
                // The cache is cleared after handing the object back, so the next edit opens it
                // for modify again.
                APEnvironment.ObjectMgr.SetObject(_metaObject, bCommit, this);
                _metaObject = null;
            }
        }

        /// <summary>
        /// Wird über Anforderung der Selektion an hiesigen Editor aufgerufen, 
        /// wenn TestJump/Goto Anweisung durchgeführt wird.
        /// </summary>
        /// <param name="nPosition">out Text Position of Cursor for Variable</param>
        /// <param name="nLength">out Länge der Markierung</param>
        public void GetSelection(out long nPosition, out int nLength)
        {
            // This editor always reports position 0 and length 0.
            nPosition = 0;
            nLength = 0;
        }

        /// <summary>
        /// Wird über Ereignis des Fehler-Views aufgerufen, wenn im Fehler-Text ein 
        /// Link angeklickt wird.
        /// </summary>
        /// <param name="line">Zeile (1-basiert), die markiert wird</param>
        /// <param name="_unused">Nicht verwendet</param>
        public void Select(long line, int _unused)
        {
            // The line is 1-based; zero or negative values select nothing.
            if (line <= 0)
                return;

            try
            {
                int? lineStartOffset = TypesEditor?.Buffer?.GetLineStartOffset((int)line - 1);
                int? lineEndOffset = TypesEditor?.Buffer?.GetLineEndOffset((int)line - 1);

                Selection selection = new RangeSelection((int)lineStartOffset, (int)lineEndOffset);

                // The caret goes to the end of the line, and the selection covers the whole line
                // from its start offset to its end offset.
                TypesEditor.SetCaretPosition((int)lineEndOffset, true);
                TypesEditor?.SetSelection(selection);
            }
            catch { }

        }

        /// <summary>
        /// Wird über abufruf von MarkerView oder MessageList aufgerufen, markiert Segment im Editor.
        /// </summary>
        /// <param name="nPosition">Text position to mark</param>
        /// <param name="nLength">Länge der Markierung</param>
        /// <param name="tag">Ein Tag zur Kennzeichnung der Markierung</param>
        public void Mark(long nPosition, int nLength, object tag)
        {
            // do nothing in this editor -> no marks available
        }

        /// <summary>
        /// Un-markiert alle zum gegenwärtigen Tag passende Text-Markierungen im Editor.
        /// </summary>
        /// <param name="tag">Tag des Editors</param>
        public void UnmarkAll(object tag)
        {
            // do nothing in this editor -> no marks available
        }

        /// <summary>
        /// Gibt diese Referez der Klasse zurück.
        /// </summary>
        public IEditor Editor
        {
            get { return this; }
        }

        /// <summary>
        /// Gibt diese Referez der Klasse zurück.
        /// </summary>
        public Control Control
        {
            get { return this; }
        }

        /// <summary>
        /// Gibt einen leeren Array von Controls zurück. 
        /// </summary>
        public Control[] Panes
        {
            // This editor has no extra panes, so an empty array is returned rather than null.
            get { return new Control[0]; }
        }

        /// <summary>
        /// Die Caption des Editors.
        /// </summary>
        public string Caption
        {
            get { return Resources.Resources.FTLTypesEditor_Caption; }
        }

        /// <summary>
        /// Die Beschreibung des Editors.
        /// </summary>
        public string Description
        {
            get { return Resources.Resources.FTLTypesEditor_Description; }
        }

        /// <summary>
        /// The small icon
        /// </summary>
        public Icon SmallIcon
        {
            get { return Resources.Resources.ftl_variables; }
        }

        /// <summary>
        /// The big icon
        /// </summary>
        public Icon LargeIcon
        {
            get { return Resources.Resources.ftl_variables; }
        }

        /// <summary>
        /// Gibt an, welches Dockingfenster als Standard für diesen Editor verwendet wird.
        /// </summary>
        public DockingPosition DefaultDockingPosition
        {
            get { return DockingPosition.Document; }
        }

        /// <summary>
        /// Gibt an, welche Dockingfenster für diesen Editor zulässing sind.
        ///  - Es muss wenigstens den DefaultPosition enthalten.
        /// </summary>
        public DockingPosition PossibleDockingPositions
        {
            // Document is the only allowed position, which also satisfies the rule that the
            // default must be included.
            get { return DockingPosition.Document; }
        }

        /// <summary>
        /// Überprüft, ob das angegebene Standardkommando im Editor ausgeführt werden kann.
        /// </summary>
        /// <param name="commandGuid">GUID des Kommandos</param>
        /// <returns>true, wenn das Kommand im Editor ausgeführt werden kann.</returns>
        public bool CanExecuteStandardCommand(Guid commandGuid)
        {
            // Each supported command maps to the matching capability of the text control; unknown
            // commands report false.
            if (commandGuid == Common.GUID_EDITUNDO) return TypesEditor.CanUndo;
            if (commandGuid == Common.GUID_EDITREDO) return TypesEditor.CanRedo;
            if (commandGuid == Common.GUID_EDITCUT) return TypesEditor.CanCut;
            if (commandGuid == Common.GUID_EDITCOPY) return TypesEditor.CanCopy;
            if (commandGuid == Common.GUID_EDITPASTE) return TypesEditor.CanPaste;
            if (commandGuid == Common.GUID_EDITDELETE) return TypesEditor.CanDelete;
            if (commandGuid == Common.GUID_EDITSELECTALL) return TypesEditor.CanSelectAll;
            return false;
        }

        /// <summary>
        /// Vergleicht zwei Textpositionen miteinander.
        /// </summary>
        public int ComparePositions(long nPosition1, long nPosition2)
        {
            // All positions compare as equal.
            return 0;
        }

        /// <summary>
        /// Die Methode führt das übergebene Kommando im Editor aus,
        /// sofern dieser es unterstützt.
        /// </summary>
        /// <param name="commandGuid">Guid des Standardkommandos.</param>
        public void ExecuteStandardCommand(Guid commandGuid)
        {
            // Commands without a branch here do nothing.
            if (commandGuid == Common.GUID_EDITUNDO)
            {
                TypesEditor.Undo();
            }
            else if (commandGuid == Common.GUID_EDITREDO)
            {
                TypesEditor.Redo();
            }
            else if (commandGuid == Common.GUID_EDITCUT)
            {
                TypesEditor.Cut();
            }
            else if (commandGuid == Common.GUID_EDITCOPY)
            {
                TypesEditor.Copy();
            }
            else if (commandGuid == Common.GUID_EDITPASTE)
            {
                TypesEditor.Paste();
            }
            else if (commandGuid == Common.GUID_EDITDELETE)
            {
                TypesEditor.Delete();
            }
            else if (commandGuid == Common.GUID_EDITSELECTALL)
            {
                TypesEditor.SelectAll();
            }
        }

        /// <summary>
        /// Update die Textfenster Inhalt mit den objekten von FTLTypes interpretiert.
        /// </summary>
        private void UpdateTextBox()
        {
            try
            {
                // Set before the text is assigned, so that the content events raised by the
                // assignment return early in GetFTLTypesToModifyByEditor instead of writing the
                // loaded text back into the object.
                _programmaticChange = true;

                IMetaObject metaObject = GetObjectToRead();

                // A missing object, interface or text document shows an empty text rather than
                // failing.
                var types = metaObject?.Object as IFTLTypes;

                TypesEditor.Text = types?.Interface?.TextDocument?.Text ?? "";
            }
            catch (ArgumentOutOfRangeException)
            {

            }
            finally
            {
                // Cleared in finally so that a failed load does not leave later user edits
                // unsaved.
                _programmaticChange = false;
            }
        }

        /// <summary>
        /// Open the associated FTLTypes object for reading.
        /// </summary>
        /// <returns>IMetaObject of the FTLTypes object or null</returns>
        public IMetaObject GetObjectToRead()
        {
            // Returns whatever object is cached, including one already opened for modify, and
            // caches a newly read object.
            return _metaObject ??
                   (_metaObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _ftlTypesObjectGuid));
        }

        /// <summary>
        /// Gets the given <see cref="IFTLTypes"/> chaned by Editor to modify.
        /// </summary>
        /// <returns></returns>
        private IFTLTypes GetFTLTypesToModifyByEditor()
        {
            // Changes made while loading are not user edits and must not open the object for
            // modify.
            if (_programmaticChange)
                return null;

            IMetaObject metaObject = GetObjectToModify();
            if (metaObject == null)
            {
                // If the object cannot be opened for modify, the editor text is replaced with the
                // stored text, discarding the edit. Reload sets the loading flag, so the events it
                // raises do not come back here.
                Reload();
                return null;
            }

            return metaObject.Object as IFTLTypes;
        }

        /// <summary>
        /// Called by wrapper if an external modification shall commit the changes
        /// </summary>
        private void TypesEditor_ContentInserted(object sender, ContentChangedEventArgs e)
        {
            // All three content events end in the same write-back of the full text; the cancel
            // argument of ContentModifying is never set.
            UpdateVariables();
        }


        /// <summary>
        /// Called by wrapper if an external modification shall commit the changes
        /// </summary>
        private void TypesEditor_ContentModifying(object sender, CancelEventArgs e)
        {
            UpdateVariables();
        }


        /// <summary>
        /// Called by wrapper if an external modification shall commit the changes
        /// </summary>
        private void TypesEditor_ContentRemoved(object sender, ContentChangedEventArgs e)
        {
            UpdateVariables();
        }

        /// <summary>
        /// Updates the variable-list of the current <see cref="IFTLTypes"/>  with the text in the editor.
        /// </summary>
        private void UpdateVariables()
        {
            var ftlTypes = GetFTLTypesToModifyByEditor();
            if (ftlTypes == null)
            {
                return;
            }

            // The whole editor text replaces the stored text on every change, not just the changed
            // range.
            ftlTypes.Interface.TextDocument.Text = TypesEditor.Text;
        }

        /// <summary>
        /// Kompariert zwei FTLTypesEditor Objekten miteinander.
        /// </summary>
        /// <param name="obj">Das zu vergleichende Objekt</param>
        /// <returns>Ergebnis der Komparierung</returns>
        public override bool Equals(object obj)
        {
            FTLTypesEditor other = obj as FTLTypesEditor;
            if (other == null)
            {
                return false;
            }
            // Two editors are equal when they show the same object in the same project, whatever
            // their text.
            return (_projectHandle == other.ProjectHandle)
                   && (this._ftlTypesObjectGuid == other.ObjectGuid);
        }

        /// <summary>
        /// Generiert ein Hashcode für einen FTLTypesEditor Objekten.
        /// </summary>
        /// <returns>Hashcode für die Objekten.</returns>
        public override int GetHashCode()
        {
            // Built from the same two fields as Equals, so equal editors have equal hash codes.
            return (_projectHandle.GetHashCode() ^ this._ftlTypesObjectGuid.GetHashCode());
        }

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary>
        /// <param name="disposing">true, wenn verwaltete Ressourcen freigegeben werden sollen</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so the null check is what keeps
            // this from throwing.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erstellt und ordnet die Controls des Editors an.
        /// </summary>
        private void InitializeComponent()
        {
            this.TypesEditor = new SynEdControl();
            this.SuspendLayout();
            // 
            // TypesEditor
            // 
            this.TypesEditor.AcceptsEnter = true;
            this.TypesEditor.AcceptsEscape = true;
            this.TypesEditor.AcceptsTab = true;
            this.TypesEditor.CaretPosition = 0;
            this.TypesEditor.ControlReturnForNewline = false;
            this.TypesEditor.Dock = DockStyle.Fill;
            this.TypesEditor.FirstLine = 0;
            this.TypesEditor.HorizontalOffset = 0;
            this.TypesEditor.Location = new Point(0, 0);
            this.TypesEditor.MultiSelect = false;
            this.TypesEditor.Name = "FTLTypesEditor";
            this.TypesEditor.Overwrite = false;
            this.TypesEditor.PaintReadOnlyState = true;
            this.TypesEditor.SelectedText = null;
            this.TypesEditor.Selection = new Selection[0];
            this.TypesEditor.ShowZoomButtons = true;
            this.TypesEditor.SingleLine = false;
            this.TypesEditor.SingleLineCueEvenIfFocused = true;
            this.TypesEditor.SingleLineCueText = "";
            this.TypesEditor.Size = new Size(1344, 857);
            this.TypesEditor.TabIndex = 1;
            this.TypesEditor.ZoomFactor = 1F;
            this.TypesEditor.ContentModifying += new ContentModifyingEventHandler(this.TypesEditor_ContentModifying);
            this.TypesEditor.ContentInserted += new ContentInsertedEventHandler(this.TypesEditor_ContentInserted);
            this.TypesEditor.ContentRemoved += new ContentRemovedEventHandler(this.TypesEditor_ContentRemoved);
            // 
            // FTLTypesEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.TypesEditor);
            this.Name = "FTLTypesEditor";
            this.Size = new Size(1344, 857);
            this.ResumeLayout(false);
        }
    }
}
