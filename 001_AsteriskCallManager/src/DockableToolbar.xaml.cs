using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using DockingWindow;
using System;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for DockableToolbar.xaml
    /// </summary>
    public partial class DockableToolbar : AppBarWindow
    {
        bool _cancelingMaximize;

        public DockableToolbar()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Keeps the toolbar docked: maximize is undone, and minimize is turned back into a normal
        /// window that is re-docked to the nearest vertical edge.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;

            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                _cancelingMaximize = true;
                this.WindowState = System.Windows.WindowState.Normal;
            }

            // Only the minimize path re-docks; a cancelled maximize just returns to normal.
            if (!_cancelingMaximize)
                return;
            _cancelingMaximize = false;

            this.Dock(this.NearestVerticalEdge);
        }
    }
}
