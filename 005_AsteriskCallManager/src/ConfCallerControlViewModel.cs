/*
 * View model for one conference caller, holding its optional call, its selection state and an
 * optional mouse-down command.
 */
#nullable enable
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;
using System.Windows.Input;

namespace AsteriskCallManager
{
    public class ConfCallerControlViewModel : ObservableObject, ICallViewModel
    {
        public IAsteriskCall? Call { get; set; }

        public bool IsSelected { get; set; }

        public ICommand? MouseDownCommand { get; set; }
    }
}
