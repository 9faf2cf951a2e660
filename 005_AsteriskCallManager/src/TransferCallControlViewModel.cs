/*
 * Drives a call transfer. Typed text goes to the plug-in manager's contact search, and streamed
 * results become contact view models that share one number-selected command. Choosing a number
 * transfers the selected call, either blind or attended. A blind transfer runs the completion
 * command at once, which resets the modes, the text and the results; an attended one only reveals
 * the completion button. Each search keeps its own cancellation source in a shared field, and only
 * the newest search may clear the searching flag.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.SearchResults;

namespace AsteriskCallManager
{
    public class TransferCallControlViewModel : ObservableObject
    {
        private readonly IPluginManager _pluginManager;
        private CancellationTokenSource _searchCts;
        private bool _isBlindTrasfer;
        private bool _isAttendedTrasfer;
        private Visibility _attendedTransferVisibility;
        private bool _isSearching;
        private string _searchText;

        public TransferCallControlViewModel(IPluginManager pluginManager)
        {
            _pluginManager = pluginManager;

            // Blind is the default when neither mode is chosen. A blind transfer is done at once;
            // an attended one waits for the user to hang up, so the Done button is shown.
            NumberSelectedCommand = new AsteriskCallManager.Commands.DelegateParameterCommand<string>(number =>
            {
                // The number is reduced to its dialable characters; with no call selected or
                // nothing dialable left, selecting does nothing.
                var extension = Utils.GetDialableChars(number);
                if (SelectedCall?.Call is not ICall call || string.IsNullOrEmpty(extension))
                    return;

                if (IsAttendedTrasfer)
                {
                    // The transfer is started without being awaited, so the completion button
                    // appears at once.
                    call.AttendedTransferAsync(extension);
                    AttendedTransferVisibility = Visibility.Visible;
                }
                else
                {
                    call.BlindTransferAsync(extension);
                    // TransferCompleteCommand is assigned only after this lambda is built and has
                    // a public setter, so it is read at call time and may be null.
                    TransferCompleteCommand?.Execute(null);
                }
            });
            TransferCompleteCommand = new DelegateCommand(Reset);
            ClearCommand = new DelegateCommand(() => SearchText = string.Empty);
        }

        public ObservableCollection<IContactControlViewModel> Results { get; } = new();
        public AsteriskCallManager.Commands.DelegateParameterCommand<string> NumberSelectedCommand { get; }
        public DelegateCommand TransferCompleteCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public bool IsBlindTrasfer { get => _isBlindTrasfer; set => SetField(ref _isBlindTrasfer, value); }
        public bool IsAttendedTrasfer { get => _isAttendedTrasfer; set => SetField(ref _isAttendedTrasfer, value); }
        public ICallViewModel SelectedCall { get; set; }
        public Visibility AttendedTransferVisibility { get => _attendedTransferVisibility; set => SetField(ref _attendedTransferVisibility, value); }
        public bool IsSearching { get => _isSearching; set => SetField(ref _isSearching, value); }
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetField(ref _searchText, value);
                // Every assignment, including the empty string from Clear or Reset, cancels the
                // running search and starts a new one.
                Search(value);
            }
        }

        /// <summary>
        /// Each new text cancels the search before it; the plug-in manager waits half a second
        /// before it asks the plug-ins, so typing does not start a search per key.
        /// </summary>
        private async void Search(string text)
        {
            _searchCts?.Cancel();
            var cts = _searchCts = new CancellationTokenSource();
            // Clearing before any await, together with the cancellation check in the loop, keeps
            // an older search from adding to the new list.
            Results.Clear();
            IsSearching = !string.IsNullOrEmpty(text);
            try
            {
                await foreach (var result in _pluginManager.SearchContacts(text, cts.Token))
                {
                    // A result can still arrive after a newer search has cancelled this one;
                    // breaking here keeps it out of the current list.
                    if (cts.IsCancellationRequested)
                        break;
                    // Result types other than person and number results are skipped.
                    if (result is PersonSearchResult person)
                        Results.Add(new ContactUserControlViewModel(person) { NumberSelectedCommand = NumberSelectedCommand });
                    else if (result is NumberSearchResult numberResult)
                        Results.Add(new QuickDialContactUserControlViewModel { Number = numberResult.Number, NumberSelectedCommand = NumberSelectedCommand });
                }
            }
            catch (System.OperationCanceledException) { }

            // Only the newest search clears the flag, so a cancelled search that finishes late
            // does not end the current one's searching state.
            if (cts == _searchCts)
                IsSearching = false;
        }

        public void Reset()
        {
            IsBlindTrasfer = false;
            IsAttendedTrasfer = false;

            AttendedTransferVisibility = Visibility.Hidden;

            //Clear any old results from the transfer form.
            IsSearching = false;

            // Setting the text also starts a search for empty text, which clears Results and sets
            // IsSearching to false again.
            SearchText = string.Empty;
            Results.Clear();
        }
    }
}
