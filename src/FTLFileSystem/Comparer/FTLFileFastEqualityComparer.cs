using System;
using System.Collections.Generic;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    /// <summary>
    /// This comparer returns true if the path
    /// of the first file is equal to the path of the second file
    /// </summary>
    public class FTLFileFastEqualityComparer : IEqualityComparer<FTLFile>
    {
        public bool Equals(FTLFile file1, FTLFile file2)
        {
            if (file1 == null && file2 == null)
                return true;

            // Non-short-circuit OR; both operands are plain null checks, so the result matches ||.
            if (file1 == null | file2 == null)
                return false;

            // Paths are compared ignoring case, matching the case-insensitive path rules of the
            // file system.
            if (file1.Path.Equals(file2.Path, StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        public int GetHashCode(FTLFile fileBase)
        {
            // Only the path counts in Equals, so only the lowercase path is hashed.
            return fileBase.Path?.ToLowerInvariant().GetHashCode() ?? 0;
        }
    }
}
