using AsteriskCallManager.PluginManager;
using AsteriskCallManagerPluginAPI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Everything the dockable toolbar shows: one entry per active call, the call history popup,
    /// the contact search, the queue buttons and the plug-ins' toolbars, plus the settings that
    /// place the toolbar.
    /// </summary>
    public class DockableToolbarViewModel : ObservableObject
    {
        public DockableToolbarViewModel(IAMIClient amiClient, IPhoneManager phoneManager, IWindowManager windowManager,
            IPluginManager pluginManager, IToolbarSettings toolbarSettings, IUnityContainer unityContainer)
        {
            ToolbarSettings = toolbarSettings;

            // Built on the UI thread when the toolbar first opens; the engine raises its call
            // changes there too. Conferences get a conference entry, every other call a call entry.
            ActiveCalls = new MappedObservableCollection<IAsteriskCall, ICallViewModel>(
                o => o is IConferenceCall conferenceCall
                    ? new DockableToolbarConfControlViewModel(conferenceCall, unityContainer)
                    : new DockableToolbarCallControlViewModel(o, unityContainer),
                amiClient.ActiveCalls)
                .TargetCollection;

            CallHistoryPopupControlViewModel = unityContainer.Resolve<CallHistoryPopupControlViewModel>();
            // The instance App registered for the toolbar.
            PopupSearchUserControlViewModel = unityContainer.Resolve<PopupSearchUserControlViewModel>();
            QueueLoginButtonViewModel = new QueueLoginButtonViewModel(amiClient, phoneManager);
            QueuePauseButtonViewModel = new QueuePauseButtonViewModel(amiClient, windowManager);
            // Toolbars of the plug-ins that are enabled and running when the toolbar first opens.
            RolodexToolbars = pluginManager.GetRolodexToolbars();
        }

        public IToolbarSettings ToolbarSettings { get; }

        public ObservableCollection<ICallViewModel> ActiveCalls { get; }

        public CallHistoryPopupControlViewModel CallHistoryPopupControlViewModel { get; }

        public PopupSearchUserControlViewModel PopupSearchUserControlViewModel { get; }

        public QueueLoginButtonViewModel QueueLoginButtonViewModel { get; }

        public QueuePauseButtonViewModel QueuePauseButtonViewModel { get; }

        public List<ToolBar> RolodexToolbars { get; }
    }
}
