/*
 * Holds the call being handled and an optional command taking a CallerIdLookupResult, for a
 * control that picks one caller ID result.
 */
#nullable enable
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public class CallerIdSelectionUserControlViewModel : ObservableObject
    {
        public DelegateParameterCommand<CallerIdLookupResult>? SelectedCallerIdCommand { get; set; }

        public ICall? Call { get; set; }
    }
}
