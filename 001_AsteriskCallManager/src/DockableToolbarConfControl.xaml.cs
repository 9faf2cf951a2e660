/*
 * Forwards the caller text click and the popup's close from one conference's toolbar entry to the
 * DockableToolbarConfControlViewModel in its DataContext. While the DataContext is null or of
 * another type, both events are dropped and nothing happens.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace AsteriskCallManager
{
    /// <summary>
    /// Toolbar entry for one conference; its DataContext is a DockableToolbarConfControlViewModel.
    /// </summary>
    public partial class DockableToolbarConfControl : UserControl
    {
        public DockableToolbarConfControl()
        {
            InitializeComponent();
        }

        private void CallerInformationText_MouseClicked(object sender, MouseButtonEventArgs e)
        {
            (DataContext as DockableToolbarConfControlViewModel)?.CallerInformationText_MouseClicked(sender, e);
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            (DataContext as DockableToolbarConfControlViewModel)?.OnPopupClosed(sender, e);
        }
    }
}
