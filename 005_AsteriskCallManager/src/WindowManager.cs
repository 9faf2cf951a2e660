using System;
using System.Windows;
using AsteriskCallManagerEngine;
using AsteriskCallManagerPluginAPI;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// The WindowManager class.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        private readonly IUnityContainer _container;
        private DockableToolbar _dockableToolbar;
        private DockableToolbarViewModel _dockableToolbarViewModel;

        public WindowManager(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Windows are built by the container, so their [Dependency] view models are injected.
        /// </summary>
        public T CreateWindow<T>()
        {
            return (T)_container.Resolve(typeof(T));
        }

        /// <summary>
        /// Opens the plug-in manager, owned by the given window.
        /// </summary>
        public void ShowPluginManagerWindow(Window window)
        {
            var pluginManagerWindow = CreateWindow<PluginManagerWindow>();
            pluginManagerWindow.DataContext = _container.Resolve<PluginManagerWindowViewModel>();
            pluginManagerWindow.Owner = window;
            pluginManagerWindow.Title = "Plugin Manager";

            // Activate after Show brings the window to the front even if it was already open.
            pluginManagerWindow.Show();
            pluginManagerWindow.Activate();
        }

        /// <summary>
        /// Shows the one dockable toolbar, creating it the first time or after it was closed.
        /// </summary>
        public void ShowDockableToolbar()
        {
            if (_dockableToolbar == null)
            {
                // One toolbar view model for the whole run, injected into every toolbar window,
                // so the active calls are mapped once however often the toolbar is reopened.
                if (_dockableToolbarViewModel == null)
                    _container.RegisterInstance(_dockableToolbarViewModel = _container.Resolve<DockableToolbarViewModel>());
                _dockableToolbar = CreateWindow<DockableToolbar>();
                _dockableToolbar.Closed += (s, e) => _dockableToolbar = null;
            }

            _dockableToolbar.Show();
            _dockableToolbar.Activate();
        }

        public void ShowACMWindow()
        {
            var mainWindow = Application.Current.MainWindow;
            if (!mainWindow.IsVisible)
                mainWindow.Show();
            if (mainWindow.WindowState == WindowState.Minimized)
                mainWindow.WindowState = WindowState.Normal;
            mainWindow.Activate();
        }
    }
}
