/*
 * View model for the caller ID chooser window. It holds the number to call, outbound caller ID
 * numbers and their groups, the hosting Window, and two commands, one taking the Window and one
 * taking a string. The AMI client and plugin manager are optional dependencies set through
 * properties.
 */
#nullable enable
using System.Collections.ObjectModel;
using System.Windows;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;
using AsteriskCallManager.Commands;
using AsteriskCallManager.PluginManager;
using AsteriskCallManagerEngine.Settings;

namespace AsteriskCallManager
{
    public class ChooseCallerIdWindowViewModel : ObservableObject
    {
        #region dependencies

        public IAMIClient? AMIClient { get; set; }

        public IPluginManager? PluginManager { get; set; }

        #endregion



        #region public properties

        public Window? Window { get; set; }

        public DelegateParameterCommand<Window> UseDefaultCallerIdCommand { get; }

        public DelegateParameterCommand<string> UseSelectedCallerIdCommand { get; }

        public ObservableCollection<OutboundCallerIdNumberGroup> OutboundCallerIdNumberGroups { get; set; }

        public ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; set; }

        public string? PhoneNumberToCall { get; set; }

        #endregion
    }
}
