// Stand-in for CODESYS: the text editor's supporting types (selections, content events, tokens, token markers, syntax styles, IntelliSense items, split and tab controls).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace _3S.CoDeSys.Controls.Controls
{
    public class Selection
    {
        public Selection(int start, int end)
        {
            Start = Math.Min(start, end);
            End = Math.Max(start, end);
        }

        public int Start { get; }
        public int End { get; }
        public int Length => End - Start;
    }

    public class RangeSelection : Selection
    {
        public RangeSelection(int start, int end) : base(start, end) { }
    }

    public class ContentChangedEventArgs : EventArgs
    {
        public ContentChangedEventArgs(int offset, string text)
        {
            Offset = offset;
            Text = text;
        }

        public int Offset { get; }
        public int Length => Text.Length;
        public string Text { get; }
    }

    public delegate void ContentModifyingEventHandler(object sender, CancelEventArgs e);
    public delegate void ContentInsertedEventHandler(object sender, ContentChangedEventArgs e);
    public delegate void ContentRemovedEventHandler(object sender, ContentChangedEventArgs e);

    /// <summary>A run of characters of one line that a token marker reported; Offset is the column in the line.</summary>
    public class Token
    {
        /// <summary>The id of the zero-length token that ends every line.</summary>
        public const byte END = 255;

        public Token(byte id, int offset, int length)
        {
            Id = id;
            Offset = offset;
            Length = length;
        }

        public byte Id { get; }
        public int Offset { get; }
        public int Length { get; }
        public Token Next { get; internal set; }
        public Token Prev { get; internal set; }
    }

    public interface ITokenHandler
    {
        void HandleToken(byte id, int offset, int length, Graphics graphics);
    }

    public class QuickTipData
    {
        public string Text { get; set; }
    }

    /// <summary>The language support of a SynEdControl: colouring (MarkTokens) and reactions to user input.</summary>
    public interface ITokenMarker
    {
        string NoWordSep { get; }
        string WordBreakChars { get; }
        object MarkTokens(object prevContext, object currentContext, ITokenHandler tokenHandler, int nLine, string stLine, Graphics graphics, out bool bNextLineRequested);
        bool BeforeUserInput(SynEdControl control, char ch);
        bool AfterUserInput(SynEdControl syned, char ch);
        bool AfterKeyDown(SynEdControl syned, KeyEventArgs e);
        string AutoIndent(SynEdControl control, int nLine);
        int GetIndentForLine(SynEdControl control, int nLine);
        void FindMatchingBracket(SynEdControl control, int line, int lineOffset, bool cancelIfTooSlow, out int bracketOffset, out int bracketLength);
        bool OpenIntellisenseOnUserInput(SynEdControl syned);
        bool ReplaceIntelliSenseToken(SynEdControl syned, Token token);
        void QueryStartQuickTip(SynEdControl syned, int position);
        bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition);
    }

    public class SyntaxStyle
    {
        public SyntaxStyle(Properties properties, Color foreColor, Color backColor, FontStyle fontStyle)
        {
            ForeColor = foreColor;
            BackColor = backColor;
            FontStyle = fontStyle;
            properties?.OnStyleChanged();
        }

        public Color ForeColor { get; }
        public Color BackColor { get; }
        public FontStyle FontStyle { get; }
    }

    /// <summary>Display properties of a SynEdControl; SyntaxStyles is indexed by token id.</summary>
    public class Properties
    {
        private readonly SynEdControl _owner;

        internal Properties(SynEdControl owner)
        {
            _owner = owner;
        }

        public SyntaxStyle[] SyntaxStyles { get; } = new SyntaxStyle[256];

        internal void OnStyleChanged() => _owner?.RecolorAll();
    }

    public class IntelliSenseItem
    {
        public IntelliSenseItem(Icon icon, string mainText, string secondaryText, string insertText, string toolTip)
        {
            Icon = icon;
            MainText = mainText;
            SecondaryText = secondaryText;
            InsertText = insertText;
            ToolTip = toolTip;
        }

        public Icon Icon { get; }
        public string MainText { get; }
        public string SecondaryText { get; }
        public string InsertText { get; }
        public string ToolTip { get; }

        public override string ToString() => string.IsNullOrEmpty(SecondaryText) ? MainText : MainText + "   (" + SecondaryText + ")";
    }

    public class SplitContainerEx : SplitContainer
    {
        public double RestoredSplitterRatio { get; set; }
    }

    public class VerticalTabControl : TabControl
    {
        public VerticalTabControl()
        {
            Multiline = true;
            Alignment = TabAlignment.Left;
        }
    }
}
