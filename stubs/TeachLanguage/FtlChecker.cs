// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: the FTL checker that parses API sources, variable declarations and statements and reports what it finds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSharpWrapperZalleviaTeachLanguage.Checking
{
    internal class FtlChecker
    {
        public const int ERR_SYNTAX = 1, ERR_UNKNOWN_TYPE = 2, ERR_DUPLICATE = 3, ERR_UNKNOWN_IDENTIFIER = 4,
            ERR_UNCLOSED_BLOCK = 5, ERR_UNMATCHED_BLOCK = 6, ERR_GLOBALS_NOT_ALLOWED = 7;

        private static readonly string[] BuiltinTypes = { "BOOL", "DINT", "REAL", "STRING", "FTL_STRING", "VOID" };
        private static readonly string[] SectionWords = { "VAR", "VAR_GLOBAL", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_EXTERNAL", "END_VAR" };
        private static readonly string[][] Blocks = { new[] { "IF", "END_IF" }, new[] { "WHILE", "END_WHILE" }, new[] { "LOOP", "END_LOOP" } };

        private class ParseError : Exception
        {
            public readonly int Code;
            public readonly Token At;
            public readonly AdditionalDebugInfo[] Infos;
            public ParseError(int code, string message, Token at, AdditionalDebugInfo[] infos) : base(message) { Code = code; At = at; Infos = infos; }
        }

        private readonly errorLoggingCallback callback;
        public readonly FtlTree Tree = new FtlTree();
        public readonly List<FtlVar> Variables = new List<FtlVar>();
        /// <summary>Names declared by the API sources: types, functions, enum values and global variables.</summary>
        public readonly Dictionary<string, string> ApiNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public int Count { get; private set; }

        private readonly HashSet<string> knownTypes = new HashSet<string>(BuiltinTypes, StringComparer.OrdinalIgnoreCase);
        private readonly List<Tuple<Token, string>> deferredTypeRefs = new List<Tuple<Token, string>>();
        private bool deferTypes;
        private string file = "";
        private filetype fileType;
        private List<Token> toks;
        private int pos;

        public FtlChecker(errorLoggingCallback callback) { this.callback = callback; }

        private void Report(int code, string message, Token at, params AdditionalDebugInfo[] infos) => Report(code, message, file, fileType, at, infos);

        private void Report(int code, string message, string fileName, filetype type, Token at, AdditionalDebugInfo[] infos)
        {
            Count++;
            callback?.Invoke(new ErrorLog
            {
                code = code, error_string = message, filename = fileName, filetype = type,
                line = at?.line ?? -1, column = at?.col ?? -1, additionalDebugInfos = infos.ToList()
            });
        }

        #region cursor

        private Token Peek => toks[pos];
        private Token Next() => pos < toks.Count - 1 ? toks[pos++] : toks[pos];
        private void SkipPragmas() { while (Peek.kind == TokenKind.Pragma) Next(); }

        private ParseError Error(string message, TokenKind expected, Token got) =>
            new ParseError(ERR_SYNTAX, message, got, new AdditionalDebugInfo[] { new AdditionalDebugInfoExpectedTokenType((int)expected), new AdditionalDebugInfoGotTokenType((int)got.kind) });

        private Token Expect(TokenKind kind)
        {
            if (Peek.kind != kind)
                throw Error($"'{Lexer.KindNames[kind]}' expected but '{Peek.text}' found", kind, Peek);
            return Next();
        }

        private Token ExpectKeyword(string keyword)
        {
            if (!Peek.Is(keyword))
                throw Error($"'{keyword}' expected but '{Peek.text}' found", TokenKind.Keyword, Peek);
            return Next();
        }

        #endregion

        #region API sources

        public void ParseApis(IEnumerable<api> apis)
        {
            deferTypes = true;
            foreach (api a in apis ?? Enumerable.Empty<api>())
                if (a != null) ParseApi(a);
            deferTypes = false;
            foreach (var reference in deferredTypeRefs)
            {
                file = reference.Item2;
                CheckType(reference.Item1);
            }
        }

        private void ParseApi(api a)
        {
            file = a.api_filename ?? "";
            fileType = filetype.FILETYPE_API;
            toks = Lexer.Tokenize(a.api_source);
            pos = 0;
            while (Peek.kind != TokenKind.End)
            {
                int start = pos;
                try
                {
                    Token t = Peek;
                    if (t.Is("CLASS")) ParseClass(a);
                    else if (t.Is("FUNCTION")) ParseFunction("FUNCTION", "END_FUNCTION", a, ApiNames, Tree.functions);
                    else if (t.Is("TYPE")) ParseEnums(a);
                    else if (t.Is("VAR_GLOBAL"))
                    {
                        if (!a.has_var_global_allowed)
                            throw new ParseError(ERR_GLOBALS_NOT_ALLOWED, "VAR_GLOBAL is not allowed in this source", t, new AdditionalDebugInfo[0]);
                        Next();
                        if (Peek.Is("EXTERN")) Next();
                        foreach (var decl in ParseDeclarations())
                            if (Declare(decl.Item1, "variable", ApiNames))
                                Tree.globalVars.Add(new FtlGlobalVar { name = decl.Item1.text, type = decl.Item2 });
                        ExpectKeyword("END_VAR");
                    }
                    else if (t.kind == TokenKind.Pragma) Next();
                    else throw Error($"CLASS, FUNCTION, TYPE or VAR_GLOBAL expected but '{t.text}' found", TokenKind.Keyword, t);
                }
                catch (ParseError e)
                {
                    Report(e.Code, e.Message, e.At, e.Infos);
                    if (pos == start) Next();
                    while (Peek.kind != TokenKind.End && !Peek.IsAny("CLASS", "FUNCTION", "TYPE", "VAR_GLOBAL")) Next();
                }
            }
        }

        private void ParseClass(api a)
        {
            ExpectKeyword("CLASS");
            Token name = Expect(TokenKind.Identifier);
            var cls = new FtlClass { name = name.text, source = a };
            if (Peek.Is("EXTENDS"))
            {
                Next();
                Token baseName = Expect(TokenKind.Identifier);
                cls.baseName = baseName.text;
                CheckType(baseName);
            }
            if (Declare(name, "type", ApiNames))
            {
                knownTypes.Add(cls.name);
                Tree.types.Add(cls);
            }
            var memberNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (!Peek.Is("END_CLASS"))
            {
                if (Peek.Is("VAR"))
                {
                    Next();
                    while (Peek.IsAny("PUBLIC", "PRIVATE", "PROTECTED")) Next();
                    foreach (var decl in ParseDeclarations())
                        if (Declare(decl.Item1, "member", memberNames))
                            cls.members.Add(new FtlParam { name = decl.Item1.text, type = decl.Item2, section = "VAR" });
                    ExpectKeyword("END_VAR");
                }
                else if (Peek.Is("METHOD")) ParseFunction("METHOD", "END_METHOD", a, memberNames, cls.methods);
                else if (Peek.kind == TokenKind.Pragma) Next();
                else throw Error($"'END_CLASS' expected but '{Peek.text}' found", TokenKind.Keyword, Peek);
            }
            Next();
        }

        private void ParseFunction(string keyword, string endKeyword, api a, Dictionary<string, string> scope, List<FtlFunction> into)
        {
            ExpectKeyword(keyword);
            var function = new FtlFunction { source = a };
            for (; Peek.IsAny("EXTERN", "DO") || Peek.kind == TokenKind.Pragma; Next())
                function.isDo |= Peek.Is("DO");
            Token name = Expect(TokenKind.Identifier);
            function.signature.name = name.text;
            SkipPragmas();
            if (Peek.kind == TokenKind.Colon)
            {
                Next();
                function.signature.returnType = ParseType(false);
            }
            var paramNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (!Peek.Is(endKeyword))
            {
                if (Peek.IsAny("VAR_INPUT", "VAR_IN_OUT", "VAR_OUTPUT", "VAR"))
                {
                    string section = Next().text.ToUpperInvariant();
                    foreach (var decl in ParseDeclarations())
                        if (Declare(decl.Item1, "parameter", paramNames))
                            function.signature.parameters.Add(new FtlParam { name = decl.Item1.text, type = decl.Item2, section = section });
                    ExpectKeyword("END_VAR");
                }
                else if (Peek.kind == TokenKind.Pragma) Next();
                else throw Error($"'{endKeyword}' expected but '{Peek.text}' found", TokenKind.Keyword, Peek);
            }
            Next();
            if (Declare(name, keyword.ToLowerInvariant(), scope))
                into.Add(function);
        }

        private void ParseEnums(api a)
        {
            ExpectKeyword("TYPE");
            while (Peek.kind == TokenKind.Identifier)
            {
                Token name = Next();
                Expect(TokenKind.Colon);
                Expect(TokenKind.LParen);
                var enumType = new FtlEnum { name = name.text, source = a };
                int value = 0;
                do
                {
                    Token valueName = Expect(TokenKind.Identifier);
                    if (Peek.kind == TokenKind.Assign)
                    {
                        Next();
                        Token number = Expect(TokenKind.Number);
                        if (!int.TryParse(number.text, out value))
                            throw Error($"'{number.text}' is no enum value", TokenKind.Number, number);
                    }
                    if (Declare(valueName, "enum value", ApiNames))
                        enumType.enumvalues.Add(new FtlEnumValue { name = valueName.text, value = value++ });
                } while (Peek.kind == TokenKind.Comma && Next() != null);
                Expect(TokenKind.RParen);
                if (Peek.kind == TokenKind.Semicolon) Next();
                if (Declare(name, "type", ApiNames))
                {
                    knownTypes.Add(enumType.name);
                    Tree.types.Add(enumType);
                }
            }
            ExpectKeyword("END_TYPE");
        }

        #endregion

        #region declarations

        /// <summary>Declarations up to the next token that is no identifier (API form, newlines don't matter).</summary>
        private List<Tuple<Token, FtlType>> ParseDeclarations()
        {
            var result = new List<Tuple<Token, FtlType>>();
            while (Peek.kind == TokenKind.Identifier)
                result.AddRange(ParseDeclaration(false));
            return result;
        }

        /// <summary>name {, name} : [MAPTO] type [{pragma}] [:= value] [;]; an initial value only in a variable text.</summary>
        private IEnumerable<Tuple<Token, FtlType>> ParseDeclaration(bool variableText)
        {
            var names = new List<Token> { Expect(TokenKind.Identifier) };
            while (Peek.kind == TokenKind.Comma)
            {
                Next();
                names.Add(Expect(TokenKind.Identifier));
            }
            Expect(TokenKind.Colon);
            FtlType type = ParseType(true);
            SkipPragmas();
            if (variableText && Peek.kind == TokenKind.Assign)
                while (Peek.kind != TokenKind.End && Peek.kind != TokenKind.Semicolon) Next();
            if (Peek.kind == TokenKind.Semicolon) Next();
            return names.Select(n => Tuple.Create(n, type));
        }

        private FtlType ParseType(bool allowArray)
        {
            if (Peek.Is("MAPTO"))
            {
                Next();
                FtlType target = ParseType(false);
                return new FtlMapTo { name = "MAPTO " + target.name, target = target };
            }
            if (allowArray && Peek.Is("ARRAY"))
            {
                Next();
                Expect(TokenKind.LBracket);
                int lower = ParseInt(), upper;
                if (Peek.kind == TokenKind.DotDot)
                {
                    Next();
                    upper = ParseInt();
                }
                else
                {
                    upper = lower - 1;
                    lower = 0;
                }
                if (upper < lower)
                    throw Error($"array bounds {lower}..{upper} are empty", TokenKind.Number, toks[pos - 1]);
                Expect(TokenKind.RBracket);
                ExpectKeyword("OF");
                FtlType element = ParseType(false);
                return new FtlArray { name = $"ARRAY[{lower}..{upper}] OF {element.name}", lowerBound = lower, upperBound = upper, type = element };
            }
            Token name = Expect(TokenKind.Identifier);
            string text = name.text;
            if (Peek.kind == TokenKind.LParen)
            {
                Next();
                text += "(" + Expect(TokenKind.Number).text + ")";
                Expect(TokenKind.RParen);
            }
            CheckType(name);
            return new FtlBaseType { name = text };
        }

        private int ParseInt()
        {
            Token minus = Peek.kind == TokenKind.Operator && Peek.text == "-" ? Next() : null;
            Token digits = Expect(TokenKind.Number);
            if (!int.TryParse((minus != null ? "-" : "") + digits.text, out int value))
                throw Error($"'{digits.text}' is no array bound", TokenKind.Number, digits);
            return value;
        }

        private void CheckType(Token name)
        {
            if (deferTypes)
                deferredTypeRefs.Add(Tuple.Create(name, file));
            else if (!knownTypes.Contains(name.text))
                Report(ERR_UNKNOWN_TYPE, $"unknown type '{name.text}'", name, new AdditionalDebugInfoIdentifier(name.text));
        }

        /// <summary>Adds the name to the scope, or reports it as declared twice.</summary>
        private bool Declare(Token name, string kind, Dictionary<string, string> scope)
        {
            if (scope.TryGetValue(name.text, out string earlier))
            {
                Report(ERR_DUPLICATE, $"'{name.text}' is declared twice (already declared as {earlier})", name, new AdditionalDebugInfoIdentifier(name.text));
                return false;
            }
            scope[name.text] = kind;
            return true;
        }

        /// <summary>A variable text: one declaration a line; CODESYS section lines (VAR_GLOBAL, END_VAR) and pragmas are passed over.
        /// A name may hide an API name (the FTLGvl text is checked beside its own API form), not one of its own scope.</summary>
        public void ParseVariables(string text, string fileName, filetype type, Dictionary<string, string> scope)
        {
            file = fileName ?? "";
            fileType = type;
            foreach (var line in Lexer.Tokenize(text).Where(t => t.kind != TokenKind.Pragma && t.kind != TokenKind.End).GroupBy(t => t.line))
            {
                if (line.First().IsAny(SectionWords)) continue;
                Token last = line.Last();
                toks = line.Concat(new[] { new Token { kind = TokenKind.End, text = "", line = last.line, col = last.col + last.text.Length } }).ToList();
                pos = 0;
                try
                {
                    var declarations = ParseDeclaration(true).ToList();
                    if (Peek.kind != TokenKind.End)
                        throw Error($"end of line expected but '{Peek.text}' found", TokenKind.End, Peek);
                    foreach (var decl in declarations)
                        if (Declare(decl.Item1, "variable", scope))
                            Variables.Add(new FtlVar { name = decl.Item1.text, type = decl.Item2, filename = file });
                }
                catch (ParseError e)
                {
                    Report(e.Code, e.Message, e.At, e.Infos);
                }
            }
        }

        #endregion

        /// <summary>Reports unknown identifiers and unclosed or unmatched IF/WHILE/LOOP blocks of a statement text.</summary>
        public void CheckStatements(string text, string fileName, Func<string, bool> isKnown)
        {
            file = fileName ?? "";
            fileType = filetype.FILETYPE_PROGRAM_STMTS;
            var tokens = Lexer.Tokenize(text);
            var open = new Stack<Token>();
            int parens = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i], previous = i > 0 ? tokens[i - 1] : null, next = tokens[Math.Min(i + 1, tokens.Count - 1)];
                if (t.kind == TokenKind.LParen) parens++;
                else if (t.kind == TokenKind.RParen) parens = Math.Max(0, parens - 1);
                else if (t.IsAny("IF", "WHILE", "LOOP")) open.Push(t);
                else if (t.IsAny("ELSIF", "ELSE") && (open.Count == 0 || !open.Peek().Is("IF")))
                    Report(ERR_UNMATCHED_BLOCK, $"{t.text.ToUpperInvariant()} without IF", t);
                else if (t.IsAny("END_IF", "END_WHILE", "END_LOOP"))
                {
                    string opener = Blocks.First(b => t.Is(b[1]))[0];
                    if (!open.Any(o => o.Is(opener)))
                    {
                        Report(ERR_UNMATCHED_BLOCK, $"{t.text.ToUpperInvariant()} without {opener}", t);
                        continue;
                    }
                    while (!open.Peek().Is(opener))
                        ReportUnclosed(open.Pop());
                    open.Pop();
                }
                else if (t.kind == TokenKind.Identifier && previous?.kind != TokenKind.Dot
                         && !(previous != null && previous.IsAny("GOTO", "LABEL", "CALL", "RUN", "KILL"))
                         && next.kind != TokenKind.Colon && !(parens > 0 && next.kind == TokenKind.Assign)
                         && !isKnown(t.text))
                    Report(ERR_UNKNOWN_IDENTIFIER, $"unknown identifier '{t.text}'", t, new AdditionalDebugInfoIdentifier(t.text));
            }
            foreach (Token t in open.Reverse())
                ReportUnclosed(t);
        }

        private void ReportUnclosed(Token opener) =>
            Report(ERR_UNCLOSED_BLOCK, $"{opener.text.ToUpperInvariant()} is not closed by {Blocks.First(b => opener.Is(b[0]))[1]}", opener,
                new AdditionalDebugInfoExpectedTokenType((int)TokenKind.Keyword));
    }
}
