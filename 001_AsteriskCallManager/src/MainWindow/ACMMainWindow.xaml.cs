/*
 * Holds the main window and keeps its Unity-injected view model as the DataContext. Its handlers
 * pass load, unload and deactivation on to that view model.
 */
using System;
using System.Windows;
using AsteriskCallManager.Windows;
using Unity;

namespace AsteriskCallManager.MainWindow
{
    public partial class ACMMainWindow : CustomWindow
    {
        [Dependency]
        public ACMMainWindowViewModel ViewModel
        {
            // Returns null when DataContext holds another type, so the null-conditional handlers
            // below then call nothing.
            get { return DataContext as ACMMainWindowViewModel; }
            set { DataContext = value; }
        }

        public ACMMainWindow()
        {
            InitializeComponent();
        }

        private void This_Loaded(object sender, RoutedEventArgs e) => ViewModel?.Loaded(sender, e);

        private void This_Unloaded(object sender, RoutedEventArgs e) => ViewModel?.Unloaded();

        private void This_Deactivated(object sender, EventArgs e) => ViewModel?.OnDeactivated();
    }
}
