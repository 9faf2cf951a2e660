using AsteriskCallManager.Windows;
using AsteriskCallManagerPluginAPI;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for PluginListItem.xaml
    /// </summary>
    public partial class PluginListItem : UserControl
    {
        public PluginListItem()
        {
            InitializeComponent();
        }
    }

    public class PluginListItemViewModel : ObservableObject
    {
        #region Commands

        /// <summary>
        /// Command to edit the settings of a plugin
        /// </summary>
        public Commands.DelegateParameterCommand<Window> EditPluginCommand => new(async (window) =>
        {
            try
            {
                // Open a new window with the title of the plugin and the control loaded into the window
                var scw = new PluginSettingsContainerWindow();
                await Task.Delay(1000);

                // The plugin itself is the window's DataContext, so the settings control binds
                // directly to the plugin's members.
                scw.DataContext = Plugin;
                // SettingsControlType must have a public parameterless constructor. If the
                // instance is not a UserControl, null is added. Any exception goes to the catch
                // block, which logs it and shows a snackbar.
                scw.MainDockPanel.Children.Add(Activator.CreateInstance(Plugin.SettingsControlType) as UserControl);

                // Setting the owner ties the settings window to the calling window. A null window
                // leaves it unowned.
                scw.Owner = window;
                scw.ResizeMode = ResizeMode.NoResize;
                scw.WindowStyle = WindowStyle.ToolWindow;
                scw.SizeToContent = SizeToContent.WidthAndHeight;
                scw.Show();
                scw.Focus();
                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                _ = SnackbarQueueManager.Instance.MessageQueue.Enqueue(Language.FindResource("LangPluginLoadException"), Language.FindResource("LangOK"), (t) => { });
            }

        });

        /// <summary>
        /// Command to disable the plugin
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand DisablePluginCommand => new(() =>
        {
            Plugin.Enabled = false;
            // The message token is the name of the enclosing method as reflection reports it from
            // inside the lambda, not the property name.
            MessengerInstance.Send(this, System.Reflection.MethodBase.GetCurrentMethod().Name);
        });

        /// <summary>
        /// Enables the plugin and notifies listeners the same way DisablePluginCommand does, using
        /// a reflection-derived token.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand EnablePluginCommand => new(() =>
        {
            Plugin.Enabled = true;
            MessengerInstance.Send(this, System.Reflection.MethodBase.GetCurrentMethod().Name);
        });

        #endregion Commands

        public IPlugin Plugin { get; set; }
    }
}
