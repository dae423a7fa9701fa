// Stand-in for CODESYS: general utilities (unique id generator, functional helpers, reflection helper).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace _3S.CoDeSys.Utilities
{
    /// <summary>Hands out increasing ids and remembers which are used; its state can be stored as text.</summary>
    public class DefaultUniqueIdGenerator
    {
        private readonly SortedSet<long> _used = new SortedSet<long>();
        private long _next = 1;

        public void Reset() { _used.Clear(); _next = 1; }

        public long GetNext(bool bMarkAsUsed)
        {
            while (_used.Contains(_next)) _next++;
            var id = _next;
            if (bMarkAsUsed) Use(id);
            return id;
        }

        public void Use(long nId) { _used.Add(nId); }

        public bool IsUsed(long nId) => _used.Contains(nId);

        public void RestoreFromString(string st)
        {
            Reset();
            foreach (var part in (st ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                _used.Add(long.Parse(part, CultureInfo.InvariantCulture));
        }

        public string StoreToString() => string.Join(",", _used.Select(i => i.ToString(CultureInfo.InvariantCulture)));
    }

    public static class Fun
    {
        public static IEnumerable<TResult> Map<T, TResult>(Func<T, TResult> f, IEnumerable<T> items)
        {
            foreach (var i in items) yield return f(i);
        }

        public static IEnumerable<T> Filter<T>(Func<T, bool> predicate, IEnumerable<T> items)
        {
            foreach (var i in items) if (predicate(i)) yield return i;
        }
    }

    public static class ReflectionHelper
    {
        /// <summary>True when the type is, or implements, the interface with the given full name.</summary>
        public static bool CheckImplementsInterface(Type type, string interfaceFullName)
        {
            if (type == null) return false;
            return type.FullName == interfaceFullName || type.GetInterfaces().Any(i => i.FullName == interfaceFullName);
        }
    }
}
