using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace HNote.Core.Utilities
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items in order, one change notification each.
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
