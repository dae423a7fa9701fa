/*
 * Carries one validation outcome: a validity flag, an error message and the type of the object
 * that was checked.
 */
using System;

namespace Zallevia.Robotics.FTLValidation
{
    public class FTLValidationResult : Zallevia.Robotics.FTLValidation.Interface.IFTLValidationResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public Type ObjectType { get; set; }
    }
}
