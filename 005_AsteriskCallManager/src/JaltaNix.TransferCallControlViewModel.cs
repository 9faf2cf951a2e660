using System.Collections.ObjectModel;
using System.Windows;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.SearchResults;

namespace AsteriskCallManager
{
    /// <summary>
    /// Backs the transfer panel: search results, selected call and transfer mode.
    /// </summary>
    public class TransferCallControlViewModel : ObservableObject
    {
        public ObservableCollection<IContactControlViewModel> Results { get; } = new();
        /// <summary>
        /// The selected number arrives as a string parameter.
        /// </summary>
        public AsteriskCallManager.Commands.DelegateParameterCommand<string> NumberSelectedCommand { get; }
        public DelegateCommand TransferCompleteCommand { get; set; }
        public DelegateCommand ClearCommand { get; set; }
        public bool IsBlindTrasfer { get; set; }
        public bool IsAttendedTrasfer { get; set; }
        public ICallViewModel SelectedCall { get; set; }
        public Visibility AttendedTransferVisibility { get; set; }
        public bool IsSearching { get; set; }
        public string SearchText { get; set; }

        /// <summary>
        /// Returns the panel to its empty state before each new transfer.
        /// </summary>
        public void Reset()
        {
            IsBlindTrasfer = false;
            IsAttendedTrasfer = false;

            SelectedCall = null;

            // Hidden rather than Collapsed, so the attended-transfer area keeps its layout space.
            AttendedTransferVisibility = Visibility.Hidden;

            //Clear any old results from the transfer form.
            IsSearching = false;

            // Set to empty, not null, so bound text and search logic see an empty string.
            SearchText = string.Empty;
            // Results is cleared in place, as its reference is read-only and bound.
            Results.Clear();
        }
    }
}
