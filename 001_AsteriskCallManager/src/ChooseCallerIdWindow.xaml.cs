using System.Windows;
using System.Windows.Controls;
using AsteriskCallManager.Data;
using MaterialDesignThemes.Wpf;
using Unity;
using System.Management;
using System.Windows.Interop;
using DataAccess;
using AsteriskCallManager.Windows;
using Newtonsoft.Json;

namespace AsteriskCallManager
{
    /// <summary>
    /// Logique d'interaction pour ChooseCallerIdWindows.xaml
    /// </summary>
    public partial class ChooseCallerIdWindow : CustomWindow
    {
        // ctor
        public ChooseCallerIdWindow()
        {
            // Builds the window from its XAML; ViewModel is set afterwards by Unity's property
            // injection, so it is still null here.
            InitializeComponent();
        }

        /// <summary>
        /// Obtient ou définit le view model
        /// </summary>
        [Dependency]
        public ChooseCallerIdWindowViewModel? ViewModel { get => DataContext as ChooseCallerIdWindowViewModel; set => DataContext = value; }
    }
}
