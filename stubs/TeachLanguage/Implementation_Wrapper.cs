// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: Implementation_Wrapper, the entry points (validation, types and functions, API text, CODESYS export).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CSharpWrapperZalleviaTeachLanguage.Checking;

namespace CSharpWrapperZalleviaTeachLanguage
{
    public class Implementation_Wrapper
    {
        /// <summary>File names given to entries about the robot variables and the project variables.</summary>
        public const string ROBOT_VARIABLES_FILENAME = "<robot_variables>", PROJECT_VARIABLES_FILENAME = "<project_variables>";

        /// <summary>
        /// Checks the API sources, then the robot variables (project_global_vars), the project variables and each
        /// program's variables and statements. Every finding goes to the callback; returns their count, -1 on a failure
        /// of the checker itself. vars receives every variable declared in the variable texts.
        /// </summary>
        public int validateProjectWithPrograms(errorLoggingCallback callback, api[] apis, string project_global_vars,
            string project_variables_source, program[] programs, Allocator allocator, out List<FtlVar> vars)
        {
            var checker = new FtlChecker(callback);
            vars = checker.Variables;
            try
            {
                checker.ParseApis(apis);
                var robotVariables = NewScope();
                var projectVariables = NewScope();
                checker.ParseVariables(project_global_vars, ROBOT_VARIABLES_FILENAME, filetype.FILETYPE_PROJECT_GLOBAL_VARS, robotVariables);
                checker.ParseVariables(project_variables_source, PROJECT_VARIABLES_FILENAME, filetype.FILETYPE_PROJECT_VAR, projectVariables);
                programs = programs?.Where(p => p != null).ToArray() ?? new program[0];
                var programNames = new HashSet<string>(programs.Select(p => p.name ?? ""), StringComparer.OrdinalIgnoreCase);
                foreach (program p in programs)
                {
                    var programVariables = NewScope();
                    checker.ParseVariables(p.varSource, p.name, filetype.FILETYPE_PROGRAM_VAR, programVariables);
                    checker.CheckStatements(p.stmtSource, p.name, name => programVariables.ContainsKey(name) || projectVariables.ContainsKey(name)
                        || robotVariables.ContainsKey(name) || checker.ApiNames.ContainsKey(name) || programNames.Contains(name));
                }
                return checker.Count;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Adds one tree with the types, functions and global variables of all API sources; returns the count of entries reported, -1 on a failure.</summary>
        public int getTypesAndFunctions(errorLoggingCallback callback, api[] apis, Allocator allocator, List<FtlTree> types_and_functions)
        {
            try
            {
                var checker = new FtlChecker(callback);
                checker.ParseApis(apis);
                types_and_functions.Add(checker.Tree);
                return checker.Count;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>The tree's global variables as API source (VAR_GLOBAL EXTERN ... END_VAR); empty when it has none.</summary>
        public string getApiString(FtlTree types_and_functions)
        {
            if (types_and_functions?.globalVars == null || types_and_functions.globalVars.Count == 0)
                return "";
            var sb = new StringBuilder("VAR_GLOBAL EXTERN\r\n");
            foreach (FtlGlobalVar globalVar in types_and_functions.globalVars)
                sb.Append("  ").Append(globalVar.name).Append(" : ").Append(TypeText(globalVar.type)).Append("\r\n");
            return sb.Append("END_VAR\r\n").ToString();
        }

        /// <summary>
        /// Turns the FUNCTION and CLASS declarations into CODESYS POUs and the API_POU_* list; see CodesysExport.
        /// With allApis false only the sources that may not declare globals (the user's types) give POUs; the others
        /// only resolve types. Returns the POU and list declarations, then the XML last; empty after a declaration error.
        /// </summary>
        public string[] getCODESYSString(errorLoggingCallback callback, api[] apis, Allocator allocator, bool allApis)
        {
            var checker = new FtlChecker(callback);
            checker.ParseApis(apis);
            if (checker.Count > 0)
                return new string[0];
            return CodesysExport.Create(checker.Tree, source => allApis || source?.has_var_global_allowed == false);
        }

        internal static string TypeText(FtlType type)
        {
            switch (type)
            {
                case FtlArray array: return $"ARRAY[{array.lowerBound}..{array.upperBound}] OF {TypeText(array.type)}";
                case FtlMapTo map: return "MAPTO " + TypeText(map.target);
                default: return type?.name;
            }
        }

        private static Dictionary<string, string> NewScope() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
