/*
 * Wraps one past call as a row in the history list: a mouse-down command toggles the row's
 * selection, and the hang-up, kick and mute buttons are always collapsed for these rows.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System.Windows;
using System.Windows.Input;

namespace AsteriskCallManager
{
    public class CallHistoryControlViewModel : ObservableObject, ICallViewModel
    {
        private IAsteriskCall _call;
        private bool _isSelected;

        private ICommand _mouseDownCommand;

        public CallHistoryControlViewModel(IAsteriskCall call)
        {
            _call = call;

            // The command can always run, and each press flips IsSelected, so clicking the same
            // row again deselects it.
            _mouseDownCommand = new DelegateCommand(() => true, () =>
            {
                IsSelected = !IsSelected;
            });
        }

        public IAsteriskCall Call { get => _call; private set => SetField(ref _call, value); }

        public void Loaded() { }

        public void Unloaded() { }

        public bool IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }
        public ICommand MouseDownCommand { get => _mouseDownCommand; set => SetField(ref _mouseDownCommand, value); }
        public Visibility HangUpButtonVisibility => Visibility.Collapsed;
        public Visibility KickButtonVisibility => Visibility.Collapsed;
        public Visibility MuteButtonVisibility => Visibility.Collapsed;
    }
}
