using AsteriskCallManagerPluginAPI.Commands;
using System.Linq;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for RolodexToolbarSettingsUserControl.xaml
    /// </summary>
    public partial class RolodexToolbarOptionsUserControl : UserControl
    {
    }

    /// <summary>
    /// In its own class separate from the ViewModel in case we want to cache it.
    /// </summary>
    public class RolodexToolbarOptionsUserControlViewModel : AsteriskCallManagerPluginAPI.ObservableObject
    {
        /// <summary>
        /// The toolbar options edit these settings. Save is what should persist them.
        /// </summary>
        public IToolbarSettings ToolbarSettings { get; set; }
        public DelegateCommand SaveCommand => new(() =>
        {
            Save();
        });

        /// <summary>
        /// OpenWithApp, ShowCalls and KeepOnTop are plain properties and are not linked to
        /// ToolbarSettings.
        /// </summary>
        public bool OpenWithApp { get; set; }
        public bool ShowCalls { get; set; }
        public bool KeepOnTop { get; set; }

        public void Save()
        {
        }
    }
}
