// Stand-in for CODESYS: the library repository (installed libraries) and the loader that references libraries in an application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using _3S.CoDeSys.Core.Components;

namespace _3S.CoDeSys.LibManObject
{
    public interface IManagedLibrary
    {
        string Title { get; }
        string Company { get; }
        Version Version { get; }
        /// <summary>"Title, Version (Company)".</summary>
        string DisplayName { get; }
    }

    public interface IManagedLibraryManager
    {
        IManagedLibrary[] GetAllLibraries(bool bWithDetails);
    }

    public interface ILibraryLoader
    {
        bool ParseDisplayName(string stDisplayName, out string stName, out string stVersion, out string stVendor);
        void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationGuid, bool bSystemLibrary);
    }

    public interface ILibraryLoader8 : ILibraryLoader
    {
        /// <summary>Display names of the libraries the application references with that title and vendor; with placeholders, also those reached through a placeholder.</summary>
        string[] GetReferencedLibraries(int nProjectHandle, Guid applicationGuid, string stTitle, string stCompany, bool bIgnoreVersion, bool bWithPlaceholders);
    }

    public interface ILibraryLoader14 : ILibraryLoader8
    {
        Guid DefaultPlaceholderResolverTypeGuid { get; }
        void LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultDisplayName, int nProjectHandle, Guid applicationGuid, Guid placeholderResolverTypeGuid, bool bSystemLibrary);
    }

    public class ManagedLibrary : IManagedLibrary
    {
        public ManagedLibrary(string title, string version, string company)
        {
            Title = title;
            Version = new Version(version);
            Company = company;
        }

        public string Title { get; }
        public string Company { get; }
        public Version Version { get; }
        public string DisplayName => Title + ", " + Version + " (" + Company + ")";
    }

    /// <summary>The library repository: the libraries installed on this machine, oldest version first.</summary>
    [TypeGuid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}")]
    public class ManagedLibraryManager : IManagedLibraryManager
    {
        public static readonly List<IManagedLibrary> Installed = new List<IManagedLibrary>
        {
            new ManagedLibrary("Standard", "3.5.17.0", "System"),
            new ManagedLibrary("Zallevia_Robotics_3", "3.5.15.0", "Zallevia"),
            new ManagedLibrary("Zallevia_Robotics_3", "3.5.16.0", "Zallevia"),
            new ManagedLibrary("Zallevia_RTV_Panel_3", "3.5.16.0", "Zallevia"),
            new ManagedLibrary("Zallevia_Teach_Language_3", "3.5.16.0", "Zallevia"),
        };

        /// <summary>
        /// bWithDetails is ignored and the fixed Installed list is always returned, whereas CODESYS
        /// lists the libraries installed in its library repository.
        /// </summary>
        public IManagedLibrary[] GetAllLibraries(bool bWithDetails)
        {
            return Installed.ToArray();
        }
    }

    /// <summary>One library reference of an application; a placeholder reference resolves to its library.</summary>
    public class LibraryReference
    {
        public LibraryReference(string displayName, string placeholderName)
        {
            DisplayName = displayName;
            PlaceholderName = placeholderName;
        }

        public string DisplayName { get; }
        public string PlaceholderName { get; }
        public bool IsPlaceholder => PlaceholderName != null;
    }

    [SystemInterface("_3S.CoDeSys.LibManObject.ILibraryLoader")]
    public class LibraryLoader : ILibraryLoader14
    {
        private static readonly Regex DisplayNameFormat = new Regex(@"^\s*(?<name>[^,]+?)\s*,\s*(?<version>[^\s(]+)\s*\((?<vendor>[^)]*)\)\s*$");
        private readonly Dictionary<Tuple<int, Guid>, List<LibraryReference>> _references = new Dictionary<Tuple<int, Guid>, List<LibraryReference>>();

        public Guid DefaultPlaceholderResolverTypeGuid { get; } = new Guid("{4E4A67B8-52B4-4C34-9C15-70E93BC24D17}");

        /// <summary>The library references of an application, in load order.</summary>
        public IList<LibraryReference> GetReferences(int nProjectHandle, Guid applicationGuid)
        {
            var key = Tuple.Create(nProjectHandle, applicationGuid);
            if (!_references.TryGetValue(key, out var list)) _references[key] = list = new List<LibraryReference>();
            return list;
        }

        public bool ParseDisplayName(string stDisplayName, out string stName, out string stVersion, out string stVendor)
        {
            var m = DisplayNameFormat.Match(stDisplayName ?? "");
            stName = m.Success ? m.Groups["name"].Value : null;
            stVersion = m.Success ? m.Groups["version"].Value : null;
            stVendor = m.Success ? m.Groups["vendor"].Value : null;
            return m.Success;
        }

        public void LoadLibrary(string stDisplayName, int nProjectHandle, Guid applicationGuid, bool bSystemLibrary)
        {
            Load(stDisplayName, null, nProjectHandle, applicationGuid);
        }

        public void LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultDisplayName, int nProjectHandle, Guid applicationGuid, Guid placeholderResolverTypeGuid, bool bSystemLibrary)
        {
            Load(stDefaultDisplayName, stPlaceholderName, nProjectHandle, applicationGuid);
        }

        private void Load(string displayName, string placeholder, int nProjectHandle, Guid applicationGuid)
        {
            if (!ParseDisplayName(displayName, out var name, out _, out var vendor))
                throw new ArgumentException("Invalid library display name: " + displayName);
            if (ManagedLibraryManager.Installed.All(l => l.DisplayName != displayName))
                throw new ArgumentException("Library not installed: " + displayName);
            var refs = GetReferences(nProjectHandle, applicationGuid);
            // A newer version of the same library (or placeholder) replaces the older reference.
            for (int i = refs.Count - 1; i >= 0; i--)
            {
                ParseDisplayName(refs[i].DisplayName, out var n, out _, out var v);
                if (placeholder != null ? refs[i].PlaceholderName == placeholder : !refs[i].IsPlaceholder && n == name && v == vendor)
                    refs.RemoveAt(i);
            }
            refs.Add(new LibraryReference(displayName, placeholder));
        }

        public string[] GetReferencedLibraries(int nProjectHandle, Guid applicationGuid, string stTitle, string stCompany, bool bIgnoreVersion, bool bWithPlaceholders)
        {
            return GetReferences(nProjectHandle, applicationGuid)
                .Where(r => bWithPlaceholders || !r.IsPlaceholder)
                .Where(r => ParseDisplayName(r.DisplayName, out var n, out _, out var v)
                            && string.Equals(n, stTitle, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(v, stCompany, StringComparison.OrdinalIgnoreCase))
                .Select(r => r.DisplayName).ToArray();
        }
    }
}
