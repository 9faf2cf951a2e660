/*
 * View model for one call in the call history, exposing the call, its selection state, a
 * mouse-down command and fixed button visibilities. Loaded and Unloaded belong together: Loaded
 * subscribes CallIdEvent through the event aggregator, and Unloaded removes that same
 * subscription.
 */
#nullable enable
using System;
using System.Windows;
using System.Windows.Input;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public partial class CallHistoryControlViewModel : ObservableObject, ICallViewModel
    {
        public IAsteriskCall Call { get; }

        public void Loaded()
        {
            eventAggregator.GetEvent<CallIdEvent>().Subscribe(CallIdEvent);
        }

        public void Unloaded()
        {
            eventAggregator.GetEvent<CallIdEvent>().Unsubscribe(CallIdEvent);
        }

        public bool IsSelected { get; set; }

        public ICommand? MouseDownCommand { get; set; }


        public Visibility HangUpButtonVisibility { get; }

        public Visibility KickButtonVisibility { get; }

        public Visibility MuteButtonVisibility { get; }
    }
}
