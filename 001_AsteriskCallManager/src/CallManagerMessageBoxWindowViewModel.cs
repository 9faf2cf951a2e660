/*
 * Backs a custom message-box window. Assigning Buttons (a MessageBoxButton value) works out which
 * of the four buttons are visible. Each button's command records the matching MessageBoxResult and
 * closes the window passed as its parameter. Result is therefore the value to read once the window
 * has closed. It stays at MessageBoxResult.None, the enum default, if the window closes some other
 * way or no command runs with a window.
 */
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    public class CallManagerMessageBoxWindowViewModel : ObservableObject
    {
        public CallManagerMessageBoxWindowViewModel()
        {
            // Each of the four commands does nothing when handed a null window, so Result is left
            // unchanged. Result is assigned before Close, so it already holds the choice by the
            // time closing completes.
            CancelClick = new DelegateParameterCommand<Window>(window =>
            {
                if (window != null)
                {
                    Result = MessageBoxResult.Cancel;
                    window.Close();
                }
            });
            OkClick = new DelegateParameterCommand<Window>(window =>
            {
                if (window != null)
                {
                    Result = MessageBoxResult.OK;
                    window.Close();
                }
            });
            NoClick = new DelegateParameterCommand<Window>(window =>
            {
                if (window != null)
                {
                    Result = MessageBoxResult.No;
                    window.Close();
                }
            });
            YesClick = new DelegateParameterCommand<Window>(window =>
            {
                if (window != null)
                {
                    Result = MessageBoxResult.Yes;
                    window.Close();
                }
            });
        }

        public DelegateParameterCommand<Window> CancelClick { get; private set; }
        public DelegateParameterCommand<Window> OkClick { get; private set; }
        public DelegateParameterCommand<Window> NoClick { get; private set; }
        public DelegateParameterCommand<Window> YesClick { get; private set; }

        private MessageBoxButton _buttons;
        public MessageBoxButton Buttons
        {
            get { return _buttons; }
            set { 
                // SetField must run first because SetButtonsVisibility switches on the _buttons
                // field, not on value. Reversing these two lines would lay out the buttons for the
                // previous setting.
                SetField(ref _buttons, value);
                SetButtonsVisibility();
            }
        }

        private MessageBoxResult _result;
        public MessageBoxResult Result
        {
            get { return _result; }
            set { SetField(ref _result, value); }
        }

        /// <summary>
        /// Until Buttons is first assigned, SetButtonsVisibility has never run. So all four
        /// visibility fields keep their default value 0, which is Visibility.Visible, and every
        /// button shows.
        /// </summary>
        private Visibility _okButtonVisibility;
        public Visibility OkButtonVisibility
        {
            get { return _okButtonVisibility; }
            set { SetField(ref _okButtonVisibility, value); }
        }

        private Visibility _cancelButtonVisibility;
        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set { SetField(ref _cancelButtonVisibility, value); }
        }

        private Visibility _yesButtonVisibility;
        public Visibility YesButtonVisibility
        {
            get { return _yesButtonVisibility; }
            set { SetField(ref _yesButtonVisibility, value); }
        }

        private Visibility _noButtonVisibility;
        public Visibility NoButtonVisibility
        {
            get { return _noButtonVisibility; }
            set { SetField(ref _noButtonVisibility, value); }
        }

        private void SetButtonsVisibility()
        {
            // Every case sets all four visibilities, so moving from one layout to another leaves
            // no stale button. For example, YesNoCancel shows Yes, No and Cancel and collapses OK.
            // Collapsed removes a button from the layout rather than leaving a gap.
            switch (_buttons)
            {
                case MessageBoxButton.OK:
                    OkButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Collapsed;
                    YesButtonVisibility = Visibility.Collapsed;
                    NoButtonVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    OkButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Visible;
                    YesButtonVisibility = Visibility.Collapsed;
                    NoButtonVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    OkButtonVisibility = Visibility.Collapsed;
                    CancelButtonVisibility = Visibility.Collapsed;
                    YesButtonVisibility = Visibility.Visible;
                    NoButtonVisibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNoCancel:
                    OkButtonVisibility = Visibility.Collapsed;
                    CancelButtonVisibility = Visibility.Visible;
                    YesButtonVisibility = Visibility.Visible;
                    NoButtonVisibility = Visibility.Visible;
                    break;
            }
        }
    }
}
