using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using DockingWindow;
using System;
using System.Windows;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for DockableToolbar.xaml
    /// </summary>
    public partial class DockableToolbar : AppBarWindow
    {
        bool _cancelingMinimize;

        public DockableToolbar()
        {
            this.InitializeComponent();
            Loaded += DockableToolbar_Loaded;
            OnDockEdgeChanged += DockableToolbar_OnDockEdgeChanged;
            Closing += (s, e) => ViewModel?.ToolbarSettings.SaveToDiskAsync();
            // The view model outlives this window; letting go of it also frees the plug-ins'
            // toolbars for the next toolbar window.
            Closed += (s, e) => DataContext = null;
        }

        /// <summary>
        /// Unity injects the view model after construction; it is kept as the DataContext.
        /// </summary>
        [Dependency]
        public DockableToolbarViewModel ViewModel
        {
            get { return DataContext as DockableToolbarViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Puts the toolbar where it was left: the saved undocked position and width, then the
        /// saved edge if it was docked.
        /// </summary>
        private void DockableToolbar_Loaded(object sender, RoutedEventArgs e)
        {
            var settings = ViewModel?.ToolbarSettings;
            if (settings == null)
                return;

            if (settings.X.HasValue && settings.Y.HasValue)
            {
                Left = settings.X.Value;
                Top = settings.Y.Value;
            }
            if (settings.Width.HasValue)
                Width = settings.Width.Value;
            if (settings.IsDocked)
                Dock((Edge)settings.Edge);
        }

        private void DockableToolbar_OnDockEdgeChanged(object sender, RoutedEventArgs e)
        {
            var settings = ViewModel?.ToolbarSettings;
            if (settings == null)
                return;

            var edge = ((ChangedEdgeArgs)e).Edge;
            settings.IsDocked = edge != Edge.None;
            if (settings.IsDocked)
                settings.Edge = (int)edge;
            settings.SaveToDiskAsync();
        }

        /// <summary>
        /// Only the undocked place is remembered, so undocking at the next start returns to it.
        /// </summary>
        private void RememberUndockedPlacement()
        {
            var settings = ViewModel?.ToolbarSettings;
            if (settings == null || !IsLoaded || DockedEdge != Edge.None)
                return;

            settings.X = Left;
            settings.Y = Top;
            settings.Width = Width;
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            RememberUndockedPlacement();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            RememberUndockedPlacement();
        }

        private void DockButton_Click(object sender, RoutedEventArgs e)
        {
            Dock(DockedEdge == Edge.None ? NearestVerticalEdge : Edge.None);
        }


        /// <summary>
        /// Keeps the toolbar docked: maximize is undone, and minimize is turned back into a normal
        /// window that is re-docked to the nearest vertical edge.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (this.WindowState == System.Windows.WindowState.Maximized)
                this.WindowState = System.Windows.WindowState.Normal;

            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                _cancelingMinimize = true;
                this.WindowState = System.Windows.WindowState.Normal;
            }

            // Only the minimize path re-docks; a cancelled maximize just returns to normal.
            if (!_cancelingMinimize)
                return;
            _cancelingMinimize = false;

            this.Dock(this.NearestVerticalEdge);
        }
    }
}
