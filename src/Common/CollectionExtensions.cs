using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Thorlabs.Device.Plugin.Common
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items at the end, in their order.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
