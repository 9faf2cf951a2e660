/*
 * Holds the call whose caller ID details are shown, a selected index, and two string-parameter
 * commands, NavigateUrlCommand and ComposeEmailCommand, for a caller ID information control to
 * bind to.
 */
#nullable enable
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManager.Utilities;
using AsteriskCallManagerPluginAPI.Utils;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerEngine.Settings;

namespace AsteriskCallManager
{
    public class CallerIdInformationUserControlViewModel : ObservableObject
    {
        public DelegateParameterCommand<string> NavigateUrlCommand { get; set; }

        public DelegateParameterCommand<string> ComposeEmailCommand { get; set; }

        public ICall? Call { get; set; }

        public int SelectedIndex { get; set; }
    }
}
