/*
 * Holds what the Options window binds to: a Unity container, the view models of two sub-pages, and
 * the list of sub-pages, each a name with an icon kind.
 */
using AsteriskCallManager.Annotations;
using System.Collections.ObjectModel;
using System.Windows;

namespace AsteriskCallManager
{
    /// <summary>
    /// Implements the setting for the Options window.
    /// </summary>
    public class OptionsWindowViewModel 
    {
        public Unity.IUnityContainer UnityContainer { get; set; }

        public RolodexToolbarOptionsUserControlViewModel RolodexToolbarOptionsUserControlViewModel { get; }
        public ACMBasicSettingsUserControlViewModel ACMBasicSettingsUserControlViewModel { get; }

        /// <summary>
        /// Created once and never replaced, so a bound list sees every page added later.
        /// </summary>
        public ObservableCollection<OptionsWindowSubpage> SubPages { get; } = new();
    }

    public class OptionsWindowSubpage
    {
        public string Name { get; set; }
        public string IconKind { get; set; }
    }
}
