/*
 * View model for a conference call, holding the call itself, whether it is selected, and a
 * collection of ConfCallerControlViewModel items.
 */
#nullable enable
using System.Collections.ObjectModel;
using AsteriskCallManager.Events;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public class ConfCallControlViewModel : ObservableObject, ICallViewModel
    {
        public ObservableCollection<ConfCallerControlViewModel> ConferenceCallerViewModels { get; set; }

        public IAsteriskCall Call { get; }

        public bool IsSelected { get; set; }
    }
}
