using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// The view model of the splash screen.
    /// </summary>
    public class SplashScreenViewModel : ObservableObject
    {
        private string _loadingText;

        /// <summary>
        /// Notifies, so each step's text reaches the splash screen while it is shown.
        /// </summary>
        public string LoadingText { get => _loadingText; set => SetField(ref _loadingText, value); }
    }
}
