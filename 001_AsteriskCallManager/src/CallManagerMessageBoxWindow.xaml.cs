/*
 * A modal message box whose static Show overloads build the window, set its caption and text, and
 * give it a new view model holding the requested buttons. Show then opens it as a dialog and
 * returns the view model's Result after it closes. The shorter overloads default to an OK button,
 * and the one-argument form also uses an empty caption.
 */
using AsteriskCallManager.Events;
using AsteriskCallManager.Windows;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for CallManagerMessageBoxWindow.xaml
    /// </summary>
    public partial class CallManagerMessageBoxWindow : CustomWindow
    {

        /// <summary>
        /// Marked for Unity injection; the value is stored as DataContext so markup bindings reach
        /// it.
        /// </summary>
        [DependencyAttribute]
        public CallManagerMessageBoxWindowViewModel ViewModel
        {
            get => DataContext as CallManagerMessageBoxWindowViewModel;
            set => DataContext = value;
        }

        public CallManagerMessageBoxWindow()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(string message)
        {
            return Show(message, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            var result = MessageBoxResult.None;

            var callManagerMessageBoxWindow = new CallManagerMessageBoxWindow
            {
                Title = caption
            };
            callManagerMessageBoxWindow.messageBody.Text = message;
            callManagerMessageBoxWindow.ViewModel = new CallManagerMessageBoxWindowViewModel();

            // The getter reads back through an as-cast, so a DataContext of another type yields
            // null and Show returns MessageBoxResult.None.
            if (callManagerMessageBoxWindow.ViewModel == null)
            {
                return result;
            }

            callManagerMessageBoxWindow.ViewModel.Buttons = buttons;

            try
            {
                // Blocks until the window closes.
                callManagerMessageBoxWindow.ShowDialog();
            }
            catch
            {
                return result;
            }

            // Read only after the dialog closes, so it holds whatever the view model recorded from
            // the user's choice.
            result = callManagerMessageBoxWindow.ViewModel.Result;

            return result;
        }
    }
}
