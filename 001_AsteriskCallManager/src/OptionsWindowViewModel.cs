/*
 * Holds what the options window binds to: the container, the two settings-page view models
 * resolved from it at construction, and a fixed list of subpages, each with a display label and an
 * icon kind.
 */
using Unity;
using System.Collections.ObjectModel;


namespace AsteriskCallManager
{
    public class OptionsWindowViewModel
    {
        public IUnityContainer UnityContainer { get; set; }
        public RolodexToolbarOptionsUserControlViewModel RolodexToolbarOptionsUserControlViewModel { get; private set; }
        public ACMBasicSettingsUserControlViewModel ACMBasicSettingsUserControlViewModel { get; private set; }
        public ObservableCollection<OptionsWindowSubpage> SubPages { get; private set; } = new ObservableCollection<OptionsWindowSubpage>
            {
                new OptionsWindowSubpage { Name = "General Settings", IconKind = "Settings" },
                new OptionsWindowSubpage { Name = "Dockable Toolbar", IconKind = "Contact" },
            };
        
        public OptionsWindowViewModel(IUnityContainer unityContainer)
        {
            UnityContainer = unityContainer;
            // Resolving through the container lets it build each view model with whatever
            // dependencies it has registered, rather than constructing them here.
            RolodexToolbarOptionsUserControlViewModel = unityContainer.Resolve<RolodexToolbarOptionsUserControlViewModel>();
            ACMBasicSettingsUserControlViewModel = unityContainer.Resolve<ACMBasicSettingsUserControlViewModel>();


        }
    }

    public class OptionsWindowSubpage
    {
        public string Name { get; set; } = "";
        public string IconKind { get; set; } = "";
    }
}
