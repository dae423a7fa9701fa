using System.Collections.Generic;

using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.FTLValidation
{
    /// <summary>
    /// Carries the outcome of one project validation. The defaults mean a severe error with no
    /// variables.
    /// </summary>
    public class CSharpWrapperFTLResult
    {
        /// <summary>
        /// Negative return value means severe error, 
        /// 0 means, no validation errors were found, otherwise number of validation errors, or warnings
        /// </summary>
        public int ReturnCode { get; set; }
        public List<FtlVar> CurrentVariables { get; set; }
        public CSharpWrapperFTLResult(int returnCode = -1, List<FtlVar> currentVariables = null)
        {
            ReturnCode = returnCode;
            CurrentVariables = currentVariables;
        }
    }
}
