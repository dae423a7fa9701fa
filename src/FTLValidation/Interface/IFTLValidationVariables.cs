/*
 * Holds the variable names found invalid alongside the tree of valid FTL variables.
 */
using System.Collections.Generic;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.FTLValidation.Interface
{
    public interface IFTLValidationVariables
    {
        List<string> InvalidVariableNames { get; set; }
        FtlTree ValidFTLVariables { get; set; }
    }
}
