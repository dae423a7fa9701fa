using System.Collections.Generic;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    /// <summary>
    /// This comparer checks if two FTLPrograms are equal, by checking each item in the FTLProgram.
    /// A Program is equal if:
    /// - each item of the underlying FTLFiles is equal by comparing the path, size and each stream byte for byte.
    /// - The program name is equal
    /// </summary>
    public class FTLProgramFullEqualityComparer : IEqualityComparer<FTLProgram>
    {
        private readonly FTLFileFullEqualityComparer _fileFullComparer = new FTLFileFullEqualityComparer();

        public bool Equals(FTLProgram prog1, FTLProgram prog2)
        {
            if (prog1 == null && prog2 == null)
                return true;

            if (prog1 == null | prog2 == null)
                return false;

            if (ReferenceEquals(prog1, prog2))
                return true;

            // Throws when either name is null, while GetHashCode tolerates a null name.
            if (prog1.Name.ToLowerInvariant() != prog2.Name.ToLowerInvariant())
                return false;

            // An empty file on either side counts as equal to a missing one on the other.
            var emptyCodefileOrNull = (prog1.CodeFile?.Size == 0 && prog2.CodeFile == null) || (prog2.CodeFile?.Size == 0 && prog1.CodeFile == null);
            var emptyVariablesFileOrNull = (prog1.VariablesFile?.Size == 0 && prog2.VariablesFile == null) || (prog2.VariablesFile?.Size == 0 && prog1.VariablesFile == null);
            // Both files must match, each either byte for byte or through the empty-versus-missing
            // rule.
            if ((emptyCodefileOrNull
                 ||
                 _fileFullComparer.Equals(prog1.CodeFile, prog2.CodeFile))

              && (emptyVariablesFileOrNull
                 ||
                 _fileFullComparer.Equals(prog1.VariablesFile, prog2.VariablesFile)))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(FTLProgram prog)
        {
            // Hashes the lowercase name only, so it is consistent with the name check in Equals.
            return prog.Name?.ToLowerInvariant().GetHashCode() ?? 0;
        }
    }
}
