/*
 * Presents a conference call as a selectable call view model. Its ConferenceCallerViewModels
 * collection holds one ConfCallerControlViewModel for each participant of the call.
 */
using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManager.Commands;

namespace AsteriskCallManager
{
    public class ConfCallControlViewModel : ObservableObject, ICallViewModel
    {
        private IAsteriskCall _call;
        private bool _isSelected;
        public ObservableCollection<ConfCallerControlViewModel> ConferenceCallerViewModels { get; set; }

        public ConfCallControlViewModel(IConferenceCall call)
        {
            _call = call;
            // Each IConferenceCaller in call.Participants is wrapped by the factory lambda, and
            // only the mapped TargetCollection is kept. Call holds the conference call itself,
            // stored under its IAsteriskCall type.
            ConferenceCallerViewModels = new MappedObservableCollection<IConferenceCaller, ConfCallerControlViewModel>(o => new ConfCallerControlViewModel(o), call.Participants).TargetCollection;
        }

        public IAsteriskCall Call
        {
            get
            {
                return _call;
            }
            private set
            {
                SetField(ref _call, value);
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value); }
        }
    }
}
