/*
 * Lets the user pick one of a call's caller-ID look-up results. The command writes the chosen
 * result to the bound call and marks it as chosen by the user; when no call is set, it does
 * nothing.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManager
{
    public class CallerIdSelectionUserControlViewModel : ObservableObject
    {
        private ICall _call;

        public Commands.DelegateParameterCommand<CallerIdLookupResult> SelectedCallerIdCommand { get; set; }

        public CallerIdSelectionUserControlViewModel()
        {
            SelectedCallerIdCommand = new(selectedCallerIdLookupResult =>
            {
                if (Call != null)
                {
                    // Marked as the user's choice, so later look-up results keep it (the wrong
                    // contact command clears both).
                    Call.HasUserSelectedCallerId = true;
                    // The flag is set before the result, so anything reacting to the result
                    // changing already sees it as the user's choice.
                    Call.SelectedCallerIdLookupResult = selectedCallerIdLookupResult;
                }
            });
        }

        public ICall Call { get => _call; set => SetField(ref _call, value); }
    }
}
