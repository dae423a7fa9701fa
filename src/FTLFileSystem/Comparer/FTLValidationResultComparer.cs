/*
 * Treats two validation results as equal when they have the same runtime type and the same IsValid
 * and ErrorMessage values. The hash leaves out the type, but equal results still hash alike.
 */
using  Zallevia.Robotics.FTLValidation.Interface;
using System.Collections.Generic;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    public class FTLValidationResultComparer : IEqualityComparer<IFTLValidationResult>
    {
        public bool Equals(IFTLValidationResult x, IFTLValidationResult y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return x.IsValid == y.IsValid && x.ErrorMessage == y.ErrorMessage;
        }

        public int GetHashCode(IFTLValidationResult obj)
        {
            unchecked
            {
                // Example: a valid result gives 1 * 397, which is XORed with the message hash.
                // Unchecked lets the product wrap instead of throwing on overflow.
                return (obj.IsValid.GetHashCode() * 397) ^ (obj.ErrorMessage != null ? obj.ErrorMessage.GetHashCode() : 0);
            }
        }
    }
}
