using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Observable collection that also adds and removes a range of items, each raising its own
    /// change notification.
    /// </summary>
    public class AdvancedObservableCollection<T> : ObservableCollection<T>
    {
        public void Add(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Add(item);
            }
        }

        public void Remove(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Remove(item);
            }
        }
    }
}
