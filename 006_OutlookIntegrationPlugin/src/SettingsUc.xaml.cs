/*
 * Backs the plugin's settings panel, whose view model edits the sync interval, runs a manual sync
 * and keeps a short log. Each command reloads the stored settings through HelperClass, changes
 * them and saves them back, so no edits are held between commands. A manual sync uses its own
 * OutlookConnecter and writes only the contact list.
 */
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace OutlookIntegrationPlugin
{
    public partial class SettingsUc : UserControl
    {
        public SettingsUc()
        {
            InitializeComponent();
            DataContext = new SettingsUCViewModel();
        }
    }

    public class SettingsUCViewModel : ObservableObject
    {
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand SyncCommand { get; }
        public DelegateCommand CloseCommand { get; }

        /// <summary>
        /// The Required validation feeds HasErrors, which decides whether SaveCommand can run.
        /// </summary>
        [Required]
        public double SyncEvery { get => _GetValue<double>(); set => _SetValue(value); }

        public bool IsSyncNowEnabled { get => _GetValue<bool>(); set => _SetValue(value); }

        public ObservableCollection<string> Logs { get => _GetValue<ObservableCollection<string>>(); set => _SetValue(value); }

        public SettingsUCViewModel()
        {
            SaveCommand = new DelegateCommand(async () => await OnSave(), () => !HasErrors);
            SyncCommand = new DelegateCommand(async () => await OnSync());
            CloseCommand = new DelegateCommand(async () => await OnClose());

            Logs = new ObservableCollection<string>();
            IsSyncNowEnabled = true;
            // A null result means no settings were loaded, so the interval defaults to 24 hours.
            // An error result leaves SyncEvery unset.
            var setting = HelperClass.TryLoadPluginSettings<OutlookPluginSettings>();
            if (setting != null)
            {
                if (!setting.Value.IsError)
                {
                    var outlookPluginSetting = setting.Value.Payload;
                    SyncEvery = outlookPluginSetting.SyncEvery;
                }
            }
            else
            {
                SyncEvery = 24;
            }
            // Recomputes SaveCommand.IsEnabled each time the validation errors change, matching
            // its !HasErrors condition.
            ErrorsChanged += (s, e) => SaveCommand.IsEnabled = !HasErrors;
        }

        public void Log(string logEntry)
        {
            // Removes the oldest entry once more than 50 are held, so the list tops out at 51: at
            // 51 entries, one is removed before the new one is added.
            if (Logs.Count > 50)
            {
                Logs.RemoveAt(0);
            }
            Logs.Add($"{DateTime.Now}: {logEntry}");
        }

        private async Task OnSync()
        {
            Log("Try to Sync now ...");
            HelperClass.ClearErrors();

            // The sync button stays disabled until the run finishes, so the panel cannot start a
            // second run meanwhile.
            IsSyncNowEnabled = false;
            var setting = HelperClass.TryLoadPluginSettings<OutlookPluginSettings>();
            if (setting != null)
            {
                if (!setting.Value.IsError)
                {
                    var outlookPluginSetting = setting.Value.Payload;
                    OutlookConnecter connecter = new OutlookConnecter();
                    var contacts = await connecter.SyncContactsAsync();
                    if (!contacts.IsError)
                    {
                        Log($"Sync Done");
                        Log($"Import finished lasting: {contacts.Payload.Item2.ToLongString()}");
                        Log($"Import Records: {contacts.Payload.Item1.Count}");
                        // Only Contacts changes here; LastImportTime keeps its stored value.
                        outlookPluginSetting.Contacts = contacts.Payload.Item1;
                        var saved = await HelperClass.SaveSettingsObjectAsync(outlookPluginSetting);
                        // A failed save is only logged.
                        if (saved.HasError)
                        {
                            Log($"Exception: {saved.Message}");
                        }
                    }
                    else
                    {
                        Log($"Exception: {contacts.ErrorContent}");
                    }
                }
            }
            IsSyncNowEnabled = true;
        }

        private async Task OnClose()
        {
            Log($"Try to Close...");
            HelperClass.UnregisterPlugin();
        }

        private async Task OnSave()
        {
            var setting = HelperClass.TryLoadPluginSettings<OutlookPluginSettings>();
            if (setting != null)
            {
                if(!setting.Value.IsError)
                {
                    var outlookPluginSetting = setting.Value.Payload;
                    // Only SyncEvery changes; the stored contacts and import time are saved back
                    // as they were loaded.
                    outlookPluginSetting.SyncEvery = SyncEvery;
                    _ = await HelperClass.SaveSettingsObjectAsync(outlookPluginSetting);
                }
            }
            else
            {
                // With no stored settings, a fresh object holding just SyncEvery is saved. An
                // error result saves nothing.
                _ = await HelperClass.SaveSettingsObjectAsync(new OutlookPluginSettings { SyncEvery = SyncEvery });
            }
        }
    }
}
