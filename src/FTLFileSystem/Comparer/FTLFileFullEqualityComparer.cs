using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    /// <summary>
    /// This comparer returns true if: path and size of the first file is equal to
    /// the path and size of the second file AND Content is equal (each byte will be checked).
    /// </summary>
    public class FTLFileFullEqualityComparer : IEqualityComparer<FTLFile>
    {
        public bool Equals(FTLFile file1, FTLFile file2)
        {
            // The file paths are case insensitive on windows
            if (file1 == null && file2 == null)
                return true;

            if (file1 == null | file2 == null)
                return false;

            // Size is compared first as a cheap shortcut before the byte comparison.
            if (file1.Size != file2.Size)
                return false;

            if (!file1.Path.Equals(file2.Path, StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (CompareMemoryStreams(file1.Content, file2.Content))
                return true;

           return false;
        }

        public int GetHashCode(FTLFile fileBase)
        {
            var hashPath = fileBase.Path == null ? 0 : fileBase.Path.ToLowerInvariant().GetHashCode();
            // Convert.ToInt32 throws for files larger than int.MaxValue bytes.
            var hashSize = Convert.ToInt32(fileBase.Size).GetHashCode();
            return hashPath ^ hashSize;
        }

        /// <summary>
        /// https://stackoverflow.com/questions/71596/how-do-i-quickly-determine-if-two-streams-are-equal
        /// </summary>
        /// <param name="stream1"></param>
        /// <param name="stream2"></param>
        /// <returns></returns>
        private bool CompareMemoryStreams(Stream stream1, Stream stream2)
        {
            if (stream1 == null && stream2 == null)
                return true;

            if (stream1 == null || stream2 == null)
                return false;

            // One of the stream is unreadable and has length 0 -> thus this is considered as equal
            if (!stream1.CanRead && stream2.CanRead && stream2.Length == 0)
                return true;

            if (!stream2.CanRead && stream1.CanRead && stream1.Length == 0)
                return true;

            try
            {
                // Reading Length on a disposed stream throws; that case is treated as unequal.
                if (stream1.Length != stream2.Length)
                    return false;
            }
            catch (ObjectDisposedException)
            {
                // This can happen, if the underling referenced project was deleted by VS
                return false;
            }

            // Make sure to start to compare at the start of the stream
            stream1.Seek(0, SeekOrigin.Begin);
            stream2.Seek(0, SeekOrigin.Begin);

            MemoryStream ms1 = new MemoryStream();
            MemoryStream ms2 = new MemoryStream();

            // Both streams are fully buffered, so memory use is about twice the file size.
            stream1.CopyTo(ms1);
            stream2.CopyTo(ms2);

            ms1.Seek(0, SeekOrigin.Begin);
            ms2.Seek(0, SeekOrigin.Begin);

            // Byte-for-byte comparison; equal lengths were already confirmed above.
            return ms1.ToArray().SequenceEqual(ms2.ToArray());
        }
    }
}
