using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System.Windows;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for PluginSettingsContainer.xaml
    /// </summary>
    public partial class PluginSettingsContainerWindow
    {
        public PluginSettingsContainerWindow() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller sets Content to the plug-in's settings control; closing hands the window to
        /// the view model, which detaches it.
        /// </summary>
        private void This_Closed(object sender, System.EventArgs e)
        {
            (DataContext as PluginSettingsContainerWindowViewModel)?.OnWindowClosed.Execute(this);
        }
    }
}
