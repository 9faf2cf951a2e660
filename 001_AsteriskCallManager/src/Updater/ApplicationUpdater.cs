using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager.Updater
{
    /// <summary>
    /// Asks the update feed for the newest version on the chosen channel:
    /// GET {feed}/{channel} answers {"Version": "1.2.3", "Installer": "file name"}, and the
    /// installer is at {feed}/{channel}/{file name}.
    /// </summary>
    public class ApplicationUpdater : ObservableObject, IApplicationUpdater
    {
        private static readonly HttpClient HttpClient = new HttpClient();
        private readonly IACMBasicSettings _settings;
        private readonly ICertificateInspector _certificateInspector;
        private bool _isUpdateAvailable;
        private string _installer;

        public ApplicationUpdater(IACMBasicSettings settings, ICertificateInspector certificateInspector)
        {
            _settings = settings;
            _certificateInspector = certificateInspector;
        }

        public bool IsUpdateAvailable { get => _isUpdateAvailable; private set => SetField(ref _isUpdateAvailable, value); }

        public Version CurrentVersion { get; } = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        private string ChannelAddress => $"{(_settings.UpdateFeedUrl ?? Constants.UpdateFeedURL).TrimEnd('/')}/{_settings.UpdateRepository.ToString().ToLowerInvariant()}";

        /// <summary>
        /// False when the feed can't be reached or has nothing newer than the running version.
        /// </summary>
        public async Task<bool> CheckForUpdateAsync(bool userInitiated)
        {
            try
            {
                using var feed = JsonDocument.Parse(await HttpClient.GetStringAsync(ChannelAddress));
                var newest = Version.Parse(feed.RootElement.GetProperty("Version").GetString());
                _installer = feed.RootElement.GetProperty("Installer").GetString();
                IsUpdateAvailable = newest > CurrentVersion;
            }
            catch (Exception)
            {
                IsUpdateAvailable = false;
            }

            return IsUpdateAvailable;
        }

        /// <summary>
        /// Downloads the installer and runs it only when its signature is trusted; the program then
        /// shuts down so the installer can replace it.
        /// </summary>
        public async Task InstallUpdate()
        {
            if (!IsUpdateAvailable)
                return;

            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(_installer));
            await File.WriteAllBytesAsync(path, await HttpClient.GetByteArrayAsync($"{ChannelAddress}/{Uri.EscapeDataString(_installer)}"));
            if (!_certificateInspector.IsTrusted(path))
            {
                File.Delete(path);
                CallManagerMessageBoxWindow.Show("The downloaded update is not signed by a trusted publisher and was not installed.", "Update");
                return;
            }

            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            await ((IApp)Application.Current).ShutdownCallManagerAsync();
        }

        /// <summary>
        /// Checks now and then every six hours.
        /// </summary>
        public async void StartPeriodicCheckForUpdates()
        {
            while (!IsUpdateAvailable)
            {
                await CheckForUpdateAsync(false);
                await Task.Delay(TimeSpan.FromHours(6));
            }
        }
    }
}
