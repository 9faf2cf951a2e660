using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// An observable collection that also notifies if the an item in the collection changes.
    /// </summary>
    public partial class FullyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Event used when an item in a collection changes.
        /// </summary>
        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        /// <summary>
        /// Call when the collection changes. Adds/remove PropertyChanged handlers
        /// for items in the collection.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Special case for InsertItem.
            // Did the item get inserted into the collection?
            var countBefore = Count;

            // Remove all the property changed handlers
            foreach (INotifyPropertyChanged item in e.OldItems ?? Array.Empty<object>())
                item.PropertyChanged -= Item_PropertyChanged;

            // Old items are detached before subscribers hear of the change and new ones attached
            // after, so a removed item's later changes are never reported.
            base.OnCollectionChanged(e);

            // Add all the property changed handlers
            foreach (INotifyPropertyChanged item in e.NewItems ?? Array.Empty<object>())
                item.PropertyChanged += Item_PropertyChanged;

            if (base.Count > countBefore)
                Item_PropertyChanged(Items.Last(), new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Protected method to call when an item changes.
        /// </summary>
        /// <param name="e"></param>
        protected void OnItemPropertyChanged(ItemPropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Protected method to call when an item changes.
        /// </summary>
        /// <param name="index">The index of the item in the collection.</param>
        /// <param name="e">The property changed arguments.</param>
        protected void OnItemPropertyChanged(int index, PropertyChangedEventArgs e)
        {
            // index is the position of the changed item in this collection.
            OnItemPropertyChanged(new ItemPropertyChangedEventArgs(index, e));
        }

        /// <summary>
        /// Call when the collection is cleared via a call to Clear().
        /// </summary>
        protected override void ClearItems()
        {
            // Clear raises a Reset with no OldItems, so the handlers must be removed here, before
            // the base class empties the list.
            foreach (INotifyPropertyChanged item in this)
                item.PropertyChanged -= Item_PropertyChanged;

            base.ClearItems();
        }
    }
}
