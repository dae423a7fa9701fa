/*
 * Builds an equality comparer from delegates, so LINQ or collections can compare items by a rule
 * supplied at the call site.
 */
using System;
using System.Collections.Generic;

namespace Zallevia.Robotics.FTLFileSystem.Comparer
{
    public class GenericComparer<T> : IEqualityComparer<T>
    {
        public GenericComparer(Func<T, T, bool> compareMethod, Func<T, int> hashCodeMethod = null)
        {
            this.CompareMethod = compareMethod;
            this.HashCodeMethod = hashCodeMethod;
        }

        public bool Equals(T x, T y)
        {
            return CompareMethod(x, y);
        }

        public int GetHashCode(T obj)
        {
            // Hash-based callers such as Distinct check hashes first, so items that CompareMethod
            // calls equal must get the same hash. The fallback to the item's own GetHashCode only
            // meets this when the two rules agree.
            if (HashCodeMethod != null)
            {
                return HashCodeMethod(obj);
            }

            return obj.GetHashCode();
        }

        public Func<T, T, bool> CompareMethod { get; set; }

        public Func<T, int> HashCodeMethod { get; set; }

    }
}
