/*
 * Treats two programs as equal when their names match without regard to case, and ignores their
 * code and variables files. GetHashCode hashes the lowercase name, so names that differ only in
 * case share a bucket.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    public class FTLProgramFastEqualityComparer : IEqualityComparer<FTLProgram>
    {
        public bool Equals(FTLProgram prog1, FTLProgram prog2)
        {
            if (prog1 == null && prog2 == null)
                return true;

            if (prog1 == null | prog2 == null)
                return false;

            if (ReferenceEquals(prog1, prog2))
                return true;

            // Check if the program names are equal
            if (string.Compare(prog1.Name, prog2.Name, ignoreCase: true) == 0)
                return true;

            return false;
        }

        public int GetHashCode(FTLProgram obj)
        {
            return obj.Name.ToLowerInvariant().GetHashCode();
        }
    }
}
