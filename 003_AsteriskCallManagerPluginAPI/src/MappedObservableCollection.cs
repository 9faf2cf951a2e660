/*
 * Mirrors an ObservableCollection of sources into TargetCollection, mapping each source once and
 * caching its target so that it keeps the same target object while it stays in the list. The
 * constructor fills the target through Reset before it subscribes to CollectionChanged. After
 * that, Add, Remove and Move are applied in place by index, and any other action rebuilds the
 * target list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Keeps TargetCollection in step with a source collection, each source item mapped once
    /// to a target item (e.g. a call to its view model).
    /// </summary>
    public class MappedObservableCollection<TSource, TTarget>
    {
        private readonly Func<TSource, TTarget> _map;
        private readonly ObservableCollection<TSource> _source;
        /// <summary>
        /// Keyed by source item, so items that compare equal share one target; a null item throws,
        /// because Dictionary keys cannot be null.
        /// </summary>
        private readonly Dictionary<TSource, TTarget> _mapped = new Dictionary<TSource, TTarget>();

        public MappedObservableCollection(Func<TSource, TTarget> map, ObservableCollection<TSource> source)
        {
            _map = map;
            _source = source;
            TargetCollection = new ObservableCollection<TTarget>();
            Reset();
            source.CollectionChanged += SourceOnCollectionChanged;
        }

        public ObservableCollection<TTarget> TargetCollection { get; }

        private TTarget Map(TSource item)
        {
            if (!_mapped.TryGetValue(item, out var target))
                _mapped[item] = target = _map(item);
            return target;
        }

        private void SourceOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (var i = 0; i < e.NewItems.Count; i++)
                        TargetCollection.Insert(e.NewStartingIndex + i, Map((TSource)e.NewItems[i]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TSource item in e.OldItems)
                    {
                        // Each removal shifts the following items down, so removing once per item
                        // at the same index clears the block: two items removed from index 3 both
                        // come out at 3.
                        TargetCollection.RemoveAt(e.OldStartingIndex);
                        _mapped.Remove(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    TargetCollection.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    Reset();
                    break;
            }
        }

        private void Reset()
        {
            // Drops only the cache entries whose source is gone, so the surviving items keep their
            // target objects.
            foreach (var stale in _mapped.Keys.Except(_source).ToList())
                _mapped.Remove(stale);
            TargetCollection.Clear();
            foreach (var item in _source)
                TargetCollection.Add(Map(item));
        }
    }
}
