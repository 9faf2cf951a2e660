using AsteriskCallManagerPluginAPI.Commands;
using System.Linq;
using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for RolodexToolbarSettingsUserControl.xaml
    /// </summary>
    public partial class RolodexToolbarOptionsUserControl : UserControl
    {
        public RolodexToolbarOptionsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Built up by the options window's opener, and held as the DataContext.
        /// </summary>
        [Dependency]
        public RolodexToolbarOptionsUserControlViewModel ViewModel
        {
            get { return DataContext as RolodexToolbarOptionsUserControlViewModel; }
            set { DataContext = value; }
        }
    }

    /// <summary>
    /// In its own class separate from the ViewModel in case we want to cache it.
    /// </summary>
    public class RolodexToolbarOptionsUserControlViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
        public RolodexToolbarOptionsUserControlViewModel(IToolbarSettings toolbarSettings)
        {
            ToolbarSettings = toolbarSettings;
            OpenWithApp = toolbarSettings.OpenWithApp;
            ShowCalls = toolbarSettings.ShowCalls;
            KeepOnTop = toolbarSettings.KeepOnTop;
        }

        /// <summary>
        /// The toolbar options edit these settings. Save is what persists them.
        /// </summary>
        public IToolbarSettings ToolbarSettings { get; set; }
        public DelegateCommand SaveCommand => new(() =>
        {
            Save();
        });

        /// <summary>
        /// OpenWithApp, ShowCalls and KeepOnTop start from ToolbarSettings and are copied back to
        /// it only by Save.
        /// </summary>
        public bool OpenWithApp { get; set; }
        public bool ShowCalls { get; set; }
        public bool KeepOnTop { get; set; }

        public async void Save()
        {
            ToolbarSettings.OpenWithApp = OpenWithApp;
            ToolbarSettings.ShowCalls = ShowCalls;
            ToolbarSettings.KeepOnTop = KeepOnTop;
            await ToolbarSettings.SaveToDiskAsync();
        }
    }
}
