using System.Windows;
using System.Windows.Controls;
using Unity;
using System.Windows.Interop;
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
