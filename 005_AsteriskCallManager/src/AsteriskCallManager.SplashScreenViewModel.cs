using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
    /// <summary>
    /// The view model of the splash screen.
    /// </summary>
    public class SplashScreenViewModel : ObservableObject
    {
        /// <summary>
        /// Plain auto-property with no change notification, so later changes do not reach bindings.
        /// </summary>
        public string LoadingText { get; set; }
    }
}
