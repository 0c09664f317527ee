using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DrataFen.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Copies the items into a new ObservableCollection, in the same order.
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }
}
