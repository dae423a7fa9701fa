// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: the FTL tokenizer (identifiers, keywords, numbers, strings, pragmas, operators; // and (* *) comments).
using System;
using System.Collections.Generic;

namespace CSharpWrapperZalleviaTeachLanguage.Checking
{
    internal enum TokenKind
    {
        End, Identifier, Keyword, Number, String, Pragma, Colon, Semicolon, Comma, LParen, RParen,
        LBracket, RBracket, Dot, DotDot, Assign, Operator
    }

    internal class Token
    {
        public TokenKind kind;
        public string text;
        public int line;
        public int col;

        public bool Is(string keyword) => kind == TokenKind.Keyword && string.Equals(text, keyword, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] keywords) => Array.Exists(keywords, Is);
    }

    internal static class Lexer
    {
        public static readonly Dictionary<TokenKind, string> KindNames = new Dictionary<TokenKind, string>
        {
            { TokenKind.End, "end of text" }, { TokenKind.Identifier, "identifier" }, { TokenKind.Keyword, "keyword" },
            { TokenKind.Number, "number" }, { TokenKind.String, "string" }, { TokenKind.Pragma, "{...}" },
            { TokenKind.Colon, ":" }, { TokenKind.Semicolon, ";" }, { TokenKind.Comma, "," }, { TokenKind.LParen, "(" },
            { TokenKind.RParen, ")" }, { TokenKind.LBracket, "[" }, { TokenKind.RBracket, "]" }, { TokenKind.Dot, "." },
            { TokenKind.DotDot, ".." }, { TokenKind.Assign, ":=" }, { TokenKind.Operator, "operator" }
        };

        public static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AND", "ARRAY", "CALL", "CLASS", "CONST", "CONTINUE", "DO", "ELSE", "ELSIF", "END_CLASS", "END_FUNCTION",
            "END_FUNCTION_BLOCK", "END_IF", "END_LOOP", "END_METHOD", "END_PROGRAM", "END_STRUCT", "END_TYPE", "END_VAR",
            "END_WHILE", "EXIT", "EXTENDS", "EXTERN", "FALSE", "FUNCTION", "FUNCTION_BLOCK", "GOTO", "HIGH", "IF", "INTERNAL",
            "IS_MAPPED", "KILL", "LABEL", "LOOP", "LOW", "MAP", "MAPTO", "METHOD", "MOD", "NOT", "OF", "OR", "PRIVATE",
            "PROGRAM", "PROTECTED", "PUBLIC", "READONLY", "RETURN", "RUN", "STR", "STRUCT", "THEN", "TRUE", "TYPE", "VAR",
            "VAR_EXTERNAL", "VAR_GLOBAL", "VAR_IN_OUT", "VAR_INPUT", "VAR_OUTPUT", "WAIT", "WHILE", "XOR"
        };

        /// <summary>Splits the text into tokens with 0-based line and column; the list ends with an End token.</summary>
        public static List<Token> Tokenize(string text)
        {
            text = text ?? "";
            var tokens = new List<Token>();
            int i = 0, line = 0, lineStart = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\n') { i++; line++; lineStart = i; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int start = i, startLine = line, startCol = i - lineStart;
                TokenKind kind;
                if (c == '/' && At(text, i + 1, '/'))
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    continue;
                }
                if (c == '(' && At(text, i + 1, '*') || c == '{')
                {
                    string close = c == '{' ? "}" : "*)";
                    int end = text.IndexOf(close, i + 1, StringComparison.Ordinal);
                    end = end < 0 ? text.Length : end + close.Length;
                    for (; i < end; i++)
                        if (text[i] == '\n') { line++; lineStart = i + 1; }
                    if (c == '(') continue;
                    kind = TokenKind.Pragma;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    kind = Keywords.Contains(text.Substring(start, i - start)) ? TokenKind.Keyword : TokenKind.Identifier;
                }
                else if (char.IsDigit(c))
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '#'
                           || text[i] == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1]))) i++;
                    kind = TokenKind.Number;
                }
                else if (c == '\'' || c == '"')
                {
                    int end = text.IndexOf(c, i + 1);
                    i = end < 0 ? text.Length : end + 1;
                    kind = TokenKind.String;
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    i += two == ":=" || two == ".." || two == "<=" || two == ">=" || two == "<>" ? 2 : 1;
                    switch (text.Substring(start, i - start))
                    {
                        case ":": kind = TokenKind.Colon; break;
                        case ";": kind = TokenKind.Semicolon; break;
                        case ",": kind = TokenKind.Comma; break;
                        case "(": kind = TokenKind.LParen; break;
                        case ")": kind = TokenKind.RParen; break;
                        case "[": kind = TokenKind.LBracket; break;
                        case "]": kind = TokenKind.RBracket; break;
                        case ".": kind = TokenKind.Dot; break;
                        case "..": kind = TokenKind.DotDot; break;
                        case ":=": kind = TokenKind.Assign; break;
                        default: kind = TokenKind.Operator; break;
                    }
                }
                tokens.Add(new Token { kind = kind, text = text.Substring(start, i - start), line = startLine, col = startCol });
            }
            tokens.Add(new Token { kind = TokenKind.End, text = "", line = line, col = i - lineStart });
            return tokens;
        }

        private static bool At(string text, int i, char c) => i < text.Length && text[i] == c;
    }
}
