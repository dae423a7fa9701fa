using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    /// <summary>
    /// This comparer checks if two projects are equal. A project is equal if:
    /// - path of both projects is equal
    /// - ftlProjectVariables of both projects are equal
    /// - Count of programs in both projects are equal
    /// - ftl programs are equal / exists in collections of ftlProgram
    /// </summary>
    public class FTLProjectFastEqualityComparer : IEqualityComparer<FTLProject>
    {
        private readonly FTLFileFullEqualityComparer _fileFullComparer = new FTLFileFullEqualityComparer();
        private readonly FTLProgramFullEqualityComparer _ftlProgramFullComparer = new FTLProgramFullEqualityComparer();

        public bool Equals(FTLProject dir1, FTLProject dir2)
        {
            if (dir1 == null && dir2 == null)
                return true;

            if (dir1 == null | dir2 == null)
                return false;

            if (ReferenceEquals(dir1, dir2))
                return true;

            // Path is read without a null check, so a project with a null Path throws here.
            if (!dir1.Path.Equals(dir2.Path, StringComparison.InvariantCultureIgnoreCase))
                return false;

            // The count check comes first, so the intersect below only has to confirm that every
            // program of dir1 has a match.
            if (dir1.FTLPrograms.Count != dir2.FTLPrograms.Count)
                return false;

            // Despite the "fast" name, project variables are compared byte for byte through the
            // full file comparer.
            if (!_fileFullComparer.Equals(dir1.FTLProjectVariables, dir2.FTLProjectVariables))
                return false;

            // Check if the programs of the two project directories are equal
            if (dir1.FTLPrograms.Intersect(dir2.FTLPrograms, _ftlProgramFullComparer).ToList().Count !=
                dir1.FTLPrograms.Count)
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(FTLProject dir)
        {
            // Hashes the lowercase path, so it is consistent with the case-insensitive path check
            // in Equals.
            return dir.Path?.ToLowerInvariant().GetHashCode() ?? 0;
        }
    }
}
