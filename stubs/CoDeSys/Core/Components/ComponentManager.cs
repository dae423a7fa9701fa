// Stand-in for CODESYS: component attributes and the ComponentManager that creates instances by TypeGuid and system instances by interface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace _3S.CoDeSys.Core.Components
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, Inherited = false)]
    public sealed class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string guid) { Guid = new Guid(guid); }
        public Guid Guid { get; }

        public static Guid? Get(Type type)
        {
            var a = (TypeGuidAttribute)GetCustomAttribute(type, typeof(TypeGuidAttribute), false);
            return a?.Guid;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SystemInterfaceAttribute : Attribute
    {
        public SystemInterfaceAttribute(string interfaceName) { InterfaceName = interfaceName; }
        public string InterfaceName { get; }
    }

    public interface ISystemInstanceRequiresInitialization
    {
        void OnAllSystemInstancesAvailable();
    }

    public class ComponentNotFoundException : Exception
    {
        public ComponentNotFoundException(string message) : base(message) { }
    }

    /// <summary>System instances: one object per [SystemInterface] class, found by the interface it implements.</summary>
    public sealed class InstanceFactory
    {
        private readonly ComponentManager _cm;
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly List<Type> _systemTypes = new List<Type>();

        internal InstanceFactory(ComponentManager cm) { _cm = cm; }

        internal void AddSystemTypes(IEnumerable<Type> types)
        {
            var added = types.Where(t => !_systemTypes.Contains(t)).ToList();
            _systemTypes.AddRange(added);
            var created = added.Select(GetOrCreate).ToList();
            foreach (var o in created)
                (o as ISystemInstanceRequiresInitialization)?.OnAllSystemInstancesAvailable();
        }

        private object GetOrCreate(Type t)
        {
            if (!_instances.TryGetValue(t, out var o))
            {
                o = Activator.CreateInstance(t, true);
                _instances[t] = o;
            }
            return o;
        }

        public IEnumerable<object> SystemInstances => _systemTypes.Select(GetOrCreate);

        private Type FindSystemType(Type iface)
        {
            foreach (var t in _systemTypes)
            {
                var name = ((SystemInterfaceAttribute)Attribute.GetCustomAttribute(t, typeof(SystemInterfaceAttribute), false)).InterfaceName;
                if (name == iface.FullName || name == iface.Name) return t;
            }
            return _systemTypes.FirstOrDefault(t => ComponentManager.IsAssignable(iface, t));
        }

        public T TryGetSystemInstance<T>() where T : class
        {
            var t = FindSystemType(typeof(T));
            return t == null ? null : GetOrCreate(t) as T;
        }

        public T GetSystemInstance<T>() where T : class
        {
            return TryGetSystemInstance<T>() ?? throw new ComponentNotFoundException("No system instance for " + typeof(T).FullName);
        }

        public object TryGetSystemInstance(string interfaceName)
        {
            foreach (var t in _systemTypes)
            {
                var a = (SystemInterfaceAttribute)Attribute.GetCustomAttribute(t, typeof(SystemInterfaceAttribute), false);
                if (a.InterfaceName == interfaceName) return GetOrCreate(t);
            }
            return null;
        }
    }

    public sealed class ComponentManager
    {
        private static ComponentManager _singleton;
        private readonly List<Assembly> _assemblies = new List<Assembly>();
        private readonly Dictionary<Guid, Type> _typesByGuid = new Dictionary<Guid, Type>();

        private ComponentManager()
        {
            InstanceFactory = new InstanceFactory(this);
        }

        public static ComponentManager Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new ComponentManager();
                    // Only the assembly holding this class is registered here, so every other
                    // plug-in assembly has to be handed to RegisterAssembly by the caller; CODESYS
                    // itself loads the plug-ins of the active profile when it starts.
                    _singleton.RegisterAssembly(typeof(ComponentManager).Assembly);
                }
                return _singleton;
            }
        }

        /// <summary>
        /// This stub starts from a fixed profile name that any caller may overwrite, whereas
        /// CODESYS reports the profile it was started with.
        /// </summary>
        public string ActiveProfileName { get; set; } = "CODESYS V3.5 SP17";

        public InstanceFactory InstanceFactory { get; }

        public IEnumerable<Assembly> Assemblies => _assemblies;

        /// <summary>Registers the TypeGuid types of an assembly and creates its system instances.</summary>
        public void RegisterAssembly(Assembly assembly)
        {
            if (_assemblies.Contains(assembly)) return;
            _assemblies.Add(assembly);
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var systemTypes = new List<Type>();
            foreach (var t in types)
            {
                try
                {
                    var g = TypeGuidAttribute.Get(t);
                    if (g.HasValue && !_typesByGuid.ContainsKey(g.Value)) _typesByGuid[g.Value] = t;
                    if (t.IsClass && !t.IsAbstract && Attribute.IsDefined(t, typeof(SystemInterfaceAttribute), false))
                        systemTypes.Add(t);
                }
                catch (Exception e) when (IsLoadFailure(e)) { }
            }
            InstanceFactory.AddSystemTypes(systemTypes);
        }

        public Type GetType(Guid typeGuid)
        {
            _typesByGuid.TryGetValue(typeGuid, out var t);
            return t;
        }

        /// <summary>All registered, creatable TypeGuid types that implement or derive from <paramref name="baseType"/>.</summary>
        public IEnumerable<Type> GetTypesImplementing(Type baseType)
        {
            return _typesByGuid.Values.Where(t => t.IsClass && !t.IsAbstract && IsAssignable(baseType, t)).ToList();
        }

        /// <summary>Like Type.IsAssignableFrom, false for a type that cannot be loaded (under Mono: a type with WPF fields).</summary>
        internal static bool IsAssignable(Type baseType, Type t)
        {
            try { return baseType.IsAssignableFrom(t); }
            catch (Exception e) when (IsLoadFailure(e)) { return false; }
        }

        private static bool IsLoadFailure(Exception e) => e is TypeLoadException || e is System.IO.FileNotFoundException || e is System.IO.FileLoadException;

        public object CreateInstance(Guid typeGuid)
        {
            var t = GetType(typeGuid) ?? throw new ComponentNotFoundException("No type with TypeGuid " + typeGuid.ToString("B"));
            return Activator.CreateInstance(t, true);
        }

        public T CreateInstance<T>(Guid typeGuid) where T : class
        {
            return CreateInstance(typeGuid) as T ?? throw new InvalidCastException("Type " + typeGuid.ToString("B") + " is not " + typeof(T).FullName);
        }

        public T TryCreateInstance<T>(Guid typeGuid) where T : class
        {
            var t = GetType(typeGuid);
            if (t == null || !IsAssignable(typeof(T), t)) return null;
            return Activator.CreateInstance(t, true) as T;
        }
    }
}
