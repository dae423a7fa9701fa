// Stand-in for CODESYS: the switchable declaration editor, editing an object's declaration text (found through a text document provider) in a SynEdControl.
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeclarationObjectProvider;
using _3S.CoDeSys.IECTextEditor;
using _3S.CoDeSys.OnlineUI;
using _3S.CoDeSys.TabularDeclarationEditor;

namespace _3S.CoDeSys.DeclarationEditor
{
    [TypeGuid("{921288FA-9491-4703-B329-D78FE7732150}")]
    public sealed class SwitchableDeclarationEditor : ISwitchableDeclarationEditor, IHasOnlineMode
    {
        private readonly SynEdControl _textEditor = new SynEdControl { Name = "DeclarationEditor", Dock = DockStyle.Fill };
        private IEditor _editor;
        private ITextDocumentProvider _provider;
        private bool _loading;

        public SwitchableDeclarationEditor()
        {
            _textEditor.ContentInserted += (s, e) => WriteBack();
            _textEditor.ContentRemoved += (s, e) => WriteBack();
        }

        public SwitchableDeclarationEditorMode Mode { get; set; }
        public Control Control => _textEditor;
        public UnresolvedDeclarationContext Context { get; private set; }
        public Icon SmallIcon { get; private set; }
        public Icon LargeIcon { get; private set; }
        public OnlineState OnlineState { get; set; }

        public void Initialize(IEditor editor, Icon smallIcon, Icon largeIcon, ITextDocumentProvider textDocumentProvider, UnresolvedDeclarationContext context)
        {
            _editor = editor;
            SmallIcon = smallIcon;
            LargeIcon = largeIcon;
            _provider = textDocumentProvider;
            Context = context;
        }

        public void SetObject(int nProjectHandle, Guid objectGuid) => Reload();

        /// <summary>Shows the declaration text of the editor's object.</summary>
        public void Reload()
        {
            var obj = _editor?.GetObjectToRead()?.Object;
            _loading = true;
            try
            {
                _textEditor.Text = obj != null ? _provider.GetTextDocument(obj).Text : string.Empty;
            }
            finally
            {
                _loading = false;
            }
        }

        public void Save(bool bCommit) => WriteBack();

        /// <summary>Writes an edited text into the object that the editor opens for modification.</summary>
        private void WriteBack()
        {
            if (_loading || _editor == null)
                return;
            var text = _textEditor.Text.Replace("\n", "\r\n");
            var obj = _editor.GetObjectToRead()?.Object;
            if (obj == null || _provider.GetTextDocument(obj).Text == text)
                return;
            var toModify = _editor.GetObjectToModify()?.Object;
            if (toModify != null)
                _provider.GetTextDocument(toModify).Text = text;
        }

        /// <summary>Positions count a line break as two characters (as the object's text has it), the text control as one.</summary>
        private int ToControl(long position)
        {
            var text = _textEditor.Text.Replace("\n", "\r\n");
            int p = (int)Math.Max(0, Math.Min(position, text.Length));
            return p - text.Substring(0, p).Split('\r').Length + 1;
        }

        private long FromControl(int position) => position + _textEditor.Text.Substring(0, position).Split('\n').Length - 1;

        public void Mark(long nPosition, int nLength, object tag)
        {
            int start = ToControl(nPosition);
            _textEditor.Mark(start, ToControl(nPosition + nLength) - start, tag);
        }

        public void UnmarkAll(object tag) => _textEditor.UnmarkAll(tag);

        public void Select(long nPosition, int nLength)
        {
            int start = ToControl(nPosition), end = ToControl(nPosition + nLength);
            _textEditor.SetCaretPosition(end, true);
            _textEditor.SetSelection(new RangeSelection(start, end));
        }

        public void GetSelection(out long nPosition, out int nLength)
        {
            var selection = _textEditor.Selection[0];
            nPosition = FromControl(selection.Start);
            nLength = (int)(FromControl(selection.End) - nPosition);
        }

        public int ComparePositions(long nPosition1, long nPosition2) => nPosition1.CompareTo(nPosition2);

        public bool SelectOnlineState(IOnlineUIServices uiServices, out OnlineState onlineState)
        {
            onlineState = new OnlineState();
            return _editor != null && uiServices.SelectOnlineState(_editor.ProjectHandle, _editor.ObjectGuid, out onlineState);
        }
    }
}
