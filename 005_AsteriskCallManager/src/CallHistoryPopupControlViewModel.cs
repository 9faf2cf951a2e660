/*
 * Drives the call-history popup. It holds the list item view models, the detail view models and
 * the view model of the selected call, and it switches between list and detail views by flipping
 * two Visibility properties. CallSelected looks up a call by id and builds the matching view
 * model.
 */
#nullable enable
using System;
using System.Windows;
using System.Collections.ObjectModel;
using AsteriskCallManager.Events;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public partial class CallHistoryPopupControlViewModel : ObservableObject
    {
        #region read-only public properties

        public ObservableCollection<CallHistoryControlViewModel> ListItemViewModels { get; } = new ObservableCollection<CallHistoryControlViewModel>();

        #endregion read-only public properties

        #region public properties

        public DelegateCommand ClearHistoryCommand { get; }

        public CallDetailControlViewModel CallDetailControlViewModel { get; }

        public ConferenceCallDetailControlViewModel ConferenceCallDetailControlViewModel { get; }

        /// <summary>
        /// Event handler when a call is selected
        /// This will navigate to the Call Detail screen of the call history pop up
        /// </summary>
        /// <param name="_sender">The sender object</param>
        /// <param name="e">SelectedCallEventArgs</param>
        public void CallSelected(object _sender, SelectedCallEventArgs e)
        {
            // A local async void method lets the event handler await the lookup yet return to its
            // caller at once; the rest runs when the lookup completes.
            async void InvokeMethod()
            {
                IAsteriskCall? call;

                call = e.CallId != null ? await callHistoryManager.GetHistoryCall(e.CallId) : null;

                // Conference calls get a ConfCallControlViewModel and every other type gets a
                // CallHistoryControlViewModel; Loaded is called on the new one to start its
                // subscription.
                if (call != null && call.CallType != AsteriskCallManagerEngine.CallManagement.CallHistoryType.Conference)
                {
                    CallViewModel = new CallHistoryControlViewModel(call);

                    ((CallHistoryControlViewModel)CallViewModel).Loaded();
                }
                else if (call != null)
                {
                    CallViewModel = new ConfCallControlViewModel(call);

                    ((ConfCallControlViewModel)CallViewModel).Loaded();
                }

                // Reached even when the id is null or no call is found, so the detail view is then
                // shown with CallViewModel left as it was.
                ListVisibility = Visibility.Collapsed;

                DetailsVisibility = Visibility.Visible;
            }

            InvokeMethod();
        }

        public ICallViewModel? CallViewModel { get; set; }


        public Visibility ListVisibility { get; set; }

        public Visibility DetailsVisibility { get; set; }

        #endregion public properties
    }
}
