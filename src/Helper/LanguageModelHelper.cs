using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics.Helper
{
    /// <summary>
    /// Reads the primary project and the active application through the global CODESYS environment;
    /// it holds no state of its own.
    /// </summary>
    internal static class LanguageModelHelper
    {
        /// <summary>
        /// Returns the names of all objects whose name starts with SM_Drive, in the project of the
        /// newly added language model, else in the primary project.
        /// </summary>
        /// <param name="e">Language model event arguments of the newly added language model, or null.</param>
        /// <returns>Names of all objects of that project whose name starts with SM_Drive.</returns>
        public static IEnumerable<string> GetAllAxisReferenceNames(AddLanguageModelEventArgs e)
        {
            int projectHandle = e?.ProjectHandle ?? APEnvironment.Engine.Projects.PrimaryProject.Handle;

            // Get all drives
            var allObjects = APEnvironment.ObjectMgr.GetAllObjects(projectHandle);
            // Every object in the project is opened for reading just to check its name, so the
            // cost grows with project size. The prefix match is case-sensitive.
            var allDrives = allObjects.Select(objectGuid => APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, objectGuid)).Where(x => x.Name.StartsWith("SM_Drive"));

            // Deferred: the objects are read when the caller enumerates, not when this method
            // returns.
            return allDrives?.Select(x => x.Name);
        }

        /// <summary>
        /// Returns the library path of the selected axis reference.
        /// </summary>
        /// <param name="referenceName">Name of the drive for which the library path should be determined.</param>
        /// <returns>Library path of the drive.</returns>
        public static string GetAxisReferenceLibraryPath(string referenceName)
        {
            int projectHandle = 0;
            var appIdCurrent = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            var compileContext = APEnvironment.LanguageModelMgr.GetCompileContext(appIdCurrent) as ICompileContext10;

            // Returns an empty string when no compile context is available and null when the name
            // is not found, so callers can tell the two apart.
            if (compileContext == null)
            {
                return string.Empty;
            }

            // Exact, case-sensitive name match; the first signature wins if several share the
            // name.
            var smAxisReference = compileContext?.AllSignatures?.FirstOrDefault(i => i.Name.Equals(referenceName));

            if (smAxisReference == null)
            {
                return null;
            }

            return smAxisReference.LibraryPath;
        }
    }
}
