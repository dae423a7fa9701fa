/*
 * Makes sure a project references three required robotics libraries, finds the highest installed
 * version of the main one, and stores it in a static version property that raises a change event.
 * LoadRoboticLibraries and UpdateZalleviaRobotics3Version both get the library manager and loader
 * from the component manager. Both then use AddLibs to collect the display names referenced under
 * each of three accepted vendor strings, once without and once with placeholder references.
 * LoadRoboticLibraries then adds or upgrades references, while UpdateZalleviaRobotics3Version only
 * refreshes the version. The extension methods at the end filter signatures by name, library and
 * vendor, and return instance paths for a single match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.LibManObject;

namespace Zallevia.Robotics.Helper
{
    public static class LibraryLoader
    {
        #region Private fields

        /// <summary>
        /// All three vendor strings are accepted. Each library lookup and each reference query
        /// checks a library against every one of them, so a library published under any of them
        /// counts.
        /// </summary>
        private const string COMPANY_NAME               = "Zallevia SE & Co. KG";
        private const string COMPANY_NAME_PLAIN         = "Zallevia";
        private const string COMPANY_NAME_OLD           = "Zallevia AG & Co. KG";
        /// <summary>
        /// Titles of the three libraries a robotics project must reference. Only the first one's
        /// version is tracked, and in the direct and placeholder cases it is the only one upgraded.
        /// </summary>
        private const string ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME          = "Zallevia_Robotics_3";
        private const string ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME      = "Zallevia_RTV_Panel_3";
        private const string ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME = "Zallevia_Teach_Language_3";
        /// <summary>
        /// Backing field for the tracked version. It stays null until a lookup finds the main
        /// library, and because the class is static it is shared by every caller.
        /// </summary>
        private static Version _zalleviaRobotics3Version = null;
        /// <summary>
        /// Component type id passed to TryCreateInstance to get the managed library manager, which
        /// lists every installed library.
        /// </summary>
        private static readonly Guid MANAGEDLIBRARYMANAGER_GUID = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

        #endregion

        #region Public fields

        /// <summary>
        /// Starts with an empty delegate so the setter can raise it without a null check when
        /// nobody has subscribed. The sender is null because the class is static.
        /// </summary>
        public static event EventHandler ZalleviaRobotics3VersionChanged = delegate { };

        public static Version ZalleviaRobotics3Version
        {
            get => _zalleviaRobotics3Version;

            set
            {
                // Version's == operator compares by value, so assigning an equal version, or null
                // over null, returns here and raises no event.
                if (_zalleviaRobotics3Version == value)
                {
                    return;
                }

                _zalleviaRobotics3Version = value;
                ZalleviaRobotics3VersionChanged(null, EventArgs.Empty);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The method adds or upgrades references for the given project and application. With no
        /// library manager it returns silently, and with no loader it throws. If the main library
        /// is not installed, it warns and leaves references untouched. Otherwise it takes one of
        /// three cases: placeholder-only references, direct references, or no references at all.
        /// </summary>
        public static void LoadRoboticLibraries(int projectHandle, Guid applicationGuid)
        {
            IManagedLibraryManager libraryManager = ComponentManager.Singleton?.TryCreateInstance<IManagedLibraryManager>(MANAGEDLIBRARYMANAGER_GUID);

            if (libraryManager == null)
            {
                return;
            }

            // Returns all availiable libraries, with chosen detail level
            IManagedLibrary[] allAvailiableLibraries = libraryManager.GetAllLibraries(true);

            // The loader must implement ILibraryLoader14 to provide LoadPlaceholderLibrary and
            // DefaultPlaceholderResolverTypeGuid. A loader that does not yields null here, which
            // leads to the exception.
            ILibraryLoader14 libraryLoader = ComponentManager.Singleton?.InstanceFactory.TryGetSystemInstance<ILibraryLoader>() as ILibraryLoader14;

            if (libraryLoader == null)
            {
                throw new NullReferenceException($"{Resources.Resources.Error_CouldNotCreate_Message} ILibraryLoader14");
            }

            // Each list gathers display names for all three titles under all three vendor strings,
            // so it holds up to nine query results. Duplicates are kept, which the Except below
            // removes.
            List<string> librariesWithoutPlaceholdersInLibraryManager = new List<string>();
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME, false);
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME, false);
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME, false);

            List<string> librariesWithPlaceholdersInLibraryManager = new List<string>();
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME, true);
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME, true);
            AddLibs(projectHandle, applicationGuid, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME, true);

            // Libraries that are only referenced through placeholders.
            List<string> missingReferencedLibraries = librariesWithPlaceholdersInLibraryManager.Except(librariesWithoutPlaceholdersInLibraryManager).ToList();

            // Get the highest version of Zallevia_Robotics_3
            var lib = allAvailiableLibraries.OrderByDescending(v => v.Version).FirstOrDefault(l => l.Title == ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME && (l.Company == COMPANY_NAME_OLD || l.Company == COMPANY_NAME || l.Company == COMPANY_NAME_PLAIN));

            // Null when no installed library has the main title together with one of the accepted
            // vendors. The version property then keeps its previous value.
            if (lib == null)
            {
                APEnvironment.Engine?.MessageService?.Warning(string.Format(Resources.Resources.Error_FailedToLoadLibrary_Message, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME));
                return;
            }

            // The version is set before any reference changes, so subscribers see the newest
            // installed version even when nothing is loaded. If no placeholder-only reference to
            // the main library exists, a non-empty direct list leads to loading the newest main
            // library, unless that exact display name is already referenced. This holds even when
            // the existing direct reference belongs to one of the other two libraries.
            ZalleviaRobotics3Version = lib.Version;

            // Check if there is a placeholder library referenced for the required lib
            if (missingReferencedLibraries.Any(displayName => displayName.StartsWith($"{lib.Title},")) && missingReferencedLibraries.Any())
            {
                // Check if there is a more recent library
                if (missingReferencedLibraries.All(x => x != lib.DisplayName))
                {
                    // Example: the placeholder list minus the direct list is ["A, 1.0 (V)"] and
                    // the newest is "A, 2.0 (V)", so the placeholder named after the title is
                    // resolved to 2.0. If the missing list already held "A, 2.0 (V)", nothing
                    // would load.
                    libraryLoader.LoadPlaceholderLibrary(ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME, lib.DisplayName, projectHandle, applicationGuid, libraryLoader.DefaultPlaceholderResolverTypeGuid, false);
                }
            }
            else if (librariesWithoutPlaceholdersInLibraryManager.Any())
            {
                // Check if there is a more recent libarary
                if (librariesWithoutPlaceholdersInLibraryManager.All(x => x != lib.DisplayName))
                {
                    // Only Zallevia_Robotics_3 is upgraded here; the panel and teach-language
                    // references stay at their current versions.
                    libraryLoader.LoadLibrary(lib.DisplayName, projectHandle, applicationGuid, false);
                }
            }
            else
            {
                // None of the required libraries is referenced yet, so load the last available version of each.
                // lib above is the newest Zallevia_Robotics_3; a missing panel or teach language library is warned about.
                libraryLoader.LoadLibrary(lib.DisplayName, projectHandle, applicationGuid, false);

                // Display names here are matched by prefix rather than by exact title, with the
                // same three-vendor filter as the main library.
                foreach (var libName in new[] { ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME, ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME })
                {
                    // OrderBy followed by LastOrDefault picks the highest version. A title that
                    // merely begins with libName would also match.
                    var newest = allAvailiableLibraries.Where(l => l.DisplayName.StartsWith(libName) && (l.Company == COMPANY_NAME_OLD || l.Company == COMPANY_NAME || l.Company == COMPANY_NAME_PLAIN)).OrderBy(l => l.Version).LastOrDefault();
                    // A missing panel or teach-language library only produces a warning. The main
                    // library is already loaded, so the loop continues with the next name.
                    if (newest == null)
                        APEnvironment.Engine?.MessageService?.Warning(string.Format(Resources.Resources.Error_FailedToLoadLibrary_Message, libName));
                    else
                        libraryLoader.LoadLibrary(newest.DisplayName, projectHandle, applicationGuid, false);
                }
            }
        }

        /// <summary>
        /// Determines the highest available version of the Zallevia_Robotics_3 library
        /// </summary>
        /// <returns>The version of Zallevia_Robotics_3 if it is available. Otherwise, null</returns>
        public static Version UpdateZalleviaRobotics3Version()
        {
            // Runs the same lookups as LoadRoboticLibraries for the active application but changes
            // no references. It returns null with no library manager, or with a warning when the
            // main library is not installed, and throws when the loader lacks ILibraryLoader14.
            // Otherwise it stores and returns the newest version.
            int projectHandle = 0;
            Guid appIdCurrent = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            IManagedLibraryManager libraryManager = ComponentManager.Singleton?.TryCreateInstance<IManagedLibraryManager>(MANAGEDLIBRARYMANAGER_GUID);

            if (libraryManager == null)
            {
                return null;
            }

            // Returns all availiable libraries, with chosen detail level
            IManagedLibrary[] allAvailiableLibraries = libraryManager.GetAllLibraries(true);

            ILibraryLoader14 libraryLoader = ComponentManager.Singleton?.InstanceFactory.TryGetSystemInstance<ILibraryLoader>() as ILibraryLoader14;

            if (libraryLoader == null)
            {
                throw new NullReferenceException($"{Resources.Resources.Error_CouldNotCreate_Message} ILibraryLoader14");
            }

            List<string> librariesWithoutPlaceholdersInLibraryManager = new List<string>();
            // Passes the handle left by the active application lookup, which starts from 0
            // where LoadRoboticLibraries gets a project handle.
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME, false);
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME, false);
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithoutPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME, false);

            List<string> librariesWithPlaceholdersInLibraryManager = new List<string>();
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME, true);
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_RTV_LIB_NAME, true);
            AddLibs(projectHandle, appIdCurrent, libraryLoader, librariesWithPlaceholdersInLibraryManager, ROBOTIC_REQUIRED_ZALLEVIA_TEACH_LANGUAGE_LIB_NAME, true);

            // Get the highest version of Zallevia_Robotics_3
            var lib = allAvailiableLibraries.OrderByDescending(v => v.Version).FirstOrDefault(l => l.Title == ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME && (l.Company == COMPANY_NAME_OLD || l.Company == COMPANY_NAME || l.Company == COMPANY_NAME_PLAIN));

            // Returning null here leaves the property at its previous value, so the property and
            // the return value can differ.
            if (lib == null)
            {
                APEnvironment.Engine?.MessageService?.Warning(string.Format(Resources.Resources.Error_FailedToLoadLibrary_Message, ROBOTIC_REQUIRED_ZALLEVIA_LIB_NAME));
                return null;
            }

            ZalleviaRobotics3Version = lib.Version;

            // Returns the property rather than lib.Version; both are equal whether or not the
            // setter raised the event.
            return ZalleviaRobotics3Version;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Accepts ILibraryLoader8, the interface that provides GetReferencedLibraries, which the
        /// callers' ILibraryLoader14 instance satisfies. It runs one query per vendor string for
        /// the same title and appends every result to allLibs in old, current, plain order. Nothing
        /// is deduplicated, so reusing a list keeps adding entries. The withPlaceholders flag is
        /// passed straight through.
        /// </summary>
        private static void AddLibs(int projectHandle, Guid applicationGuid, ILibraryLoader8 libraryLoader, List<string> allLibs, string libName, bool withPlaceholders)
        {
            var referencedLibsOldCompanyName = libraryLoader.GetReferencedLibraries(projectHandle, applicationGuid, libName, COMPANY_NAME_OLD, true, withPlaceholders);
            var referencedLibsCompanyName = libraryLoader.GetReferencedLibraries(projectHandle, applicationGuid, libName, COMPANY_NAME, true, withPlaceholders);
            var referencedLibsPlainCompanyName = libraryLoader.GetReferencedLibraries(projectHandle, applicationGuid, libName, COMPANY_NAME_PLAIN, true, withPlaceholders);

            allLibs.AddRange(referencedLibsOldCompanyName);
            allLibs.AddRange(referencedLibsCompanyName);
            allLibs.AddRange(referencedLibsPlainCompanyName);
        }

        #endregion


        /// <summary>
        /// Returns the array of paths available for instancing a function block with a given name.
        /// </summary>
        /// <param name="comCon"></param>
        /// <param name="name">Initial symbol name</param>
        /// <param name="libName">Name of library</param>
        /// <param name="libVendor">Vendor of library</param>
        /// <param name="paths">Paths available for instancing.</param>
        /// <returns></returns>
        public static bool InstancePaths(this ICompileContext8 comCon, string name, string libName, string libVendor, out IEnumerable<string> paths)
        {
            // A null compile context or signature set leaves sigs null, so count has no value and
            // the method reports false with null paths.
            var sigs = comCon?.AllSignatures?.Find(name, libName, libVendor);

            // Example outcomes: zero matches give true with empty paths, one match gives true with
            // that signature's instance paths, and two or more matches give false with null paths.
            int? count = sigs?.Count();
            if (count.HasValue)
            {
                switch (count.GetValueOrDefault())
                {
                    // If count == 0 we just return an empty list
                    case 0:
                        paths = Enumerable.Empty<string>();
                        return true;
                    // If count == 1 we return the instance paths of that signature
                    case 1:
                        var sig = sigs.First();
                        // Only the returned paths are kept. The variables and return types
                        // produced through the out parameters are discarded.
                        paths = comCon.InstancePaths(sig, out var vars, out var retTypes, true, false, true);
                        return true;
                }
            }

            paths = null;
            return false;
        }

        /// <summary>
        /// Returns all ISignatures from the given set whose library matches the supplied name and
        /// vendor.
        /// </summary>
        /// <param name="sigs">Signatures to filter</param>
        /// <param name="libName">Name of library to require.</param>
        /// <param name="libVendor">Vendor of library to require.</param>
        /// <returns></returns>
        public static IEnumerable<ISignature> AllFromLib(
            this IEnumerable<ISignature> sigs, string libName, string libVendor)
        {
            // This is an iterator, so the loader is fetched and signatures are checked only when
            // the caller enumerates, not when the method is called.
            var libLoader = APEnvironment.LibraryLoader;

            foreach (var sig in sigs)
            {
                string name;
                string version;
                string vendor;

                // Signatures whose LibraryPath does not parse as a library display name are
                // skipped and never yielded.
                if (libLoader.ParseDisplayName(sig.LibraryPath, out name, out version, out vendor))
                {
                    // A null libName or libVendor is compared as an empty string. Both comparisons
                    // ignore case using the invariant culture.
                    if (string.Equals(libName ?? string.Empty, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (string.Equals(libVendor ?? string.Empty, vendor, StringComparison.InvariantCultureIgnoreCase))
                            yield return sig;
                    }
                }
            }
        }

        /// <summary>
        /// Returns all signatures with the given name.
        /// </summary>
        /// <param name="sigs"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static IEnumerable<ISignature> Find(this IEnumerable<ISignature> sigs,
                                                  string name, string libName, string libVendor)
        {
            // A null or empty name yields no signatures, so InstancePaths then reports true with
            // empty paths rather than false.
            if (string.IsNullOrEmpty(name))
                return Enumerable.Empty<ISignature>();

            // The name match ignores case, so "Fb_Move" and "FB_MOVE" select the same signatures
            // before the library and vendor filter runs.
            return sigs.Where(sig => string.Equals(
                sig.Name, name, StringComparison.InvariantCultureIgnoreCase))
                .AllFromLib(libName, libVendor);
        }

    }
}
