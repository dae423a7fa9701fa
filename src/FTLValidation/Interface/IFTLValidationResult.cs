/*
 * One validation outcome: whether it passed, an error message, and the object type.
 */
using System;

namespace Zallevia.Robotics.FTLValidation.Interface
{
    public interface IFTLValidationResult
    {
        bool IsValid { get; set; }
        string ErrorMessage { get; set; }
        Type ObjectType { get; set; }
    }
}
