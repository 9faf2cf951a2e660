using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManager {
	public partial class ACMBasicSettingsUserControlViewModel : ObservableObject {

		/// <summary>
		/// The "saving" notification is cancelled by the Guid it returns, so it has to be shown
		/// before ApplySettings runs and removed whatever the result is.
		/// </summary>
		private async void SaveCommand_CommandExecuted(object sender, EventArgs e)
		{
			Guid notificationGuid = await Task.Run(() => App.Instance.ShowNotificationAsync(new SavingSettingsUserControl()));
			Result result = ApplySettings();
			App.Instance.CancelNotification(notificationGuid);
			if (result.Success == false)
			{
				// A failed save leaves the chosen update channel unlogged and shows only the
				// failure notice, for two seconds.
				await Task.Run(() => App.Instance.ShowNotificationAsync(new SavingSettingsFailedNotification(result.Message), milliseconds: 2000));
			}

			if (result.Success == true)
			{
				// This reads the channel from the stored settings object, not from this view
				// model's UpdateRepository property, so it logs whatever ApplySettings actually
				// kept.
				switch (ACMBasicSettings.UpdateRepository)
				{
					case UpdateChannel.Alpha:
						Log.Warn("User switched to Alpha update branch...");
						Log.Warn("Alpha branch USUALLY has unfinished and/or unsecured code. It is primarily for testing and development.");
						break;
					case UpdateChannel.Beta:
						Log.Info("User switched to Beta update branch...");
						Log.Info("Beta branch is primarily for bug fixing.");


						break;
					case UpdateChannel.Stable:
						Log.Info("User switched to Stable update branch...");
						break;
				}


				await Task.Run(() => App.Instance.ShowNotificationAsync(new SavingSettingsSuccessfulNotification(), milliseconds: 3000));
			}
		}

		/// <summary>
		/// The settings are loaded through the factory when the view model is built, so the values
		/// start out as they were on disk.
		/// </summary>
		public IACMBasicSettings ACMBasicSettings { get; } = AppSettingFactory.Create<ACMBasicSettings>();
		public SearchSourceOptionsUserControlViewModel SearchSourceOptionsUserControlViewModel { get; } = new SearchSourceOptionsUserControlViewModel();

		public DelegateCommand SaveCommand { get; }

		/// <summary>
		/// Held as a string so the text box can contain invalid input; the numeric range check
		/// lives in ACMBasicSettings.
		/// </summary>
		[Required]
		public string CallHistoryMax { get; set; }


		[Required]
		public Updater.UpdateChannel UpdateRepository { get; set; }

		public Visibility SearchSourceVisibility { get; set; } = Visibility.Collapsed;

		public bool ShowOutgoingCallerIdPromptBeforePlacingCall { get; set; }
		public bool MaximizeOnIncoming { get; set; }
		public bool MinimizeOnLastCall { get; set; }
		public bool AllowMultipleInstances { get; set; }
		public bool MinimizeMainWindowOnConnect { get; set; }
		public bool ReportErrorsAnonymously { get; set; }
	}
}
