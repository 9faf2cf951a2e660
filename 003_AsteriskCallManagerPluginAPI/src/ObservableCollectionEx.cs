/*
 * Adds in-place sorting to ObservableCollection, along with helpers that wrap any sequence in
 * either collection type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace AsteriskCallManagerPluginAPI
{
    public static class EnumerableExtensions
    {
        public static ObservableCollectionEx<T> ToObservableCollectionEx<T>(this IEnumerable<T> coll)
        {
            return new ObservableCollectionEx<T>(coll);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> coll)
        {
            return new ObservableCollection<T>(coll);
        }
    }

    [Serializable]
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx() : base()
        {
        }

        public ObservableCollectionEx(List<T> l) : base(l)
        {
        }

        public ObservableCollectionEx(IEnumerable<T> l) : base(l)
        {
        }

        public void Sort<TKey>(Func<T, TKey> keySelector)
        {
            InternalSort(Items.OrderBy(keySelector));
        }

        public void SortDescending<TKey>(Func<T, TKey> keySelector)
        {
            InternalSort(Items.OrderByDescending(keySelector));
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            InternalSort(Items.OrderBy(keySelector, comparer));
        }

        /// <summary>
        /// Materializes the sorted order first, then moves each item from its current index to its
        /// target index. Because items are placed in target order, earlier slots stay settled: [c,
        /// a, b] becomes [a, c, b] and then [a, b, c]. Using Move keeps the same objects and raises
        /// Move notifications rather than rebuilding the collection.
        /// </summary>
        private void InternalSort(IEnumerable<T> sortedItems)
        {
            var sortedItemsList = sortedItems.ToList();

            foreach (var item in sortedItemsList)
            {
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }
    }
}
