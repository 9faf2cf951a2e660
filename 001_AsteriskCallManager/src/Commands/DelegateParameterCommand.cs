/*
 * An ICommand whose action and optional condition take a T. The object parameter WPF passes is
 * cast to T before either delegate is called. Owners call RaiseCanExecuteChanged when the
 * condition's inputs change, so bound controls ask CanExecute again.
 */
using System;
using System.Windows.Input;

namespace AsteriskCallManager.Commands
{
    /// <summary>
    /// A command that passes its parameter, as T, to an action, when its condition (if any) holds.
    /// </summary>
    public class DelegateParameterCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateParameterCommand(Action<T> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Same as the main constructor, with the condition given first.
        /// </summary>
        public DelegateParameterCommand(Func<T, bool> canExecute, Action<T> execute) : this(execute, canExecute)
        {
        }

        public DelegateParameterCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Without a condition the command can always run. A null or non-T parameter becomes
        /// default(T); for example, with T = DependencyObject, a missing CommandParameter reaches
        /// the condition as null.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter is T t ? t : default);

        /// <summary>
        /// Runs the action without checking CanExecute, and applies the same default(T) fallback.
        /// </summary>
        public void Execute(object parameter) => _execute(parameter is T t ? t : default);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
