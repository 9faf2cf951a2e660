#nullable enable
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManager.Windows;
using Unity;

namespace AsteriskCallManager
{
    public partial class CallManagerMessageBoxWindow : CustomWindow
    {
        /// <summary>
        /// Injected by Unity when the window is built up through the container; plain construction
        /// sets a new one.
        /// </summary>
        [Dependency]
        public CallManagerMessageBoxWindowViewModel ViewModel { get; set; }

        /// <summary>
        /// Displays the call manager message box window
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <returns>The result</returns>
        public static MessageBoxResult Show(string message)
        {
            CallManagerMessageBoxWindow window;

            // Created with new, so ViewModel must already be set by the constructor or these calls
            // will fail.
            window = new CallManagerMessageBoxWindow();

            window.messageBody.Text = message;

            window.ViewModel.Buttons = MessageBoxButton.OK;

            // Preset to OK so that closing the dialog without pressing a button still returns OK.
            window.ViewModel.Result = MessageBoxResult.OK;

            window.DataContext = window.ViewModel;

            // Blocks until the window closes; Result is read afterwards.
            window.ShowDialog();

            return window.ViewModel.Result;
        }

        /// <summary>
        /// Displays the CallManagerMessageBoxWindow with a specified message and caption
        /// </summary>
        /// <param name="message">A System.String that specifies the text to display</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display</param>
        /// <returns>If the user click on the OK button then OK; 
        /// otherwise, if the user click on the cancel image at the top right then Cancel</returns>
        public static MessageBoxResult Show(string message, string caption)
        {
            CallManagerMessageBoxWindow window;

            window = new CallManagerMessageBoxWindow();

            window.Title = caption;

            window.messageBody.Text = message;

            window.ViewModel.Buttons = MessageBoxButton.OK;

            // Preset to OK so that closing the window with the title bar button still returns OK.
            window.ViewModel.Result = MessageBoxResult.OK;

            window.DataContext = window.ViewModel;

            window.ShowDialog();

            return window.ViewModel.Result;
        }

        /// <summary>
        /// Displays the CallManagerMessageBoxWindow with a specified message and caption and specified buttons
        /// </summary>
        /// <param name="message">A System.String that specifies the text to display.</param>
        /// <param name="caption">A System.String that specifies the title bar caption to display.</param>
        /// <param name="buttons">One of the MessageBoxButton values that specifies which button or buttons to display.</param>
        /// <returns>One of the MessageBoxResult values that specifies which message box button is clicked by the user.</returns>
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            CallManagerMessageBoxWindow window;

            window = new CallManagerMessageBoxWindow();

            window.Title = caption;

            window.messageBody.Text = message;

            // No default Result is set here, so closing without pressing a button returns whatever
            // value Result already holds.
            window.ViewModel.Buttons = buttons;

            window.DataContext = window.ViewModel;

            window.ShowDialog();

            return window.ViewModel.Result;
        }

        public CallManagerMessageBoxWindow()
        {
            InitializeComponent();

            ViewModel = new CallManagerMessageBoxWindowViewModel();
        }
    }
}
