/*
 * Forwards the caller text click and the popup's close from one call's toolbar entry to the
 * DockableToolbarCallControlViewModel in its DataContext. While the DataContext is null or of
 * another type, both events are dropped and nothing happens.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace AsteriskCallManager
{
    /// <summary>
    /// Toolbar entry for one call; its DataContext is a DockableToolbarCallControlViewModel.
    /// </summary>
    public partial class DockableToolbarCallControl : UserControl
    {
        public DockableToolbarCallControl()
        {
            InitializeComponent();
        }

        private void CallerInformationText_MouseClicked(object sender, MouseButtonEventArgs e)
        {
            (DataContext as DockableToolbarCallControlViewModel)?.CallerInformationText_MouseClicked(sender, e);
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            (DataContext as DockableToolbarCallControlViewModel)?.OnPopupClosed(sender, e);
        }
    }
}
