/*
 * Property-change arguments that also carry the changed item's index within a collection; the
 * constructor is internal, limiting who can create them.
 */
using System.ComponentModel;

namespace AsteriskCallManagerPluginAPI
{
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        internal ItemPropertyChangedEventArgs(int collectionIndex, string propertyName) : base(propertyName)
        {
            CollectionIndex = collectionIndex;
        }

        public int CollectionIndex { get; }
    }
}
