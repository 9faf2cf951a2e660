/*
 * Extends PropertyChangedEventArgs with the index of an item in a collection, so a handler learns
 * both which property changed and which element it belongs to.
 */
namespace AsteriskCallManagerPluginAPI
{
    public class ItemPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public int CollectionIndex { get; }
        public ItemPropertyChangedEventArgs(int index, string name) : base(name)
        {
            CollectionIndex = index;
        }

        public ItemPropertyChangedEventArgs(int index,
            System.ComponentModel.PropertyChangedEventArgs args) :
            this(index, args.PropertyName)
        { }
    }

}
