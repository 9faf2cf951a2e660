/*
 * Adds in-place sorting to an observable collection by moving each item to its sorted position, so
 * the collection instance stays the same and each step raises a move notification. A helper also
 * builds such a collection from any sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AsteriskCallManagerPluginAPI
{
    [Serializable]
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void Sort<TKey>(Func<T, TKey> keySelector)
        {
            var curIndex = 0;
            // ToList takes the sorted order up front because Move changes Items while a lazy
            // OrderBy would still be reading them. Example: [3, 1, 2] moves 1 to index 0, giving
            // [1, 3, 2], then 2 to index 1, giving [1, 2, 3].
            foreach (var item in Items.OrderBy(keySelector).ToList())
            {
                var sourceIndex = IndexOf(item);
                Move(sourceIndex, curIndex);
                curIndex++;
            }
        }

        public void SortDescending<TKey>(Func<T, TKey> keySelector)
        {
            var curIndex = 0;
            foreach (var item in Items.OrderByDescending(keySelector).ToList())
            {
                var sourceIndex = IndexOf(item);
                Move(sourceIndex, curIndex);
                curIndex++;
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            var curIndex = 0;
            foreach (var item in Items.OrderBy(keySelector, comparer).ToList())
            {
                int sourceIndex = IndexOf(item);
                Move(sourceIndex, curIndex);
                curIndex++;
            }
        }
    }

    public static class EnumerableExtensions
    {
        public static ObservableCollectionEx<T> ToObservableCollectionEx<T>(this IEnumerable<T> coll)
        {
            var c = new ObservableCollectionEx<T>();

            var enumerable = coll as T[] ?? coll.ToArray();
            
            foreach (var e in enumerable)
                c.Add(e);

            return c;
        }
        
    }
}
