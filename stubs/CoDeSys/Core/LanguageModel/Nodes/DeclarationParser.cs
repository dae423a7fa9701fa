// Stand-in for CODESYS: parser of IEC 61131-3 declaration text (VAR_... END_VAR blocks) into language model nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace _3S.CoDeSys.Core.LanguageModel.Nodes
{
    public static class DeclarationParser
    {
        private enum Kind { Word, Number, String, Pragma, Symbol }

        private sealed class Tok
        {
            public Kind Kind;
            public string Text;
            public int Offset;
            public int End => Offset + Text.Length;
            public bool Is(string symbol) => Kind == Kind.Symbol && Text == symbol;
            public bool IsWord(string word) => Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private static readonly HashSet<string> Elementary = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
            "REAL", "LREAL", "STRING", "WSTRING", "TIME", "LTIME", "DATE", "TOD", "TIME_OF_DAY", "DT", "DATE_AND_TIME",
            "POINTER", "REFERENCE", "TO", "OF", "__XWORD", "__UXINT", "__XINT", "__SYSTEM"
        };

        private static readonly HashSet<string> BlockQualifiers = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CONSTANT", "RETAIN", "PERSISTENT", "EXTERN", "PUBLIC", "PRIVATE", "PROTECTED", "INTERNAL", "STAT", "TEMP"
        };

        /// <summary>Parses declaration text; never returns null (empty text gives an empty sequence).</summary>
        public static SequenceStatementNode Parse(string source)
        {
            source = source ?? string.Empty;
            var toks = Lex(source);
            var statements = new List<IStatement>();
            var pragmas = new List<Tok>();
            int i = 0;
            while (i < toks.Count)
            {
                var t = toks[i];
                if (t.Kind == Kind.Pragma)
                {
                    pragmas.Add(t);
                    i++;
                }
                else if (IsBlockStart(t))
                {
                    statements.Add(ParseBlock(source, toks, ref i, pragmas));
                    pragmas.Clear();
                }
                else
                {
                    i++;
                }
            }
            statements.AddRange(pragmas.Select(p => new PragmaStatementNode(p.Text, new SourcePosition(p.Offset, p.Text.Length))));
            return new SequenceStatementNode(source, statements.ToArray());
        }

        /// <summary>A declared name; a malformed one such as "1x" is kept so that checks can reject it.</summary>
        private static bool IsName(Tok t) => t.Kind == Kind.Word || t.Kind == Kind.Number;

        private static bool IsBlockStart(Tok t)
        {
            return t.Kind == Kind.Word && (t.IsWord("VAR") || t.Text.StartsWith("VAR_", StringComparison.OrdinalIgnoreCase) && !t.IsWord("VAR_INFO"));
        }

        private static VariableDeclarationListNode ParseBlock(string source, List<Tok> toks, ref int i, List<Tok> pragmas)
        {
            int start = pragmas.Count > 0 ? pragmas[0].Offset : toks[i].Offset;
            var kind = new StringBuilder(toks[i].Text.ToUpperInvariant());
            i++;
            while (i < toks.Count && toks[i].Kind == Kind.Word && BlockQualifiers.Contains(toks[i].Text))
                kind.Append(' ').Append(toks[i++].Text.ToUpperInvariant());

            var decls = new List<VariableDeclarationNode>();
            var declPragmas = new List<string>();
            int end = toks[i - 1].End;
            while (i < toks.Count && !toks[i].IsWord("END_VAR"))
            {
                if (toks[i].Kind == Kind.Pragma)
                {
                    declPragmas.Add(toks[i++].Text);
                    continue;
                }
                if (!IsName(toks[i]))
                {
                    i++;
                    continue;
                }
                decls.Add(ParseDeclaration(source, toks, ref i, declPragmas.ToArray()));
                declPragmas.Clear();
                end = toks[i - 1].End;
            }
            if (i < toks.Count)
                end = toks[i++].End;
            var attributes = pragmas.Select(p => p.Text).Concat(declPragmas).ToArray();
            return new VariableDeclarationListNode(kind.ToString(), attributes, decls.ToArray(), new SourcePosition(start, end - start));
        }

        private static VariableDeclarationNode ParseDeclaration(string source, List<Tok> toks, ref int i, string[] attributes)
        {
            int start = toks[i].Offset;
            var names = new List<string> { toks[i++].Text };
            while (i + 1 < toks.Count && toks[i].Is(",") && IsName(toks[i + 1]))
            {
                names.Add(toks[i + 1].Text);
                i += 2;
            }
            if (i < toks.Count && toks[i].IsWord("AT"))
                while (i < toks.Count && !toks[i].Is(":") && !toks[i].Is(";") && !toks[i].IsWord("END_VAR"))
                    i++;

            List<Tok> typeToks = new List<Tok>(), initToks = null;
            bool hasColon = i < toks.Count && toks[i].Is(":");
            if (hasColon)
                i++;
            var current = typeToks;
            int depth = 0;
            while (i < toks.Count && !(depth == 0 && (toks[i].Is(";") || toks[i].IsWord("END_VAR"))))
            {
                var t = toks[i++];
                if (t.Is("(") || t.Is("[")) depth++;
                else if (t.Is(")") || t.Is("]")) depth--;
                if (depth == 0 && t.Is(":=") && initToks == null)
                {
                    current = initToks = new List<Tok>();
                    continue;
                }
                if (t.Kind != Kind.Pragma)
                    current.Add(t);
            }
            if (i < toks.Count && toks[i].Is(";"))
                i++;

            string typeText = Slice(source, typeToks);
            var type = hasColon ? ParseType(source, typeToks) : null;
            var init = initToks != null && initToks.Count > 0 ? ParseExpression(source, initToks) : null;
            int end = toks[i - 1].End;
            return new VariableDeclarationNode(names.ToArray(), type, typeText, init, attributes, new SourcePosition(start, end - start));
        }

        private static ICompiledType ParseType(string source, List<Tok> toks)
        {
            if (toks.Count == 0 || toks[0].Kind != Kind.Word)
                return null;
            if (toks[0].IsWord("ARRAY"))
            {
                if (toks.Count < 4 || !toks[1].Is("["))
                    return null;
                int depth = 0, close = -1;
                for (int k = 1; k < toks.Count && close < 0; k++)
                {
                    if (toks[k].Is("[") || toks[k].Is("(")) depth++;
                    else if ((toks[k].Is("]") || toks[k].Is(")")) && --depth == 0) close = k;
                }
                if (close < 0 || close + 2 > toks.Count || !toks[close + 1].IsWord("OF"))
                    return null;
                var dims = new List<IArrayDimension>();
                foreach (var part in SplitTopLevel(toks.GetRange(2, close - 2), ","))
                {
                    var bounds = SplitTopLevel(part, "..");
                    if (bounds.Count != 2 || bounds[0].Count == 0 || bounds[1].Count == 0)
                        return null;
                    dims.Add(new ArrayDimension(ParseExpression(source, bounds[0]), ParseExpression(source, bounds[1])));
                }
                var element = ParseType(source, toks.GetRange(close + 2, toks.Count - close - 2));
                return element == null || dims.Count == 0 ? null : new ArrayTypeNode(dims.ToArray(), element);
            }
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var t in toks)
            {
                if (prev != null && prev.Kind == Kind.Word && t.Kind == Kind.Word)
                    sb.Append(' ');
                sb.Append(t.Kind == Kind.Word && Elementary.Contains(t.Text) ? t.Text.ToUpperInvariant() : t.Text);
                prev = t;
            }
            return new NamedType(sb.ToString());
        }

        private static IExpression ParseExpression(string source, List<Tok> toks)
        {
            var text = Slice(source, toks);
            var pos = new SourcePosition(toks[0].Offset, toks[toks.Count - 1].End - toks[0].Offset);
            bool dottedName = toks[0].Kind == Kind.Word && toks.Count % 2 == 1 &&
                              toks.Select((t, k) => k % 2 == 0 ? t.Kind == Kind.Word : t.Is(".")).All(b => b);
            if (dottedName && !toks[0].IsWord("TRUE") && !toks[0].IsWord("FALSE"))
                return new VariableExpressionNode(text, pos);
            bool literal = toks.Count == 1 || (toks.Count == 2 && (toks[0].Is("-") || toks[0].Is("+")) && toks[1].Kind == Kind.Number)
                           || toks[0].Is("(") || toks[0].Is("[");
            return literal ? (IExpression)new LiteralExpressionNode(text, pos) : new OperatorExpressionNode(text, pos);
        }

        private static List<List<Tok>> SplitTopLevel(List<Tok> toks, string separator)
        {
            var parts = new List<List<Tok>> { new List<Tok>() };
            int depth = 0;
            foreach (var t in toks)
            {
                if (t.Is("(") || t.Is("[")) depth++;
                else if (t.Is(")") || t.Is("]")) depth--;
                if (depth == 0 && t.Is(separator))
                    parts.Add(new List<Tok>());
                else
                    parts[parts.Count - 1].Add(t);
            }
            return parts;
        }

        private static string Slice(string source, List<Tok> toks)
        {
            return toks.Count == 0 ? string.Empty : source.Substring(toks[0].Offset, toks[toks.Count - 1].End - toks[0].Offset).Trim();
        }

        private static List<Tok> Lex(string s)
        {
            var toks = new List<Tok>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '/')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    continue;
                }
                if ((c == '(' || c == '/') && i + 1 < s.Length && s[i + 1] == '*')
                {
                    char closer = c == '(' ? ')' : '/';
                    int depth = 0;
                    while (i < s.Length)
                    {
                        if (i + 1 < s.Length && s[i] == c && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < s.Length && s[i] == '*' && s[i + 1] == closer) { i += 2; if (--depth == 0) break; }
                        else i++;
                    }
                    continue;
                }
                Kind kind;
                if (c == '{')
                {
                    kind = Kind.Pragma;
                    bool quoted = false;
                    while (++i < s.Length && (quoted || s[i] != '}'))
                        if (s[i] == '\'') quoted = !quoted;
                    if (i >= s.Length)
                    {
                        i = s.IndexOf('}', start);
                        if (i < 0) i = s.Length - 1;
                    }
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    kind = Kind.String;
                    i++;
                    while (i < s.Length && s[i] != c)
                        i += s[i] == '$' ? 2 : 1;
                    i = Math.Min(i + 1, s.Length);
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    kind = Kind.Word;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    if (i < s.Length && s[i] == '#')
                    {
                        kind = Kind.Number;
                        i = ScanLiteralTail(s, i + 1, true);
                    }
                }
                else if (char.IsDigit(c))
                {
                    kind = Kind.Number;
                    i = ScanLiteralTail(s, i, false);
                }
                else
                {
                    kind = Kind.Symbol;
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                    i += two == ":=" || two == ".." || two == "=>" || two == "<=" || two == ">=" || two == "<>" ? 2 : 1;
                }
                toks.Add(new Tok { Kind = kind, Text = s.Substring(start, i - start), Offset = start });
            }
            return toks;
        }

        /// <summary>Digits, letters, '_', '#', ':' and '.' of a number or typed literal, stopping before "..".</summary>
        private static int ScanLiteralTail(string s, int i, bool typed)
        {
            while (i < s.Length)
            {
                char c = s[i];
                if (c == '.' && (i + 1 >= s.Length || s[i + 1] == '.' || !char.IsLetterOrDigit(s[i + 1])))
                    break;
                if (char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '.' || (c == ':' && typed) ||
                    ((c == '-' || c == '+') && i >= 2 && (s[i - 1] == 'e' || s[i - 1] == 'E') && char.IsDigit(s[i - 2])))
                {
                    typed |= c == '#';
                    i++;
                }
                else
                    break;
            }
            return i;
        }
    }
}
