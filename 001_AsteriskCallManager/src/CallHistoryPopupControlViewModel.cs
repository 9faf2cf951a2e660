/*
 * Drives the call-history popup, which switches between a list of past calls and a detail pane.
 * The list rows come from mapping the manager's CallHistory into row view models, so they follow
 * its additions and removals. CallSelected takes a selection event's arguments and routes the
 * chosen call to the plain or the conference detail view model, clearing the other. It then swaps
 * the two visibility properties. Both detail view models get new remove and back commands, so
 * removing an entry or leaving the details returns to the list.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System.Collections.ObjectModel;
using Unity;
using System.Windows;
using AsteriskCallManager.Events;

namespace AsteriskCallManager
{
    public class CallHistoryPopupControlViewModel : ObservableObject
    {
        private ICallViewModel _callViewModel;
        private Visibility _listVisibility;
        private Visibility _detailsVisibility;

        public ObservableCollection<CallHistoryControlViewModel> ListItemViewModels { get; private set; }

        public DelegateCommand ClearHistoryCommand { get; private set; }

        public CallDetailControlViewModel CallDetailControlViewModel { get; }

        public ConferenceCallDetailControlViewModel ConferenceCallDetailControlViewModel { get; }

        public CallHistoryPopupControlViewModel(ICallHistoryManager callHistoryManager, IUnityContainer unityContainer)
        {
            // Both detail view models are resolved and then reconfigured. Their back button is
            // always shown, their close button is hidden, and their commands are replaced so they
            // lead back to the list.
            ConferenceCallDetailControlViewModel = unityContainer.Resolve<ConferenceCallDetailControlViewModel>();
            ConferenceCallDetailControlViewModel.AlwaysShowBackButton();
            ConferenceCallDetailControlViewModel.HideCloseButton();
            ConferenceCallDetailControlViewModel.RemoveFromCallHistoryCommand = new(async call =>
            {
                // A null call does nothing, and the details stay visible.
                if (call != null)
                {
                    await callHistoryManager.RemoveItems(call);
                    ShowList();
                }
            });
            ConferenceCallDetailControlViewModel.GoBackCommand = new(() => ShowList());

            CallDetailControlViewModel = unityContainer.Resolve<CallDetailControlViewModel>();
            CallDetailControlViewModel.AlwaysShowBackButton();
            CallDetailControlViewModel.HideCloseButton();
            // The detail view's own back command is kept before it is replaced, so stepping back
            // inside nested detail pages still uses it.
            var originalBackCommand = CallDetailControlViewModel.GoBackCommand;
            CallDetailControlViewModel.RemoveFromCallHistoryCommand = new(async call =>
            {
                if (call != null)
                {
                    await callHistoryManager.RemoveItems(call);
                    ShowList();
                }
            });
            CallDetailControlViewModel.GoBackCommand = new(() =>
            {
                // At the root page, back returns to the list. On a deeper page, the original
                // command takes the step back, with this popup view model as its parameter.
                if (CallDetailControlViewModel.IsOnRoot)
                {
                    ShowList();
                }
                else
                {
                    originalBackCommand.Execute(this);
                }
            });

            // Only TargetCollection is kept. Each IAsteriskCall in the history gets a new
            // CallHistoryControlViewModel built by the mapping function.
            ListItemViewModels = new MappedObservableCollection<IAsteriskCall, CallHistoryControlViewModel>(o => new CallHistoryControlViewModel(o), callHistoryManager.CallHistory).TargetCollection;

            // Clears the whole history, and ClearAll then rewrites the saved copy on disk.
            ClearHistoryCommand = new(() => callHistoryManager.ClearAll());

            // The backing fields are set directly, so no change notification fires during
            // construction; the popup starts on the list.
            _listVisibility = Visibility.Visible;
            _detailsVisibility = Visibility.Collapsed;
        }

        public void CallSelected(object _sender, SelectedCallEventArgs e)
        {
            CallViewModel = e.CallViewModel;

            // ConferenceCall is tested before Call, and at most one detail view model holds the
            // selection. A null view model, or a call of neither type, clears both.
            if (e.CallViewModel?.Call is ConferenceCall)
            {
                ConferenceCallDetailControlViewModel.SelectedCall = e.CallViewModel;
                CallDetailControlViewModel.SelectedCall = null;
            }
            else if (e.CallViewModel?.Call is Call)
            {
                CallDetailControlViewModel.SelectedCall = e.CallViewModel;
                ConferenceCallDetailControlViewModel.SelectedCall = null;
            }
            else
            {
                ConferenceCallDetailControlViewModel.SelectedCall = null;
                CallDetailControlViewModel.SelectedCall = null;
            }

            // Any non-null view model opens the details, even one whose call matched neither type
            // and left both panes empty; null returns to the list.
            if (e.CallViewModel != null)
            {
                ShowDetails();
            }
            else
            {
                ShowList();
            }
        }

        private void ShowList()
        {
            ListVisibility = Visibility.Visible;
            DetailsVisibility = Visibility.Collapsed;
        }

        private void ShowDetails()
        {
            ListVisibility = Visibility.Collapsed;
            DetailsVisibility = Visibility.Visible;
        }

        public ICallViewModel CallViewModel { get => _callViewModel; set => SetField(ref _callViewModel, value); }
        public Visibility ListVisibility { get => _listVisibility; set => SetField(ref _listVisibility, value); }
        public Visibility DetailsVisibility { get => _detailsVisibility; set => SetField(ref _detailsVisibility, value); }
    }
}
