/*
 * A parameterless ICommand whose availability combines an IsEnabled switch with an optional
 * condition. The parameter WPF passes is ignored.
 */
using System;
using System.Windows.Input;

namespace AsteriskCallManagerPluginAPI.Commands
{
    /// <summary>
    /// A command that runs an action, when its condition (if any) holds and it is enabled.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        /// <summary>
        /// Starts enabled, so a command without a condition can run until IsEnabled is set to
        /// false.
        /// </summary>
        private bool _isEnabled = true;

        public DelegateCommand(Action execute) : this(execute, null)
        {
        }

        public DelegateCommand(Func<bool> canExecute, Action execute) : this(execute, canExecute)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Raises CanExecuteChanged on every set, even when the value is unchanged.
                _isEnabled = value;
                RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// IsEnabled is checked first; while it is false, the condition isn't called.
        /// </summary>
        public bool CanExecute(object parameter) => _isEnabled && (_canExecute == null || _canExecute());

        /// <summary>
        /// Runs the action without checking CanExecute.
        /// </summary>
        public void Execute(object parameter) => _execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
