/*
 * Relays an item's PropertyChanged to OnItemPropertyChanged, together with the item's index found
 * by IndexOf.
 */
using System.ComponentModel;

namespace AsteriskCallManagerPluginAPI
{
    public partial class FullyObservableCollection<T>
    {
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnItemPropertyChanged(IndexOf((T)sender), e);
        }
    }
}
