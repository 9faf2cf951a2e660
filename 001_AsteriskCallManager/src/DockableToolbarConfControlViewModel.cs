/*
 * Toolbar entry for one conference call. It resolves its own conference detail panel from the
 * Unity container with the close button hidden. Clicking the caller text points that panel at this
 * entry and opens the popup. Closing the popup clears the selection, which releases the panel's
 * subscription to the call.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System;
using System.Windows.Input;
using Unity;

namespace AsteriskCallManager
{
    public class DockableToolbarConfControlViewModel : ConfCallControlViewModel
    {
        public bool _isPopupOpen;

        public DockableToolbarConfControlViewModel(IConferenceCall call, IUnityContainer unityContainer) : base(call)
        {
            ConferenceCallDetailControlViewModel = unityContainer.Resolve<ConferenceCallDetailControlViewModel>();
            ConferenceCallDetailControlViewModel.HideCloseButton();

            // Starts the hangup without waiting for it; a null parameter is ignored.
            HangupCallCommand = new DelegateParameterCommand<IAsteriskCall>((IAsteriskCall a) =>
            {
                a?.HangupAsync();
            });
        }

        public ConferenceCallDetailControlViewModel ConferenceCallDetailControlViewModel { get; }

        public void CallerInformationText_MouseClicked(object sender, MouseButtonEventArgs e)
        {
            ConferenceCallDetailControlViewModel.SelectedCall = this;
            IsPopupOpen = true;
        }

        public void OnPopupClosed(object sender, EventArgs e)
        {
            ConferenceCallDetailControlViewModel.SelectedCall = null;
        }

        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                SetField(ref _isPopupOpen, value);
            }
        }

        public DelegateParameterCommand<IAsteriskCall> HangupCallCommand { get; private set; }
    }
}
