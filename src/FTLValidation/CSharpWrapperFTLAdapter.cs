/*
 * Adapts the wrapper base class's validation, type-and-function lookup, API string and CODESYS
 * string calls so that they take Lists instead of arrays, and packages the validation outcome into
 * a result object. Validation turns the api list into an array and calls the inherited
 * validateProjectWithPrograms. That call writes the project variables through its out parameter
 * straight into the currentVariables field. The return code and those variables are then wrapped
 * together in a result. Any exception during validation becomes a result with code -1 and null
 * variables, so callers only need to inspect the return code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.FTLValidation
{
    public class CSharpWrapperFTLAdapter : Implementation_Wrapper
    {
        /// <summary>
        /// Filled by reference from the out argument of each validation call. It starts as an empty
        /// list, so it is never null before the first call.
        /// </summary>
        private List<FtlVar> currentVariables = new List<FtlVar>();

        /// <summary>
        /// Validates APIs with programs against a SPECIFIC dll version
        /// </summary>
        public CSharpWrapperFTLResult ValidateProjectWithPrograms(
            CSharpWrapperZalleviaTeachLanguage.errorLoggingCallback impl_errorLoggingCallback,
            List<api> apis,
            string project_global_vars,
            string project_variables_source,
            CSharpWrapperZalleviaTeachLanguage.program[] programs,
            CSharpWrapperZalleviaTeachLanguage.Allocator allocator
        )
        {
            try
            {
                // Arguments are evaluated left to right, so currentVariables is read only after
                // validateProjectWithPrograms has returned and written it. The result therefore
                // carries the variables from this call.
                return new CSharpWrapperFTLResult(
                    validateProjectWithPrograms(
                        impl_errorLoggingCallback,
                        apis.ToArray(),
                        project_global_vars,
                        project_variables_source,
                        programs,
                        allocator,
                        out currentVariables
                    ),
                    currentVariables
                );
            }
            catch (Exception)
            {
                //just handling an exception as all other Validate function reports it implicitly as return code
                return new CSharpWrapperFTLResult(-1, null);
            }
        }

        public int GetTypesAndFunctions(
            CSharpWrapperZalleviaTeachLanguage.errorLoggingCallback impl_errorLoggingCallback,
            List<api> apis,
            CSharpWrapperZalleviaTeachLanguage.Allocator allocator,
            List<CSharpWrapperZalleviaTeachLanguage.FtlTree> types_and_functions)
        {
            return getTypesAndFunctions(impl_errorLoggingCallback, apis.ToArray(), allocator, types_and_functions);
        }

        public string GetApiString(FtlTree types_and_functions)
        {
            return getApiString(types_and_functions);
        }

        public string[] GetCODESYSString(CSharpWrapperZalleviaTeachLanguage.errorLoggingCallback impl_errorLoggingCallback, List<api> apis, CSharpWrapperZalleviaTeachLanguage.Allocator allocator)
        {
            // Callers can't choose the final argument; this method always passes false.
            return getCODESYSString(impl_errorLoggingCallback, apis.ToArray(), allocator, false);
        }
    }
}
