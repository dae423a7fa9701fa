// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: the data types passed to and from the FTL library (sources, error log, debug infos, token names, version, allocators).
using System.Collections.Generic;
using CSharpWrapperZalleviaTeachLanguage.Checking;

namespace CSharpWrapperZalleviaTeachLanguage
{
    /// <summary>One API source text; has_var_global_allowed is false for sources that may not declare globals (the user's types).</summary>
    public class api
    {
        public string api_filename;
        public string api_source;
        public bool has_var_global_allowed;
    }

    /// <summary>One FTL program: its variable text and its statement text.</summary>
    public class program
    {
        public string name;
        public string varSource;
        public string stmtSource;
    }

    public enum filetype
    {
        NO_FILETYPE,
        FILETYPE_API,
        FILETYPE_PROJECT_GLOBAL_VARS,
        FILETYPE_PROJECT_VAR,
        FILETYPE_PROGRAM_VAR,
        FILETYPE_PROGRAM_STMTS
    }

    public delegate void errorLoggingCallback(ErrorLog errorLog);

    /// <summary>One reported entry; line and column are 0-based, -1 when unknown.</summary>
    public class ErrorLog
    {
        public int code;
        public string error_string;
        public string filename;
        public filetype filetype;
        public int line = -1;
        public int column = -1;
        public List<AdditionalDebugInfo> additionalDebugInfos = new List<AdditionalDebugInfo>();
    }

    public enum LogArgT
    {
        FTL_LOG_ARG_END,
        FTL_LOG_ARG_EXPECTED_TOKEN_TYPE,
        FTL_LOG_ARG_GOT_TOKEN_TYPE,
        FTL_LOG_ARG_IDENTIFIER,
        FTL_LOG_ARG_CALLLIST
    }

    public class AdditionalDebugInfo
    {
        public LogArgT type;
    }

    public class AdditionalDebugInfoExpectedTokenType : AdditionalDebugInfo
    {
        public int expectedToken;
        public AdditionalDebugInfoExpectedTokenType(int token) { type = LogArgT.FTL_LOG_ARG_EXPECTED_TOKEN_TYPE; expectedToken = token; }
    }

    public class AdditionalDebugInfoGotTokenType : AdditionalDebugInfo
    {
        public int gottenToken;
        public AdditionalDebugInfoGotTokenType(int token) { type = LogArgT.FTL_LOG_ARG_GOT_TOKEN_TYPE; gottenToken = token; }
    }

    public class AdditionalDebugInfoIdentifier : AdditionalDebugInfo
    {
        public string identifiername;
        public AdditionalDebugInfoIdentifier(string name) { type = LogArgT.FTL_LOG_ARG_IDENTIFIER; identifiername = name; }
    }

    public class AdditionalDebugInfoCallList : AdditionalDebugInfo
    {
        public List<CallListElement> callList = new List<CallListElement>();
        public AdditionalDebugInfoCallList() { type = LogArgT.FTL_LOG_ARG_CALLLIST; }
    }

    public class CallListElement
    {
        public string name;
        public int lineOfCall = -1;
    }

    /// <summary>Display names of the token kinds named in expected/got debug infos.</summary>
    public class MapTokenTypes
    {
        private static readonly MapTokenTypes instance = new MapTokenTypes();
        public readonly Dictionary<int, string> tokens = new Dictionary<int, string>();

        private MapTokenTypes()
        {
            foreach (var pair in Lexer.KindNames)
                tokens[(int)pair.Key] = pair.Value;
        }

        public static MapTokenTypes getInstance() => instance;
    }

    public static class FTL_Info
    {
        /// <summary>The replacement is built with the plug-in, so the version it reports is the one expected.</summary>
        public static bool ftlVersionIsValid() => getFTLVersion().StartsWith("1.");

        public static string getFTLVersion() => typeof(FTL_Info).Assembly.GetName().Version.ToString();
    }

    /// <summary>Stands for the native library's memory allocator; the managed checker allocates nothing natively.</summary>
    public abstract class Allocator
    {
    }

    public class Allocator_HGlobal : Allocator
    {
    }
}
