using AsteriskCallManagerPluginAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for SearchOptionsUserControl.xaml
    /// </summary>
    public partial class SearchSourceOptionsUserControl : UserControl
    {
        public SearchSourceOptionsUserControl()
        {
            InitializeComponent();
        }
    }

    public class SearchSourceOptionsUserControlViewModel : ObservableObject
    {
        public SearchSourceOptionsUserControlViewModel(AsteriskCallManager.PluginManager.IPluginManager pluginManager)
        {
            PluginManager = pluginManager;
            PluginSearchSources = pluginManager.GetPluginSearchSources();
            // The check box has already set the source's Enabled through its binding; the click
            // saves the choice and tells listeners.
            CheckboxClickedCommand = new(async (source) =>
            {
                await Save();
                SelectionChangedEvent?.Invoke();
            });
        }

        /// <summary>
        /// The program's one plug-in manager, whose plug-ins own the search sources.
        /// </summary>
        public AsteriskCallManager.PluginManager.IPluginManager PluginManager { get; }

        #region Commands

        public AsteriskCallManager.Commands.DelegateParameterCommand<AsteriskCallManagerPluginAPI.PluginSearchSource> CheckboxClickedCommand { get; set; }

        #endregion Commands

        public IEnumerable<AsteriskCallManagerPluginAPI.PluginSearchSource> PluginSearchSources { get; set; }

        /// <summary>
        /// Persists the search sources with the plug-in settings.
        /// </summary>
        public async Task Save()
        {
            await PluginManager.SaveToDiskAsync();
        }

        public delegate void SelectionChangedEventHandler();

        public event SelectionChangedEventHandler SelectionChangedEvent;
    }
}
