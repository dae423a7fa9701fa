// Stand-in for CODESYS: SynEdControl, the WinForms text editor control (text buffer, token-marker colouring, IntelliSense list, bracket matching, undo, selection).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Controls;

namespace _3S.CoDeSys.Controls.Controls
{
    /// <summary>Line and text access to the editor's text (offsets count a line break as one character).</summary>
    public class TextBuffer
    {
        private readonly SynEdControl _owner;
        private ITokenMarker _tokenMarker;
        private int[] _lineStarts;

        internal TextBuffer(SynEdControl owner)
        {
            _owner = owner;
        }

        public ITokenMarker TokenMarker
        {
            get => _tokenMarker;
            set
            {
                _tokenMarker = value;
                _owner.RecolorAll();
            }
        }

        private int[] LineStarts
        {
            get
            {
                if (_lineStarts == null)
                {
                    var starts = new List<int> { 0 };
                    var text = _owner.Text;
                    for (int i = 0; i < text.Length; i++)
                        if (text[i] == '\n')
                            starts.Add(i + 1);
                    _lineStarts = starts.ToArray();
                }
                return _lineStarts;
            }
        }

        internal void Invalidate() => _lineStarts = null;

        public int LineCount => LineStarts.Length;

        public int GetLineStartOffset(int line)
        {
            if (line < 0 || line >= LineCount)
                throw new ArgumentOutOfRangeException(nameof(line));
            return LineStarts[line];
        }

        public int GetLineEndOffset(int line) => GetLineStartOffset(line) + GetLineLength(line);

        public int GetLineLength(int line)
        {
            int start = GetLineStartOffset(line);
            return (line + 1 < LineCount ? LineStarts[line + 1] - 1 : _owner.Text.Length) - start;
        }

        public string GetLineText(int line) => _owner.Text.Substring(GetLineStartOffset(line), GetLineLength(line));

        public int FindLineByOffset(int offset)
        {
            if (offset < 0 || offset > _owner.Text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            int line = Array.BinarySearch(LineStarts, offset);
            return line >= 0 ? line : ~line - 1;
        }

        public string GetText(int offset, int length) => _owner.Text.Substring(offset, length);
    }

    /// <summary>The IntelliSense of a SynEdControl: its list, open while the control's IntelliSensePosition is 0 or more.</summary>
    public class IntelliSenseList
    {
        internal readonly ListBox ListBox;

        internal IntelliSenseList(ListBox listBox)
        {
            ListBox = listBox;
        }

        public IntelliSenseItem[] Items => ListBox.Items.Cast<IntelliSenseItem>().ToArray();

        public IntelliSenseItem SelectedItem => ListBox.SelectedItem as IntelliSenseItem;

        /// <summary>Selects the item that equals the text, else (unless bExact) the first that starts with it, ignoring case; none when no item does.</summary>
        public void SetSelection(string text, bool bExact)
        {
            var items = Items;
            int index = Array.FindIndex(items, i => string.Equals(i.MainText, text, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && !bExact)
                index = Array.FindIndex(items, i => i.MainText.StartsWith(text ?? string.Empty, StringComparison.OrdinalIgnoreCase));
            ListBox.SelectedIndex = index;
        }
    }

    public class SynEdControl : UserControl
    {
        private sealed class TokenCollector : ITokenHandler
        {
            public readonly List<Token> Tokens = new List<Token>();

            public void HandleToken(byte id, int offset, int length, Graphics graphics)
            {
                if (id == Token.END || length <= 0)
                    return;
                var token = new Token(id, offset, length);
                if (Tokens.Count > 0)
                {
                    token.Prev = Tokens[Tokens.Count - 1];
                    token.Prev.Next = token;
                }
                Tokens.Add(token);
            }
        }

        private readonly SynEdTextArea _area;
        private readonly ListBox _popup;
        private readonly Stack<string> _undo = new Stack<string>();
        private readonly Stack<string> _redo = new Stack<string>();
        private readonly Dictionary<int, List<Token>> _tokenCache = new Dictionary<int, List<Token>>();
        private readonly List<Tuple<int, int, object>> _marks = new List<Tuple<int, int, object>>();
        private readonly object _bracketTag = new object();
        private readonly Dictionary<FontStyle, Font> _fonts = new Dictionary<FontStyle, Font>();
        private string _text = string.Empty;
        private bool _internal;
        private char? _pendingInput;

        public SynEdControl()
        {
            _area = new SynEdTextArea { Dock = DockStyle.Fill, Name = "TextArea" };
            _area.CommandKeyHandler = OnCommandKey;
            _area.FormatReset = RecolorAll;
            _area.TextChanged += OnAreaTextChanged;
            _area.KeyPress += OnAreaKeyPress;
            _area.SelectionChanged += (s, e) => { if (!_internal) MarkBracketPair(); };
            _popup = new ListBox { Visible = false, Width = 260, Height = 140, IntegralHeight = false };
            _popup.DoubleClick += (s, e) => CloseIntelliSense(true);
            Controls.Add(_popup);
            Controls.Add(_area);
            Buffer = new TextBuffer(this);
            Properties = new Properties(this);
            IntelliSense = new IntelliSenseList(_popup);
            IntelliSensePosition = -1;
        }

        public event ContentModifyingEventHandler ContentModifying;
        public event ContentInsertedEventHandler ContentInserted;
        public event ContentRemovedEventHandler ContentRemoved;

        public Control TextArea => _area;
        public TextBuffer Buffer { get; }
        public Properties Properties { get; }
        public IntelliSenseList IntelliSense { get; }
        public int IntelliSensePosition { get; private set; }

        public bool AcceptsEnter { get; set; } = true;
        public bool AcceptsEscape { get; set; } = true;
        public bool ControlReturnForNewline { get; set; }
        public int FirstLine { get; set; }
        public int HorizontalOffset { get; set; }
        public bool MultiSelect { get; set; }
        public bool Overwrite { get; set; }
        public bool PaintReadOnlyState { get; set; }
        public bool ShowZoomButtons { get; set; }
        public bool SingleLineCueEvenIfFocused { get; set; }
        public string SingleLineCueText { get; set; } = string.Empty;

        public bool AcceptsTab
        {
            get => _area.AcceptsTab;
            set => _area.AcceptsTab = value;
        }

        public bool SingleLine
        {
            get => !_area.Multiline;
            set => _area.Multiline = !value;
        }

        public float ZoomFactor { get; set; } = 1F;

        public bool ReadOnly
        {
            get => _area.ReadOnly;
            set => _area.ReadOnly = value;
        }

        /// <summary>The text; line breaks are "\n". Setting it replaces the content and raises the content events.</summary>
        public override string Text
        {
            get => _text;
            set
            {
                if (_area == null)
                    return;
                var text = Normalize(value);
                if (text == _text)
                    return;
                Replace(0, _text.Length, text, false);
                _undo.Clear();
                _redo.Clear();
            }
        }

        public int CaretPosition
        {
            get => _area.SelectionStart + _area.SelectionLength;
            set => SetCaretPosition(value, false);
        }

        public void SetCaretPosition(int position, bool status)
        {
            _area.Select(Clamp(position), 0);
            if (status)
                _area.ScrollToCaret();
        }

        public Selection[] Selection
        {
            get => new Selection[] { new RangeSelection(_area.SelectionStart, _area.SelectionStart + _area.SelectionLength) };
            set
            {
                if (value != null && value.Length > 0)
                    SetSelection(value[0]);
            }
        }

        public void SetSelection(Selection selection)
        {
            int start = Clamp(selection.Start);
            _area.Select(start, Clamp(selection.End) - start);
        }

        public string GetSelectedText(Selection selection) => _text.Substring(selection.Start, selection.Length);

        public string SelectedText
        {
            get => _area == null ? string.Empty : _text.Substring(_area.SelectionStart, _area.SelectionLength);
            set
            {
                if (value != null)
                    ReplaceSelection(value);
            }
        }

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;
        public bool CanCut => !ReadOnly && _area.SelectionLength > 0;
        public bool CanCopy => _area.SelectionLength > 0;
        public bool CanDelete => !ReadOnly && (_area.SelectionLength > 0 || _area.SelectionStart < _text.Length);
        public bool CanSelectAll => _text.Length > 0;

        public bool CanPaste
        {
            get
            {
                try
                {
                    return !ReadOnly && Clipboard.ContainsText();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void Undo() => Restore(_undo, _redo);
        public void Redo() => Restore(_redo, _undo);

        public void Copy()
        {
            if (CanCopy)
                Clipboard.SetText(SelectedText);
        }

        public void Cut()
        {
            if (!CanCut)
                return;
            Copy();
            ReplaceSelection(string.Empty);
        }

        public void Paste()
        {
            if (CanPaste)
                ReplaceSelection(Normalize(Clipboard.GetText()));
        }

        public void Delete()
        {
            if (_area.SelectionLength > 0)
                ReplaceSelection(string.Empty);
            else if (_area.SelectionStart < _text.Length)
                Replace(_area.SelectionStart, 1, string.Empty, true);
        }

        public void SelectAll() => _area.SelectAll();

        public int FindScreenLineByOffset(int offset) => Buffer.FindLineByOffset(offset);

        public int GetScreenLineStartOffset(int screenLine) => Buffer.GetLineStartOffset(screenLine);

        /// <summary>The token that covers the given text offset, null where there is none.</summary>
        public Token GetToken(int position)
        {
            int line = Buffer.FindLineByOffset(position);
            return GetToken(line, position - Buffer.GetLineStartOffset(line));
        }

        /// <summary>The token of the line that covers the column, null where there is none.</summary>
        public Token GetToken(int line, int lineOffset)
        {
            return GetTokens(line).FirstOrDefault(t => t.Offset <= lineOffset && lineOffset < t.Offset + t.Length);
        }

        private List<Token> GetTokens(int line)
        {
            if (!_tokenCache.TryGetValue(line, out var tokens))
            {
                var collector = new TokenCollector();
                Buffer.TokenMarker?.MarkTokens(null, null, collector, line, Buffer.GetLineText(line), null, out _);
                _tokenCache[line] = tokens = collector.Tokens;
            }
            return tokens;
        }

        public void OpenIntelliSense(int position, IntelliSenseItem[] items, object tag)
        {
            IntelliSensePosition = position;
            _popup.BeginUpdate();
            _popup.Items.Clear();
            _popup.Items.AddRange(items ?? new IntelliSenseItem[0]);
            _popup.EndUpdate();
            if (_popup.Items.Count > 0)
                _popup.SelectedIndex = 0;
            var caret = _area.GetPositionFromCharIndex(Clamp(position));
            _popup.Location = new Point(Math.Max(0, Math.Min(caret.X, Width - _popup.Width)), caret.Y + _area.Font.Height + 2);
            _popup.Visible = true;
            _popup.BringToFront();
        }

        /// <summary>Closes the IntelliSense list; with bInsert the selected item replaces the word at IntelliSensePosition, and what was typed after the word stays before the caret.</summary>
        public void CloseIntelliSense(bool bInsert)
        {
            var item = IntelliSense.SelectedItem;
            int start = IntelliSensePosition;
            IntelliSensePosition = -1;
            _popup.Visible = false;
            if (!bInsert || item == null || start < 0 || start > _text.Length)
                return;
            int end = start;
            while (end < _text.Length && (char.IsLetterOrDigit(_text[end]) || _text[end] == '_'))
                end++;
            var insert = string.IsNullOrEmpty(item.InsertText) ? item.MainText : item.InsertText;
            int caret = Math.Max(CaretPosition, end);
            if (Replace(start, end - start, insert, true))
                _area.Select(caret + insert.Length - (end - start), 0);
        }

        /// <summary>Marks a range with a background colour until UnmarkAll is called with the same tag.</summary>
        public void Mark(int position, int length, object tag)
        {
            _marks.Add(Tuple.Create(position, length, tag));
            RecolorAll();
        }

        public void UnmarkAll(object tag)
        {
            _marks.RemoveAll(m => Equals(m.Item3, tag));
            RecolorAll();
        }

        /// <summary>Marks the bracket or block keyword at (or just before) the caret and the partner the token marker finds for it.</summary>
        private void MarkBracketPair()
        {
            var pair = new List<Tuple<int, int, object>>();
            int caret = Clamp(CaretPosition), line = Buffer.FindLineByOffset(caret), lineStart = Buffer.GetLineStartOffset(line);
            foreach (int column in new[] { caret - lineStart, caret - lineStart - 1 })
            {
                var token = column < 0 || Buffer.TokenMarker == null ? null : GetToken(line, column);
                if (token == null)
                    continue;
                Buffer.TokenMarker.FindMatchingBracket(this, line, column, true, out int offset, out int length);
                if (offset < 0)
                    continue;
                pair.Add(Tuple.Create(lineStart + token.Offset, token.Length, _bracketTag));
                pair.Add(Tuple.Create(offset, length, _bracketTag));
                break;
            }
            if (pair.SequenceEqual(_marks.Where(m => m.Item3 == _bracketTag)))
                return;
            _marks.RemoveAll(m => m.Item3 == _bracketTag);
            _marks.AddRange(pair);
            RecolorAll();
        }

        private bool OnCommandKey(Keys keyData)
        {
            if (IntelliSensePosition >= 0)
            {
                int count = _popup.Items.Count, index = _popup.SelectedIndex;
                switch (keyData)
                {
                    case Keys.Down: _popup.SelectedIndex = Math.Min(count - 1, index + 1); return true;
                    case Keys.Up: _popup.SelectedIndex = Math.Max(0, index - 1); return true;
                    case Keys.PageDown: _popup.SelectedIndex = Math.Min(count - 1, index + 8); return true;
                    case Keys.PageUp: _popup.SelectedIndex = Math.Max(0, index - 8); return true;
                    case Keys.Enter:
                    case Keys.Tab: CloseIntelliSense(true); return true;
                    case Keys.Escape: CloseIntelliSense(false); return true;
                }
            }
            switch (keyData)
            {
                case Keys.Control | Keys.Space: Buffer.TokenMarker?.OpenIntellisenseOnUserInput(this); return true;
                case Keys.Control | Keys.Z: Undo(); return true;
                case Keys.Control | Keys.Y: Redo(); return true;
                case Keys.Control | Keys.X: Cut(); return true;
                case Keys.Control | Keys.C: Copy(); return true;
                case Keys.Control | Keys.V: Paste(); return true;
                case Keys.Control | Keys.A: SelectAll(); return true;
                case Keys.Delete: Delete(); return true;
            }
            return false;
        }

        private void OnAreaKeyPress(object sender, KeyPressEventArgs e)
        {
            if (ReadOnly || (char.IsControl(e.KeyChar) && e.KeyChar != '\b' && e.KeyChar != '\r' && e.KeyChar != '\t'))
                return;
            var args = new CancelEventArgs();
            ContentModifying?.Invoke(this, args);
            if (args.Cancel || (Buffer.TokenMarker?.BeforeUserInput(this, e.KeyChar) ?? false))
            {
                e.Handled = true;
                return;
            }
            _undo.Push(_text);
            _redo.Clear();
            _pendingInput = char.IsControl(e.KeyChar) ? (char?)null : e.KeyChar;
        }

        /// <summary>A change typed into the text area: raises the content events for the changed range, then AfterUserInput.</summary>
        private void OnAreaTextChanged(object sender, EventArgs e)
        {
            if (_internal)
                return;
            var newText = Normalize(_area.Text);
            var oldText = _text;
            int prefix = 0;
            while (prefix < oldText.Length && prefix < newText.Length && oldText[prefix] == newText[prefix])
                prefix++;
            int suffix = 0;
            while (suffix < oldText.Length - prefix && suffix < newText.Length - prefix &&
                   oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix])
                suffix++;
            SetText(newText);
            RecolorAll();
            RaiseChanged(prefix, oldText.Substring(prefix, oldText.Length - prefix - suffix), newText.Substring(prefix, newText.Length - prefix - suffix));
            var input = _pendingInput;
            _pendingInput = null;
            if (input.HasValue)
                Buffer.TokenMarker?.AfterUserInput(this, input.Value);
            MarkBracketPair();
        }

        private void ReplaceSelection(string text) => Replace(_area.SelectionStart, _area.SelectionLength, text, true);

        /// <summary>Replaces a range: ContentModifying (cancellable), then the change, ContentRemoved and ContentInserted.</summary>
        private bool Replace(int start, int length, string text, bool undoable)
        {
            var args = new CancelEventArgs();
            ContentModifying?.Invoke(this, args);
            if (args.Cancel)
                return false;
            var oldText = _text;
            if (undoable)
            {
                _undo.Push(oldText);
                _redo.Clear();
            }
            SetText(oldText.Substring(0, start) + text + oldText.Substring(start + length));
            ShowText(start + text.Length);
            RaiseChanged(start, oldText.Substring(start, length), text);
            return true;
        }

        private void Restore(Stack<string> from, Stack<string> to)
        {
            if (from.Count == 0)
                return;
            var args = new CancelEventArgs();
            ContentModifying?.Invoke(this, args);
            if (args.Cancel)
                return;
            var oldText = _text;
            to.Push(oldText);
            SetText(from.Pop());
            ShowText(Math.Min(CaretPosition, _text.Length));
            RaiseChanged(0, oldText, _text);
        }

        private void RaiseChanged(int offset, string removed, string inserted)
        {
            if (removed.Length > 0)
                ContentRemoved?.Invoke(this, new ContentChangedEventArgs(offset, removed));
            if (inserted.Length > 0)
                ContentInserted?.Invoke(this, new ContentChangedEventArgs(offset, inserted));
        }

        private void SetText(string text)
        {
            _text = text;
            _tokenCache.Clear();
            Buffer.Invalidate();
        }

        /// <summary>Puts the text into the text area without raising the content events again.</summary>
        private void ShowText(int caret)
        {
            _internal = true;
            try
            {
                _area.Text = _text;
                _area.Select(Clamp(caret), 0);
            }
            finally
            {
                _internal = false;
            }
            RecolorAll();
            MarkBracketPair();
        }

        /// <summary>Colours every token by the syntax style of its id, and the marked ranges.</summary>
        internal void RecolorAll()
        {
            if (_area == null || _text.Length == 0)
                return;
            _internal = true;
            int selStart = _area.SelectionStart, selLength = _area.SelectionLength;
            try
            {
                _area.SelectAll();
                _area.SelectionColor = ForeColor;
                _area.SelectionFont = _area.Font;
                _area.SelectionBackColor = _area.BackColor;
                if (Buffer.TokenMarker != null)
                {
                    for (int line = 0; line < Buffer.LineCount; line++)
                    {
                        int lineStart = Buffer.GetLineStartOffset(line);
                        foreach (var token in GetTokens(line))
                        {
                            var style = Properties.SyntaxStyles[token.Id];
                            if (style == null)
                                continue;
                            _area.Select(lineStart + token.Offset, token.Length);
                            _area.SelectionColor = style.ForeColor;
                            if (style.FontStyle != FontStyle.Regular)
                            {
                                if (!_fonts.TryGetValue(style.FontStyle, out var font))
                                    _fonts[style.FontStyle] = font = new Font(_area.Font, style.FontStyle);
                                _area.SelectionFont = font;
                            }
                        }
                    }
                }
                foreach (var mark in _marks.Where(m => m.Item1 >= 0 && m.Item1 + m.Item2 <= _text.Length))
                {
                    _area.Select(mark.Item1, mark.Item2);
                    _area.SelectionBackColor = Color.LightSalmon;
                    // Mono's RichTextBox draws no back colour: the marked text gets a colour of its own too.
                    _area.SelectionColor = Color.OrangeRed;
                }
            }
            catch (Exception)
            {
                // colouring is cosmetic
            }
            finally
            {
                _area.Select(selStart, selLength);
                _internal = false;
            }
        }

        private int Clamp(int position) => Math.Max(0, Math.Min(position, _text.Length));

        private static string Normalize(string text) => (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
    }
}
