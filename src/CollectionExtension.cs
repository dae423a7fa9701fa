using System.Collections.Generic;

namespace Zallevia.Robotics
{
    internal static class CollectionExtension
    {
        /// <summary>
        /// Adds each item in turn, so a dictionary throws on a key it already holds.
        /// </summary>
        internal static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
