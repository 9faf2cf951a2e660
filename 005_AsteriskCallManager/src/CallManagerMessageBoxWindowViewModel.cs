/*
 * Holds what the message box window binds to: the requested buttons, the result, per-button
 * visibility and click commands that take a Window. The static Show methods set Buttons, and the
 * one- and two-argument overloads also preset Result to OK, then read Result after the dialog
 * closes.
 */
#nullable enable
using System.Windows;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;
using AsteriskCallManager.Commands;

namespace AsteriskCallManager
{
    public class CallManagerMessageBoxWindowViewModel : ObservableObject
    {
        #region DelegateParameterCommands

        public DelegateParameterCommand<Window> CancelClick { get; }

        public DelegateParameterCommand<Window> OkClick { get; }

        public DelegateParameterCommand<Window> NoClick { get; }

        public DelegateParameterCommand<Window> YesClick { get; }

        #endregion



        #region Public properties

        public MessageBoxButton Buttons { get; set; }

        /// <summary>
        /// The three-argument Show does not preset this, so it starts at the enum default,
        /// MessageBoxResult.None.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        public Visibility OkButtonVisibility { get; set; }

        public Visibility CancelButtonVisibility { get; set; }

        public Visibility YesButtonVisibility { get; set; }

        public Visibility NoButtonVisibility { get; set; }

        #endregion
    }
}
