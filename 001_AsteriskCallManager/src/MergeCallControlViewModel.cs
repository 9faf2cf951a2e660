/*
 * Supplies the list of calls that the selected call can be merged with into a conference, plus the
 * command that merges them. While a call is selected, it listens to the client's active calls and
 * rebuilds the list whenever a call is added or removed, or changes state or caller number.
 * Clearing the selection stops the listening.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System.Collections.ObjectModel;
using System.Linq;

namespace AsteriskCallManager
{
    public class MergeCallControlViewModel : ObservableObject
    {
        ObservableCollection<IAsteriskCall> _activeCalls;
        bool _isSubscribed;
        ICallViewModel _selectedCall;
        public DelegateParameterCommand<IAsteriskCall> MergeCallCommand { get; set; }

        private IAMIClient Client { get; }

        public MergeCallControlViewModel(IAMIClient client)
        {
            // A conference is created only when both the selected call and the target are ICall;
            // otherwise the command does nothing.
            MergeCallCommand = new AsteriskCallManager.Commands.DelegateParameterCommand<IAsteriskCall>(asteriskCall =>
            {
                if (SelectedCall?.Call is ICall call && asteriskCall is ICall target)
                {
                    client.CreateDynamicConference(call, target);
                }
            });
            Client = client;
            _activeCalls = new ObservableCollection<IAsteriskCall>();
        }

        private void EvalActiveCalls()
        {
            // Rebuilds the list as a new collection holding only Call instances other than the
            // selected one that are not Ringing and whose caller number does not start with "*".
            // Example: with A selected, B Ringing, C from *97 and D from 1002, only D is offered.
            ActiveCalls = Client.ActiveCalls.Where(o => o is Call && o != this._selectedCall?.Call && o.State != CallStates.Ringing && o is Call call && call.CallerIdNum?.StartsWith("*") != true).ToObservableCollection();
        }

        public ObservableCollection<IAsteriskCall> ActiveCalls
        {
            get { return _activeCalls; }
            set { this.SetField(ref _activeCalls, value); }
        }

        /// <summary>
        /// Subscribes or unsubscribes before storing the value, then filters afterwards, so the
        /// list is rebuilt against the new selection and excludes it.
        /// </summary>
        public ICallViewModel SelectedCall
        {
            get { return _selectedCall; }
            set
            {
                if (value == null)
                {
                    Unsubscribe();
                }
                if (value != null)
                {
                    Subscribe();
                }
                this.SetField(ref _selectedCall, value);
                EvalActiveCalls();
            }
        }

        private void Unsubscribe()
        {
            _isSubscribed = false;
            Client.ActiveCalls.ToList().ForEach(o => o.PropertyChanged -= activeCall_PropertyChanged);
            Client.ActiveCalls.CollectionChanged -= ActiveCalls_CollectionChanged;
        }

        private void Subscribe()
        {
            // The flag keeps repeated non-null selections from attaching the handlers twice.
            if (!_isSubscribed)
            {
                _isSubscribed = true;
                Client.ActiveCalls.ToList().ForEach(o => o.PropertyChanged += activeCall_PropertyChanged);
                Client.ActiveCalls.CollectionChanged += ActiveCalls_CollectionChanged;
            }
        }

        /// <summary>
        /// New calls get the property handler and removed ones lose it, and the list is rebuilt
        /// once per changed call.
        /// </summary>
        private void ActiveCalls_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (IAsteriskCall call in e.NewItems)
                {
                    call.PropertyChanged += activeCall_PropertyChanged;
                    EvalActiveCalls();
                }

            if (e.OldItems != null)
                foreach (IAsteriskCall call in e.OldItems)
                {
                    call.PropertyChanged -= activeCall_PropertyChanged;
                    EvalActiveCalls();
                }
        }

        private void activeCall_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State" || e.PropertyName == "CallerIdNum")
            {
                EvalActiveCalls();
            }
        }
    }
}
