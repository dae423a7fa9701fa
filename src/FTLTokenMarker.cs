/*
 * Colours FTL source lines in the editor and feeds its completion list. MarkTokens lexes each line
 * on its own into whitespace, words, comments, strings, numbers and operators, and classifies each
 * word with the KEYWORDS, BUILTIN_TYPES, KNOWN_TYPES, FTL_COMMANDS and FTL_ENUMS sets; the last
 * three static sets are filled when an instance is built, from the type and function tree returned
 * by the FTL wrapper. Typing events reach AfterUserInput and OpenIntellisenseOnUserInput, which
 * find the word before the caret with FindPreSelection and ask GetMatchingIntelliSenseItemsSorted
 * for items whose names start with it. Those items merge the fixed list built at construction with
 * variables and types read from the project on every request, and ParentProgramEditorGuid selects
 * whose program and project variables are offered. FindMatchingBracket walks tokens across lines
 * with GetNextToken to pair block words.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Controls.Controls;
using System.Drawing;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using _3S.CoDeSys.Utilities;
using CSharpWrapperZalleviaTeachLanguage;
using Zallevia.Robotics.FTLValidation;
using System.Data;

namespace Zallevia.Robotics
{
	/// <summary>
	/// Several public members throw ArgumentNullException for a null editor control, but the rest
	/// of their work runs inside catch-all blocks, so an editor error gives a default result
	/// (false, null, an empty string or -1 offsets) instead of reaching the editor.
	/// </summary>
	public class FTLTokenMarker : ITokenMarker, IFTLTokenMarker
	{
		/// <summary>
		/// Both logger properties read and write the single static _errorLogger field, so setting
		/// either one, including the constructor's assignment, replaces the logger seen by every
		/// instance and by GetTypesAndFunctions.
		/// </summary>
		public ICSWrapperErrorLogger ErrorLogger { get => _errorLogger; set { _errorLogger = value; } }
		public static ICSWrapperErrorLogger ErrorLoggerStatic { get => _errorLogger; set { _errorLogger = value; } }

		/// <summary>
		/// Token ids that MarkTokens hands to ITokenHandler.HandleToken and that the completion and
		/// bracket code read back as Token.Id; INVALID marks text that no other rule accepts.
		/// </summary>
		public readonly static byte UNKNOWN = 0;
		public readonly static byte WHITESPACE = 1;
		public readonly static byte IDENTIFIER = 2;
		public readonly static byte KEYWORD = 3;
		public readonly static byte COMMENT = 4;
		public readonly static byte STRING = 5;
		public readonly static byte INTEGER = 6;
		public readonly static byte REAL = 7;
		public readonly static byte OPERATOR = 8;
		public readonly static byte DISABLED = 9;
		public readonly static byte BUILTIN_TYPE = 10;
		public readonly static byte KNOWN_TYPE = 11;
		public readonly static byte FTL_COMMAND = 12;
		public readonly static byte INVALID = 100;
        /// <summary>
        /// FTL_COMMANDS and FTL_ENUMS start empty and are filled by InitStaticIntelliSenseItems;
        /// being static, they are shared by all instances, and each construction adds to them
        /// again, with repeated names ignored by the set.
        /// </summary>
        public readonly static HashSet<string> FTL_COMMANDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public readonly static HashSet<string> FTL_ENUMS = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Matched case-insensitively, so 'if' and 'If' colour as keywords too; MarkTokens checks
		/// this set before every other word set, so a name here wins over a type or command spelled
		/// the same way.
		/// </summary>
		public readonly static HashSet<string> KEYWORDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"AND",
			"ARRAY",
			"CALL",
			"CLASS",
			"CONST",
			"CONTINUE",
			"DO",
			"ELSE",
			"ELSIF",
			"END_CLASS",
			"END_FUNCTION",
			"END_FUNCTION_BLOCK",
			"END_IF",
			"END_LOOP",
			"END_METHOD",
			"END_PROGRAM",
			"END_STRUCT",
			"END_TYPE",
			"END_VAR",
			"END_WHILE",
			"EXIT",
			"EXTENDS",
			"EXTERN",
			"FALSE",
			"FUNCTION",
			"FUNCTION_BLOCK",
			"GOTO",
			"HIGH",
			"IF",
			"INTERNAL",
			"IS_MAPPED",
			"KILL",
			"LABEL",
			"LOOP",
			"LOW",
			"MAP",
			"METHOD",
			"NOT",
			"OF",
			"OR",
			"PRIVATE",
			"PROGRAM",
			"PROTECTED",
			"PUBLIC",
			"READONLY",
			"RETURN",
			"RUN",
			"STR",
			"STRUCT",
			"THEN",
			"TRUE",
			"TYPE",
			"VAR",
			"VAR_EXTERNAL",
			"VAR_GLOBAL",
			"VAR_IN_OUT",
			"VAR_INPUT",
			"VAR_OUTPUT",
			"WAIT",
			"WHILE",
			"XOR",
			"HOMINGMETHOD",
			"OFFSET",
			"SAVEOFFSETTOENCODER",
			"VELSWITCH",
			"VELZERO",
			"MOD",
			"SIN",
			"ASIN",
			"COS",
			"ACOS",
			"TAN",
			"ATAN",
			"ATAN2",
			"LN",
			"EXP",
			"ABS",
			"SQRT",
			"SHR",
			"SHL",
			"ROR",
			"ROL",
			"CheckBit",
			"SetBit",
			"ResetBit",
			"MAPTO",
			"IS_MAPPED"
		};
		/// <summary>
		/// Single characters reported as OPERATOR; '/' and '#' are handled earlier in MarkTokens
		/// because a doubled one starts a comment or a disabled line.
		/// </summary>
		public readonly static string OPERATORS = "#:.=><+&-*/()[]";
		/// <summary>
		/// Checked second in MarkTokens; InitStaticIntelliSenseItems removes these names from
		/// KNOWN_TYPES, so each of them gets only the built-in completion item.
		/// </summary>
		public readonly static HashSet<string> BUILTIN_TYPES = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"BOOL",
			"DINT",
			"REAL",
			"STRING",
			"VOID"
		};
		/// <summary>
		/// Filled from the type names of the FTL tree at construction; it stays empty when no tree
		/// could be loaded.
		/// </summary>
		public readonly static HashSet<string> KNOWN_TYPES = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private Guid _parentProgramEditorGuid;
		/// <summary>
		/// Read once in the constructor and left at 0 when no primary project is open; every
		/// project lookup below uses this stored handle.
		/// </summary>
		private readonly int _projectHandle;
		/// <summary>
		/// Reused result buffer: GetMatchingIntelliSenseItemsSorted clears and refills it on every
		/// call, so it only holds the result of the latest request.
		/// </summary>
		private readonly Dictionary<string, IntelliSenseItem> _intelliSenseItems;
		/// <summary>
		/// Keywords, types, commands and enum values, built once per instance by
		/// InitStaticIntelliSenseItems.
		/// </summary>
		private readonly Dictionary<string, IntelliSenseItem> _staticIntelliSenseItems;
		private readonly IFTLTokenParser _ftlTokenParser;
		private readonly IFTLTypesParser _ftlTypesParser;
		private static ICSWrapperErrorLogger _errorLogger = new ErrorLogger();

		/// <summary>
		/// States of LexNumber: INT for the leading decimal digits, BASEX after a 2# or 16# radix
		/// prefix, FRAC after a decimal point, EXP after an exponent letter.
		/// </summary>
		private enum NumberState
		{
			INT = 0,
			BASEX = 1,
			FRAC = 2,
			EXP = 3
		}

		/// <summary>
		/// Object id of the FTL program being edited; GetProgramFTLVariables reads that object's
		/// variables, and GetProjectFTLVariables uses its parent object to find the project and the
		/// robot.
		/// </summary>
		public Guid ParentProgramEditorGuid
		{
			get
			{
				return _parentProgramEditorGuid;
			}
			set
			{
				if (_parentProgramEditorGuid == value)
				{
					return;
				}

				_parentProgramEditorGuid = value;
			}
		}

		/// <summary>
		/// The logger is set before InitStaticIntelliSenseItems, which calls GetTypesAndFunctions
		/// and so clears and uses the static logger's error queue. An exception stops the remaining
		/// steps and only shows a warning, so the fields assigned after it stay null.
		/// </summary>
		public FTLTokenMarker()
		{
			try
			{
				if (APEnvironment.Engine?.Projects?.PrimaryProject != null)
				{
					_projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
				}

				_intelliSenseItems = new Dictionary<string, IntelliSenseItem>();
				ErrorLogger = new ErrorLogger();
				_ftlTokenParser = new FTLTokenParser();
				_ftlTypesParser = new FTLTypesParser();
				_staticIntelliSenseItems = InitStaticIntelliSenseItems();
			}
			catch (Exception exception)
			{
				APEnvironment.Engine?.MessageService.Warning(Resources.Resources.Error_CouldNotInitFTLTokenMarker_Message + "\n\n" + exception.Message);
			}
		}

		public string NoWordSep
		{
			get { return "_#%"; }
		}

		public string WordBreakChars
		{
			get { return ""; }
		}

		public bool AfterKeyDown(SynEdControl syned, KeyEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Called once the typed character is already in the buffer. It returns true only for '('
		/// handled while a list is open and for ','; every other path, including a swallowed
		/// exception, returns false.
		/// </summary>
		public bool AfterUserInput(SynEdControl syned, char ch)
		{
			if (syned == null)
			{
				throw new ArgumentNullException("syned");
			}

			try
			{
				if (syned.IntelliSense == null)
				{
					return false;
				}

				var position = 0;
				// The word ending at the caret, with position set to where that word starts;
				// without a completable token this is an empty string and the caret position.
				var preSelection = FindPreSelection(syned, syned.CaretPosition, out position);

				switch (ch)
				{
					// Reached only while a list is open, since a null IntelliSense returned above.
					// The anchor token's text is read before the list is closed; then that many
					// characters are removed from the text, starting at the caret, and the caret
					// moves one place.
					case '(':

						try
						{
							var token = syned.GetToken(syned.IntelliSensePosition);
							int line = syned.Buffer.FindLineByOffset(syned.IntelliSensePosition);
							var text = GetTokenText(syned, line, token);

							syned.CloseIntelliSense(false);

							syned.Text = syned.Text.Remove(syned.CaretPosition, text.Length);

							syned.CaretPosition++;
						}
						catch
						{
							return false;
						}

						return true;

					case ',':
						return true;

					// A dot opens the list at the caret, filtered by the word before it; for an
					// empty word the filter keeps every item, because any key starts with the
					// empty string.
					case '.':

						var items = GetMatchingIntelliSenseItemsSorted(preSelection);
						if (items == null)
						{
							return false;
						}

						syned.OpenIntelliSense(syned.CaretPosition, items, null);

						if (syned.IntelliSense != null && preSelection != string.Empty)
						{
							syned.IntelliSense.SetSelection(preSelection, false);
						}

						break;

					default:

						// While a list is open, the text from its anchor to the caret decides
						// whether it stays: a single character other than a letter, digit or
						// underscore closes it, for example a space typed after 'WHI'.
						if (syned.IntelliSense != null && syned.IntelliSensePosition >= 0)
						{
							var selection = new RangeSelection(syned.IntelliSensePosition, syned.CaretPosition);
							var selectedText = string.Empty;

							try
							{
								selectedText = syned.GetSelectedText(selection);
							}
							catch (ArgumentOutOfRangeException)
							{
								// An anchor beyond the text leaves the list as it is.
								break;
							}

							foreach (var c in selectedText)
							{
								if (!char.IsLetterOrDigit(c) && c != '_')
								{
									syned.CloseIntelliSense(true);

									return false;
								}
							}

							var token = syned.GetToken(syned.IntelliSensePosition);
							if (token != null)
							{
								// Re-reads the word from the anchor, so the list selection follows
								// what has been typed so far.
								var tempPreSelection = FindPreSelection(syned, syned.IntelliSensePosition, out position);

								syned.IntelliSense.SetSelection(tempPreSelection, false);
							}
						}
						else
						{
							// With no list open, a letter or underscore starts one, while a digit
							// only continues a word already begun, so typing '5' on its own opens
							// nothing.
							if (char.IsLetter(ch) || ch == '_' || (char.IsDigit(ch) && !string.IsNullOrEmpty(preSelection)))
							{
								// The typed character is already in the buffer, so the word is
								// looked up one position back and the list is anchored there.
								preSelection = FindPreSelection(syned, syned.CaretPosition - 1, out position);

								var intelliSenseItems = GetMatchingIntelliSenseItemsSorted(preSelection);
								if (intelliSenseItems == null || intelliSenseItems.Length == 0)
								{
									return false;
								}

								syned.OpenIntelliSense(syned.CaretPosition - 1, intelliSenseItems, null);

								if (syned.IntelliSense != null && preSelection != string.Empty)
								{
									syned.IntelliSense.SetSelection(preSelection, false);
								}
							}
						}

						break;
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// It gets the token count (number of tokens of line) - 1. If the token count is less than 1, It gets 0. 
		/// </summary>
		/// <param name="syned">SynEd Control</param>
		/// <returns>the proper token line offset.</returns>
		private static int? GetTokenOffsetInLine(SynEdControl syned)
		{
			if (syned == null)
			{
				throw new ArgumentNullException("syned");
			}

			var result = default(int?);

			try
			{
				var currentLine = syned.Buffer.FindLineByOffset(syned.CaretPosition);
				var token = syned.GetToken(currentLine, 0);
				// The value comes from the length of the first token on the caret's line: length 5
				// gives 4, length 1 gives 0, and no token gives 0; an exception leaves the result
				// null.
				result = new int?(token != null ? ((token.Length - 1 < 1) ? 0 : token.Length - 1) : 0);
			}
			catch
			{
			}

			return result;
		}

		public string AutoIndent(SynEdControl control, int nLine)
		{
			return string.Empty;
		}

		public bool BeforeUserInput(SynEdControl control, char ch)
		{
			return false;
		}

		/// <summary>
		/// Both outputs stay -1 unless a partner is found; bracketOffset is then an absolute buffer
		/// offset, the line start plus the partner token's column.
		/// </summary>
		public void FindMatchingBracket(SynEdControl control, int line, int lineOffset, bool cancelIfTooSlow, out int bracketOffset, out int bracketLength)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			bracketOffset = -1;
			bracketLength = -1;

			try
			{
				var token = control.GetToken(line, lineOffset);
				if (token == null)
				{
					return;
				}

				var startOffset = control.Buffer.GetLineStartOffset(line) + token.Offset;
				var tokenText = control.Buffer.GetText(startOffset, token.Length);
				// BracketNode maps a token id and its text to a pairing rule; a token without a
				// rule has no partner.
				var node = BracketNode.Get(token.Id, tokenText);
				if (node == null)
				{
					return;
				}

				// A block node that lists forward partners is searched for through later tokens;
				// any other node is searched backward, and only if it lists backward partners.
				if (node.ForwardNodes != null && node.ForwardNodes.Length != 0 && node.IsBlock)
				{
					// count tracks nesting between the start and a candidate: block nodes with no
					// forward partners add one, block nodes with no backward partners subtract
					// one, and a partner is accepted only while count is zero.
					var count = 0;
					var startTime = DateTime.Now.Ticks;
					token = GetNextToken(control, token, ref line, true);
					while (true)
					{
						// With cancelIfTooSlow the walk gives up after 2,500,000 ticks, which is
						// 0.25 seconds at 100 ns per tick, and leaves the -1 results.
						if (token == null || (cancelIfTooSlow && DateTime.Now.Ticks - startTime > 2500000L))
						{
							return;
						}

						// GetNextToken advances line when the walk crosses a line, so the offset
						// is taken from the token's own line.
						startOffset = control.Buffer.GetLineStartOffset(line) + token.Offset;
						tokenText = control.Buffer.GetText(startOffset, token.Length);

						var nextNode = BracketNode.Get(token.Id, tokenText);
						if (nextNode != null)
						{
							if (count == 0 && Array.IndexOf(node.ForwardNodes, nextNode) >= 0)
							{
								break;
							}

							if (nextNode.IsBlock && (nextNode.ForwardNodes == null || nextNode.ForwardNodes.Length == 0))
							{
								count++;
							}
							else
							{
								if (nextNode.IsBlock && (nextNode.BackwardNodes == null || nextNode.BackwardNodes.Length == 0))
								{
									count--;
								}
							}
						}

						token = GetNextToken(control, token, ref line, true);
					}

					// startOffset and token still describe the partner here, because the loop
					// breaks before moving on.
					bracketOffset = startOffset;
					bracketLength = token.Length;
				}
				else
				{
					if (node.BackwardNodes == null || node.BackwardNodes.Length == 0)
					{
						return;
					}

					var count = 0;
					var startTime = DateTime.Now.Ticks;
					token = GetNextToken(control, token, ref line, false);
					while (true)
					{
						if (token == null || (cancelIfTooSlow && DateTime.Now.Ticks - startTime > 2500000L))
						{
							return;
						}

						startOffset = control.Buffer.GetLineStartOffset(line) + token.Offset;
						tokenText = control.Buffer.GetText(startOffset, token.Length);

						var nextNode = BracketNode.Get(token.Id, tokenText);
						if(nextNode != null)
						{
							// Going backward, the partner must also have no backward partners of
							// its own.
							if (count == 0 && (Array.IndexOf(node.BackwardNodes, nextNode) >= 0) && (nextNode.BackwardNodes == null || nextNode.BackwardNodes.Length == 0))
							{
								break;
							}

							if (nextNode.IsBlock && (nextNode.ForwardNodes == null || nextNode.ForwardNodes.Length == 0))
							{
								count++;
							}
							else
							{
								if (nextNode.IsBlock && (nextNode.BackwardNodes == null || nextNode.BackwardNodes.Length == 0))
								{
									count--;
								}
							}
						}

						token = GetNextToken(control, token, ref line, false);
					}

					bracketOffset = startOffset;
					bracketLength = token.Length;
				}	
			}
			catch
			{
			}
		}

		/// <summary>
		/// Steps one token forward or back, first within the line through Next or Prev, then over
		/// the following or previous lines, skipping lines that yield no token. nLine is updated by
		/// reference so the caller can compute offsets; null means the buffer edge was reached or a
		/// call failed.
		/// </summary>
		private Token GetNextToken(SynEdControl control, Token token, ref int nLine, bool bForward)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			try
			{
				Token nextToken;

				if (bForward)
				{
					if (token.Next != null)
					{
						return token.Next;
					}

					while (++nLine < control.Buffer.LineCount)
					{
						nextToken = control.GetToken(nLine, 0);
						if (nextToken != null)
						{
							return nextToken;
						}
					}

					return null;
				}

				if (token.Prev != null)
				{
					return token.Prev;
				}

				while (--nLine >= 0)
				{
					// Going back, the token at the last column of the line is taken; Math.Max
					// keeps the column at 0 for an empty line.
					nextToken = control.GetToken(nLine, Math.Max(0, control.Buffer.GetLineLength(nLine) - 1));
					if (nextToken != null)
					{
						return nextToken;
					}
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Picks the completable token at position. The token holding the character before position
		/// is preferred, since after typing 'WH' the token at the caret may be the next word or
		/// nothing; the token at position is used instead when nothing precedes it, or when it is
		/// completable and the previous one is not. tokenLine is the line of position.
		/// </summary>
		public Token FindPreSelectionToken(SynEdControl syned, int position, out int tokenLine)
		{
			if (syned == null)
			{
				throw new ArgumentNullException("syned");
			}

			tokenLine = 0;

			try
			{
				var token = syned.GetToken(position);
				var prevToken = position == 0 ? null : syned.GetToken(position - 1);

				tokenLine = syned.Buffer.FindLineByOffset(position);
				if (prevToken == null || (token != null && IsIntellisenseToken(syned, token, tokenLine) && !IsIntellisenseToken(syned, prevToken, tokenLine)))
				{
					prevToken = token;
				}

				if (prevToken != null && IsIntellisenseToken(syned, prevToken, tokenLine))
				{
					return prevToken;
				}
			}
			catch { }

			return null;
		}

		public int GetIndentForLine(SynEdControl control, int nLine)
		{
			return 0;
		}

		/// <summary>
		/// Lexes one line with no state from the line before: the contexts are ignored, null is
		/// returned and no next line is requested, so comments, strings and disabled lines end at
		/// the line end. Tokens cover every column left to right and end with Token.END at the line
		/// length.
		/// </summary>
		public object MarkTokens(object prevContext, object currentContext, ITokenHandler tokenHandler, int nLine, string stLine, Graphics graphics, out bool bNextLineRequested)
		{
			bNextLineRequested = false;

			try
			{
				for (int offset = 0; offset < stLine.Length; )
				{
					char ch = stLine[offset];
					int columnStart = offset++;
					int length;

					// A run of spaces becomes a single whitespace token.
					if (ch == ' ')
					{
						while (offset < stLine.Length && stLine[offset] == ' ')
							++offset;

						length = offset - columnStart;

						tokenHandler.HandleToken(WHITESPACE, columnStart, length, graphics);
						continue;
					}

					// Each tab is a whitespace token of its own, one character long.
					if (ch == '\t')
					{
						length = offset - columnStart;
						tokenHandler.HandleToken(WHITESPACE, columnStart, length, graphics);
						continue;
					}

					// Words start with an ASCII letter or underscore and go on with letters,
					// digits and underscores, but stop before a second underscore in a row: 'A__B'
					// becomes 'A_' and '_B'.
					if ((ch >= 'A' && ch <= 'Z')
						|| (ch >= 'a' && ch <= 'z')
						|| ch == '_')
					{
						while (offset < stLine.Length)
						{
							char peek = stLine[offset];
							if (((peek >= 'A' && peek <= 'Z')
								|| (peek >= 'a' && peek <= 'z')
								|| (peek >= '0' && peek <= '9')
								|| peek == '_')
								&& !(ch == '_' && peek == '_'))
							{
								ch = peek;
								offset++;
							}
							else
							{
								break;
							}
						}

						// A word made of a single underscore is marked INVALID.
						if (ch == '_' && (offset - columnStart) == 1)
						{
							tokenHandler.HandleToken(INVALID, columnStart, offset - columnStart, graphics);
							continue;
						}
						
						string word = stLine.Substring(columnStart, offset - columnStart);

						// The sets are checked in this order, so a keyword wins over a built-in
						// type, a built-in type over a known type, and so on; enum values are
						// coloured like known types.
						byte tokenType;
						if (KEYWORDS.Contains(word))
						{
							tokenType = KEYWORD;
						}
						else if(BUILTIN_TYPES.Contains(word))
						{
							tokenType = BUILTIN_TYPE;
						}
						else if (KNOWN_TYPES.Contains(word))
						{
							tokenType = KNOWN_TYPE;
						}
						else if (FTL_COMMANDS.Contains(word))
						{
							tokenType = FTL_COMMAND;
						}
						else if (FTL_ENUMS.Contains(word))
						{
							tokenType = KNOWN_TYPE;
						}
						else
						{
							tokenType = IDENTIFIER;
						}

						tokenHandler.HandleToken(tokenType, columnStart, offset - columnStart, graphics);
						
						continue;
					}


					// '//' turns the rest of the line into a comment, and a single '/' is an
					// operator; at the line end the test fails and the character reaches the
					// OPERATORS check below.
					if (ch == '/' && offset < stLine.Length)
					{
						if (stLine[offset] == '/')
						{
							offset = stLine.Length;
							tokenHandler.HandleToken(COMMENT, columnStart, offset - columnStart, graphics);
							continue;
						}
						tokenHandler.HandleToken(OPERATOR, columnStart, offset - columnStart, graphics);
						continue;
					}


					// '##' disables the whole line only when nothing but whitespace comes before
					// it; offset - 1 equals columnStart here, so the substring is the text before
					// the first '#'. For '  ## x' the line is DISABLED, for 'a ## x' each '#' is
					// an operator.
					if (ch == '#' && offset < stLine.Length)
					{
						if (stLine[offset] == '#')
						{
							if(columnStart == 0 || string.IsNullOrWhiteSpace(stLine.Substring(0, offset - 1)))
							{
								offset = stLine.Length;
								tokenHandler.HandleToken(DISABLED, columnStart, offset - columnStart, graphics);
								continue;
							}
						}
						tokenHandler.HandleToken(OPERATOR, columnStart, offset - columnStart, graphics);
						continue;
					}

					// A string runs to the next quote of the same kind, with no escapes, and to
					// the line end when there is none; offset is already past the opening quote,
					// so any index found is above 0.
					if (ch == '"' || ch == '\'')
					{
						char quoteChar = ch;
						int stringEnd = -1;

						if (quoteChar == '"')
						{
							stringEnd = stLine.IndexOf('"', offset);
						}
						else
						{
							stringEnd = stLine.IndexOf('\'', offset);
						}

						if (stringEnd > 0)
							offset = stringEnd + 1;
						else
							offset = stLine.Length;

						tokenHandler.HandleToken(STRING, columnStart, offset - columnStart, graphics);
						continue;
					}


					if (ch >= '0' && ch <= '9')
					{
						// LexNumber moves offset past at least the first digit, so the loop always
						// progresses; every number, including reals and 16#FF, is reported with
						// the INTEGER id.
						LexNumber(ch, ref offset, stLine);
						tokenHandler.HandleToken(INTEGER, columnStart, offset - columnStart, graphics);
						continue;
					}

					if (OPERATORS.Contains(ch))
					{
						tokenHandler.HandleToken(OPERATOR, columnStart, offset - columnStart, graphics);
						continue;
					}

					// Any other character, such as '$' or a non-ASCII letter, becomes a
					// one-character INVALID token.
					tokenHandler.HandleToken(INVALID, columnStart, offset - columnStart, graphics);
				}
				tokenHandler.HandleToken(Token.END, stLine.Length, 0, graphics);
			}
			catch (Exception exception)
			{
				// On an exception the tokens already reported stay, and Token.END is not sent for
				// this line.
				APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_FailedToParseToken_Message + "\n\n" + exception.Message);
			}

			return null;
		}

		public void QueryStartQuickTip(SynEdControl syned, int position)
		{
		}

		public bool QueryContinueQuickTip(SynEdControl syned, int position, ref QuickTipData quickTipData, ref int quickTipPosition)
		{
			return false;
		}

		/// <summary>
		/// Returns false only when the token text holds a character other than a letter, digit or
		/// underscore; an empty or unreadable token, or an exception, gives true.
		/// </summary>
		public bool ReplaceIntelliSenseToken(SynEdControl syned, Token token)
		{
			if (syned == null)
			{
				throw new ArgumentNullException("syned");
			}

			try
			{
				var line = syned.Buffer.FindLineByOffset(syned.IntelliSensePosition);
				var text = GetTokenText(syned, line, token);

				foreach (var item in text)
				{
					if (!char.IsLetterOrDigit(item) && item != '_')
					{
						return false;
					}
				}
			}
			catch
			{
			}

			return true;
		}

		/// <summary>
		/// Scans a numeric literal. On entry currentChar is the first digit and currentColumn
		/// points one past it; currentChar is the character being judged and peek the one after it.
		/// A character that does not fit the state ends the number by stepping currentColumn back
		/// onto it, so the caller's token stops just before it.
		/// </summary>
		private void LexNumber(char currentChar, ref int currentColumn, string stLine)
		{
			NumberState numberState = NumberState.INT;
			int radix = 10;
			int index = 0;
			// digit keeps the characters read so far, so that the radix before a '#' can be
			// checked against the first one or two of them.
			char[] digit = new char[64];

			while (currentColumn < stLine.Length)
			{
				char peek = stLine[currentColumn];

				if (numberState != NumberState.INT)
				{
					if (numberState == NumberState.BASEX)
					{
						// In BASEX a character outside the radix ends the number, except an
						// underscore followed by a valid digit: '16#F_F' is one number, and '2#12'
						// ends before the final '2'.
						if (radix == 16 && !IsHexDigit(currentChar) || radix == 2 && (currentChar != '0' && currentChar != '1'))
						{
							if (currentChar != '_')
							{
								currentColumn--;
								return;
							}
							else if (radix == 16 && !IsHexDigit(peek) || radix == 2 && (peek != '0' && peek != '1'))
							{
								currentColumn--;
								return;
							}
						}
					}
					else if (numberState == NumberState.FRAC)
					{
						// After a point, digits continue and an underscore needs a digit after it;
						// E or e switches to EXP and takes an optional sign, which must itself be
						// followed by a digit.
						if (currentChar < '0' || currentChar > '9')
						{
							if (currentChar == '_')
							{
								if (peek < '0' || peek > '9')
								{
									currentColumn--;
									return;
								}
							}
							else if (currentChar == 'E' || currentChar == 'e')
							{
								numberState = NumberState.EXP;
								digit[index] = currentChar;
								index++;

								if (peek == '+' || peek == '-')
								{
									digit[index] = peek;
									index++;

									currentColumn++;
									if (currentColumn < stLine.Length)
									{
										currentChar = stLine[currentColumn];
										if (currentChar < '0' || currentChar > '9')
										{
											currentColumn--;
											return;
										}
									}
									else
									{
										currentColumn--;
										return;
									}
								}
							}
							else
							{
								currentColumn--;
								return;
							}
						}
					}
					else if (numberState == NumberState.EXP)
					{
						// In the exponent only digits, and underscores followed by a digit,
						// continue the number.
						if (currentChar < '0' || currentChar > '9')
						{
							if (currentChar == '_')
							{
								if (peek < '0' || peek > '9')
								{
									currentColumn--;
									return;
								}
							}
							else
							{
								currentColumn--;
								return;
							}
						}
					}
				}
				else
				{
					// Leading digits: an underscore must be followed by a digit, so '1_000' is one
					// number and '1_x' stops before the underscore.
					if (currentChar < '0' || currentChar > '9')
					{
						if (currentChar == '_')
						{
							if (peek < '0' || peek > '9')
							{
								currentColumn--;
								return;
							}
						}
						else if (currentChar == '#')
						{
							numberState = NumberState.BASEX;
							if (index == 1 && digit[0] == '2')
							{
								radix = 2;
							}
							else if (index == 2 && digit[0] == '1' && digit[1] == '6')
							{
								radix = 16;
							}
							else
							{
								currentColumn--;
								return;
							}

							index = 0;

							if ((radix == 16 && !IsHexDigit(peek)) || (radix == 2 && (peek != '0' && peek != '1')))
							{
								currentColumn--;
								return;
							}
						}
						else if (currentChar == '.')
						{
							numberState = NumberState.FRAC;
							digit[index] = '.';
							index++;

							if (peek < '0' || peek > '9')
							{
								if (peek == '.')
								{
									numberState = NumberState.INT;
									index--;
									currentColumn--;
									break;
								}
								else
								{
									currentColumn--;
									return;
								}
							}
						}
						else if (currentChar == 'E' || currentChar == 'e')
						{
							numberState = NumberState.FRAC;
							continue;
						}

						else
						{
							currentColumn--;
							return;
						}
					}
				}

				// The judged character is accepted: it is stored and the scan moves one place
				// right.
				digit[index] = currentChar;
				currentChar = peek;
				currentColumn++;
				index++;
			}

			// At the line's end the last character read is not checked yet: the end steps back
			// over it unless it belongs to the number. For "12 " the step back puts the end right
			// after "2", for "(5)" right after "5".
			bool isNumberPart = numberState == NumberState.BASEX
				? (radix == 16 ? IsHexDigit(currentChar) : currentChar == '0' || currentChar == '1')
				: currentChar >= '0' && currentChar <= '9';
			if (!isNumberPart)
			{
				// After the range break currentColumn already sits on the first of the two points,
				// so it must not step back a second time.
				bool isFollowedByRange = false;

				if (currentColumn < stLine.Length)
				{
					isFollowedByRange = currentChar == '.' && stLine[currentColumn] == '.';
				}

				if (!isFollowedByRange)
				{
					currentColumn--;
				}
			}
		}

		private bool IsHexDigit(char c)
		{
			if ((c < '0' || c > '9') && (c < 'A' || c > 'F'))
			{
				return c >= 'a' && c <= 'f';
			}

			return true;
		}

		/// <summary>
		/// Opens the list for the word at the caret. It returns false when nothing matches, when an
		/// open list is closed because the word is empty, or when closing fails; otherwise true,
		/// also after a swallowed exception.
		/// </summary>
		public bool OpenIntellisenseOnUserInput(SynEdControl syned)
		{
			try
			{
				var position = 0;
				var preSelection = FindPreSelection(syned, syned.CaretPosition, out position);

				var items = GetMatchingIntelliSenseItemsSorted(preSelection);
				if (items.Length == 0)
				{
					return false;
				}

				if (syned.IntelliSense != null && string.IsNullOrEmpty(preSelection))
				{
					try
					{
						syned.CloseIntelliSense(false);
					}
					catch
					{
					}

					return false;
				}

				// The count stops at two, since only one match versus several matters: with
				// exactly one prefix match the list is opened, selected and closed again at once.
				var prefixMatchCount = 0;
				if (preSelection.Length > 0)
				{
					foreach (var item in items)
					{
						if (string.Compare(item.MainText, 0, preSelection, 0, preSelection.Length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							prefixMatchCount++;
							if (prefixMatchCount > 1)
							{
								break;
							}
						}
					}
				}

				// position is the start of the word found by FindPreSelection, so the list is
				// anchored at the word and not at the caret.
				syned.OpenIntelliSense(position, items, null);

				if (syned.IntelliSense != null && preSelection != string.Empty)
				{
					syned.IntelliSense.SetSelection(preSelection, false);
				}

				if (prefixMatchCount == 1)
				{
					try
					{
						syned.CloseIntelliSense(false);
					}
					catch
					{
						return false;
					}
				}
			}
			catch
			{
			}

			return true;
		}

		/// <summary>
		/// Returns the completable word at position and sets intellisensePosition to its start
		/// offset; without such a word it returns an empty string, leaving intellisensePosition at
		/// position, or at 0 when an exception comes first.
		/// </summary>
		private string FindPreSelection(SynEdControl syned, int position, out int intellisensePosition)
		{
			intellisensePosition = 0;

			try
			{
				var line = 0;
				var token = FindPreSelectionToken(syned, position, out line);
				var lineOffset = syned.FindScreenLineByOffset(position);

				intellisensePosition = position;

				if (token != null && IsIntellisenseToken(syned, token, line))
				{
					// The start is computed from the screen line holding position, while the text
					// is read with the buffer line from FindPreSelectionToken.
					intellisensePosition = token.Offset + syned.GetScreenLineStartOffset(lineOffset);

					return GetTokenText(syned, line, token);
				}
			}
			catch
			{
			}

			return string.Empty;
		}

		/// <summary>
		/// Identifiers and keywords are completable; an operator only when its text is '__SYSTEM'
		/// in any case; an INVALID token only when it is made of letters and underscores, such as a
		/// lone '_'; other ids are not. An exception while checking also ends in true.
		/// </summary>
		private bool IsIntellisenseToken(SynEdControl syned, Token token, int line)
		{
			try
			{
				if (token.Id == IDENTIFIER)
				{
					return true;
				}

				if (token.Id == KEYWORD)
				{
					return true;
				}

				if (token.Id == OPERATOR)
				{
					return string.Equals(GetTokenText(syned, line, token), "__SYSTEM", StringComparison.InvariantCultureIgnoreCase);
				}

				if (token.Id != INVALID)
				{
					return false;
				}

				var text = GetTokenText(syned, line, token);
				foreach (var character in text)
				{
					if (!char.IsLetter(character) && character != '_')
					{
						return false;
					}
				}
			}
			catch { }

			return true;
		}

		/// <summary>
		/// Collects names from the first IFTLTypes child of each robot container: the parsed
		/// variables, except those starting with 'FUNCTION' or 'CLASS' (case-sensitive), and the
		/// parsed type names. The first occurrence of a name wins, and an exception returns the
		/// names gathered so far.
		/// </summary>
		private Dictionary<string, IntelliSenseItem> GetGlobalFTLTypes()
		{
			var types = new Dictionary<string, IntelliSenseItem>();

			try
			{
				var robotContainerObjects = FTLHelper.GetAllFTLRobotContainerObjects(_projectHandle);
				if (robotContainerObjects == null)
				{
					return types;
				}

				foreach (var robotContainer in robotContainerObjects)
				{
					var typesContainerStub = CoDeSysHelper.GetFirstChildOfType<IFTLTypes>(_projectHandle, robotContainer.MetaObject.ObjectGuid);
					if (typesContainerStub == null)
					{
						continue;
					}

					var typesContainerObject = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, typesContainerStub.ObjectGuid).Object as IFTLTypes;

					var parsedVariables = _ftlTokenParser.GetParsedVariables(typesContainerObject?.Interface?.TextDocument?.Text);
					foreach (var parsedVariable in parsedVariables)
					{
						if (!types.ContainsKey(parsedVariable) && !parsedVariable.StartsWith("FUNCTION") && !parsedVariable.StartsWith("CLASS"))
						{
							types.Add(parsedVariable, new IntelliSenseItem(Common.FTL_TYPES_ICON, parsedVariable, Common.FTL_TYPES_TEXT, parsedVariable, ""));
						}
					}

					var parsedFTLTypes = _ftlTypesParser.GetParsedFTLTypes(typesContainerObject?.Interface?.TextDocument?.Text);
					foreach (var parsedFTLType in parsedFTLTypes)
					{
						if (!types.ContainsKey(parsedFTLType))
						{
							types.Add(parsedFTLType, new IntelliSenseItem(Common.FTL_TYPES_ICON, parsedFTLType, Common.FTL_TYPES_TEXT, parsedFTLType, ""));
						}
					}
				}
			}
			catch
			{
			}

			return types;
		}

		/// <summary>
		/// Same walk over the robot containers, reading the first IFTLGlobalVarList child of each;
		/// a name found in several containers keeps its first item.
		/// </summary>
		private Dictionary<string, IntelliSenseItem> GetGlobalFTLVariables()
		{
			var vars = new Dictionary<string, IntelliSenseItem>();

			try
			{
				var robotContainerObjects = FTLHelper.GetAllFTLRobotContainerObjects(_projectHandle);
				if (robotContainerObjects == null)
				{
					return vars;
				}

				foreach (var robotContainer in robotContainerObjects)
				{
					var ftlGvlStub = CoDeSysHelper.GetFirstChildOfType<IFTLGlobalVarList>(_projectHandle, robotContainer.MetaObject.ObjectGuid);
					if (ftlGvlStub == null)
					{
						continue;
					}

					var varList = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, ftlGvlStub.ObjectGuid).Object as IFTLGlobalVarList;
					var parsedVariables = _ftlTokenParser.GetParsedVariables(varList?.Interface?.TextDocument?.Text);
					foreach (var parsedVariable in parsedVariables)
					{
						if (!vars.ContainsKey(parsedVariable))
						{
							vars.Add(parsedVariable, new IntelliSenseItem(Common.FTL_GVL_ICON, parsedVariable, Common.FTL_GVL_TEXT, parsedVariable, ""));
						}
					}
				}
			}
			catch
			{
			}

			return vars;
		}

		/// <summary>
		/// Parses the variables of the program object chosen by ParentProgramEditorGuid; an invalid
		/// project handle is reported, an unknown object id is ignored, and in both cases nothing
		/// is returned.
		/// </summary>
		private Dictionary<string, IntelliSenseItem> GetProgramFTLVariables()
		{
			var vars = new Dictionary<string, IntelliSenseItem>();

			try
			{
				FTLProgram.FTLProgramObject parentFTLProgram = null;
				try
				{
					if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, ParentProgramEditorGuid))
					{
						parentFTLProgram = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, ParentProgramEditorGuid).Object as FTLProgram.FTLProgramObject;
					}
				}
				catch (InvalidProjectHandleException)
				{
					APEnvironment.Engine?.MessageService?.Error(Resources.Resources.Error_NoValidProjectHandle_Message + ": '" + _projectHandle + "' IRobotContainerObject");
				}
				catch (InvalidObjectGuidException)
				{
				}

				if (parentFTLProgram == null)
				{
					return vars;
				}

				var parsedVariables = _ftlTokenParser.GetParsedVariables(parentFTLProgram.Variables);
				foreach (var parsedVariable in parsedVariables)
				{
					if (!vars.ContainsKey(parsedVariable))
					{
						vars.Add(parsedVariable, new IntelliSenseItem(Common.FTL_VARIABLE_ICON, parsedVariable, Common.FTL_VARIABLE_TEXT, parsedVariable, ""));
					}
				}
			}
			catch
			{
			}

			return vars;
		}

		/// <summary>
		/// Chain of lookups: the edited program's parent gives a project name; the nearest
		/// IRobotObjectHandle above it gives a resource name; FTL projects with that project name
		/// inside the resource's project containers give variables; then the robot's own variable
		/// texts are parsed as well. A missing link returns what was collected so far.
		/// </summary>
		private Dictionary<string, IntelliSenseItem> GetProjectFTLVariables()
		{
			var vars = new Dictionary<string, IntelliSenseItem>();

			try
			{
				string parentProjectName = null;
				var parentProjectGuid = Guid.Empty;
				try
				{
					if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, ParentProgramEditorGuid))
					{
						parentProjectGuid = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, ParentProgramEditorGuid).ParentObjectGuid;
					}
					if (APEnvironment.ObjectMgr.ExistsObject(_projectHandle, parentProjectGuid))
					{
						parentProjectName = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, parentProjectGuid)?.Object?.MetaObject?.Name;
					}
				}
				catch (InvalidProjectHandleException)
				{
					APEnvironment.Engine?.MessageService?.Error(Resources.Resources.Error_NoValidProjectHandle_Message + ": '" + _projectHandle + "' IRobotContainerObject");
				}
				catch (InvalidObjectGuidException)
				{
				}
				catch
				{
					APEnvironment.Engine?.MessageService?.Error(string.Format(Resources.Resources.Error_FTL_InvalidProjectHandle, _projectHandle, "ParentProgramEditorGuid", ParentProgramEditorGuid));
				}

				if (parentProjectName == null)
				{
					return vars;
				}

				var ftlResourceStub = CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(_projectHandle, parentProjectGuid);
				if (ftlResourceStub == null)
				{
					return vars;
				}

				var ftlResourceName = ftlResourceStub.Name;
				var ftlResourceObjects = CoDeSysHelper.GetFTLProjectContainerObjects(_projectHandle, ftlResourceName);
				if (ftlResourceObjects == null)
				{
					return vars;
				}

				foreach (var ftlResource in ftlResourceObjects)
				{
					var ftlProjectObjects = FTLHelper.GetFTLProjectObjects(_projectHandle, ftlResource);
					// Only projects whose name equals the parent's name contribute, so other
					// projects in the same container are skipped.
					foreach (var ftlProject in ftlProjectObjects.Where(project => project?.MetaObject?.Name == parentProjectName))
					{
						var ftlProjectVariablesObject = FTLHelper.GetFTLProjectVariablesObject(_projectHandle, ftlProject);

						var parsedVariables = _ftlTokenParser.GetParsedVariables(ftlProjectVariablesObject.Variables).ToList();
						foreach (var parsedVariable in parsedVariables)
						{
							if (!vars.ContainsKey(parsedVariable))
							{
								vars.Add(parsedVariable, new IntelliSenseItem(Common.FTL_VARIABLE_ICON, parsedVariable, Common.FTL_VARIABLE_TEXT, parsedVariable, ""));
							}
						}
					}
				}

				var ftlResourceRobot = APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, ftlResourceStub.ObjectGuid).Object as IRobotObjectHandle;
				var ftlResourceRobotVariablesObjects = FTLHelper.GetRobotVariablesObjects(_projectHandle, new IRobotObjectHandle[] { ftlResourceRobot })?.ToList();
				// Joining with newlines lets one parser call cover the variable texts of all robot
				// variable objects.
				var ftlResourceVariables = string.Join("\n", ftlResourceRobotVariablesObjects?.Select(v => v.RobotVariables).ToList() ?? new List<string>());
				var ftlResourceParsedVariables = _ftlTokenParser.GetParsedVariables(ftlResourceVariables);

				foreach (var parsedVariable in ftlResourceParsedVariables)
				{
					if (!vars.ContainsKey(parsedVariable))
					{
						vars.Add(parsedVariable, new IntelliSenseItem(Common.FTL_VARIABLE_ICON, parsedVariable, Common.FTL_VARIABLE_TEXT, parsedVariable, ""));
					}
				}
			}
			catch
			{
			}

			return vars;
		}

		/// <summary>
		/// Rebuilds the shared result dictionary on each call. The project is read again on every
		/// keystroke. The sources are added in order: static, global variables, global types,
		/// project, program. A key already added by an earlier source is skipped.
		/// </summary>
		private IntelliSenseItem[] GetMatchingIntelliSenseItemsSorted(string text)
		{
			try
			{
				_intelliSenseItems.Clear();

				_intelliSenseItems.AddRange(_staticIntelliSenseItems.Where(item => item.Key.StartsWith(text, StringComparison.CurrentCultureIgnoreCase)));

				var globalVariables = GetGlobalFTLVariables().Where(item => item.Key.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
				_intelliSenseItems.AddRange(globalVariables.Where(item => !_intelliSenseItems.ContainsKey(item.Key)));

				var globalTypes = GetGlobalFTLTypes().Where(item => item.Key.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
				_intelliSenseItems.AddRange(globalTypes.Where(item => !_intelliSenseItems.ContainsKey(item.Key)));

				var projectVariables = GetProjectFTLVariables().Where(item => item.Key.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
				_intelliSenseItems.AddRange(projectVariables.Where(item => !_intelliSenseItems.ContainsKey(item.Key)));

				var programVariables = GetProgramFTLVariables().Where(item => item.Key.StartsWith(text, StringComparison.CurrentCultureIgnoreCase));
				_intelliSenseItems.AddRange(programVariables.Where(item => !_intelliSenseItems.ContainsKey(item.Key)));
			}
			catch
			{
			}

			// Sorted by key in descending order with the default string comparer, so 'WHILE' comes
			// before 'WAIT'; after an exception the items added before it are still returned.
			return _intelliSenseItems.OrderByDescending(item => item.Key).Select(item => item.Value).ToArray();
		}

		/// <summary>
		/// Reads the token's characters from the buffer at the line start plus the token offset;
		/// any failure gives an empty string.
		/// </summary>
		private static string GetTokenText(SynEdControl syned, int nLine, Token token)
		{
			var text = "";

			try
			{
				var offset = syned.Buffer.GetLineStartOffset(nLine) + token.Offset;
				text = syned.Buffer.GetText(offset, token.Length);
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			catch (Exception)
			{
			}

			return text;
		}

		/// <summary>
		/// Builds the fixed completion list once, per instance, from keywords, types and commands.
		/// It also fills the static KNOWN_TYPES, FTL_COMMANDS and FTL_ENUMS sets that MarkTokens
		/// uses for colouring. A name that appears in two groups keeps the item of the first group.
		/// </summary>
		private Dictionary<string, IntelliSenseItem> InitStaticIntelliSenseItems()
		{
			var items = new Dictionary<string, IntelliSenseItem>();

			var types_and_funcs = GetTypesAndFunctions();
			// Only the last tree returned by the wrapper is used; with none, an empty tree keeps
			// the loops below working.
			var tree = types_and_funcs.Count > 0 ? types_and_funcs.Last() : new FtlTree();

			// Keywords go in first, so a type, command or enum value spelled like a keyword keeps
			// the keyword item.
			foreach (string keyword in KEYWORDS)
			{
				items.Add(keyword, new IntelliSenseItem(Common.FTL_KEYWORD_ICON, keyword, Common.FTL_KEYWORD_TEXT, keyword, ""));
			}

			// Built-in names are removed from KNOWN_TYPES so that adding them below cannot meet a
			// key already present, which Dictionary.Add would reject with an exception.
			KNOWN_TYPES.AddRange(tree.types.Select(type => type.name));
			foreach (var item in BUILTIN_TYPES)
			{
				KNOWN_TYPES.Remove(item);
			}

			foreach (string type in KNOWN_TYPES.Where(n => !items.ContainsKey(n)))
			{
				items.Add(type, new IntelliSenseItem(null, type, Common.KNOWN_TYPE_TEXT, type, ""));
			}

			foreach (string type in BUILTIN_TYPES)
			{
				items.Add(type, new IntelliSenseItem(null, type, Common.BUILTIN_TYPE_TEXT, type, ""));
			}

			// Function names become FTL_COMMANDS, minus every keyword, so no keyword name sits in
			// the command set.
			FTL_COMMANDS.AddRange(tree.functions.Select(func => func.signature.name));
			foreach (var keyword in KEYWORDS)
			{
				FTL_COMMANDS.Remove(keyword);
			}

			foreach (string func in FTL_COMMANDS.Where(n => !items.ContainsKey(n)))
			{
				items.Add(func, new IntelliSenseItem(Common.FTL_COMMAND_ICON, func, Common.FTL_COMMAND_TEXT, func, ""));
			}

			// The values of every enum type are collected into FTL_ENUMS, for colouring and for
			// completion items.
			foreach (var enums in tree?.types?.Where(type => type is FtlEnum))
			{
				FTL_ENUMS.AddRange((enums as FtlEnum)?.enumvalues?.Select(e => e.name));
			}

			foreach (string e in FTL_ENUMS.Where(n => !items.ContainsKey(n)))
			{
				items.Add(e, new IntelliSenseItem(Common.FTL_ENUM_ICON, e, Common.FTL_ENUM_TEXT, e, ""));
			}

			return items;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		[System.Security.SecurityCritical]
		private static List<FtlTree> GetTypesAndFunctions()
		{
			ErrorLoggerStatic.ErrorQueue.Clear();
			try
			{
				if (!FTL_Info.ftlVersionIsValid())
				{
					throw new VersionNotFoundException();
				}

				var apiSources = ApiHelper.GetApiSources(false);
				var csWrapperFTLAdapter = new CSharpWrapperFTLAdapter();
				var returnValue = new List<FtlTree>();
				// The wrapper fills returnValue in place and sends its errors to the logger's
				// callback.
				csWrapperFTLAdapter.GetTypesAndFunctions(ErrorLoggerStatic.ErrorLoggingCallback, apiSources, new Allocator_HGlobal(), returnValue);
				return returnValue;
			}
			catch (VersionNotFoundException)
			{
				System.Windows.Forms.MessageBox.Show(Resources.Resources.Information_FTLVersionNotValid_Message +
											   "FTL name=ftl32.dll, version='" + FTL_Info.getFTLVersion() +
											   ", isValid=" + FTL_Info.ftlVersionIsValid().ToString() +
											   ", is64bit=" + false.ToString());
			}

			return new List<FtlTree>();
		}
	}
}
