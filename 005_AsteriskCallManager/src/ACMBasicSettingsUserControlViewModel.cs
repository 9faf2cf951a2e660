/*
 * Backs the basic settings page. The constructor copies each stored option into an editable
 * property, keeping the call history size as text. The save command copies the options back,
 * checks the size, writes them to disk and reports the outcome through short-lived notifications.
 * After a successful save, the chosen update channel is written to the trace log. The search
 * source section is shown only when a plugin supplies at least one search source.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using AsteriskCallManager.PluginManager;
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using AsteriskCallManagerPluginAPI.Events;

namespace AsteriskCallManager {
	public partial class ACMBasicSettingsUserControlViewModel : ObservableObject {

		/// <summary>
		/// The "saving" notification is cancelled through the Notification it returns, so it is shown
		/// before ApplySettings runs and removed whatever the result is.
		/// </summary>
		private async void SaveCommand_CommandExecuted(object sender, EventArgs e)
		{
			// No time is given, so this notice stays up until the Cancel call below removes it
			// after ApplySettings finishes.
			Notification savingNotification = ShowNotification("Saving settings...", DismissableNotificationType.Notification);
			Result result = await ApplySettings();
			NotificationManager.Cancel(savingNotification);
			if (result.HasError)
			{
				// A failure notice gets 2000 ms, shorter than the 3000 ms success notice below.
				ShowNotification("Saving settings failed: " + result.Message, DismissableNotificationType.Error, 2000);
			}

			if (!result.HasError)
			{
				// ApplySettings has already copied the page's channel in, so this logs the newly
				// chosen channel, even if it did not change.
				switch (ACMBasicSettings.UpdateRepository)
				{
					case UpdateChannel.Alpha:
						Trace.TraceWarning("User switched to Alpha update branch...");
						Trace.TraceWarning("Alpha branch USUALLY has unfinished and/or unsecured code. It is primarily for testing and development.");
						break;
					case UpdateChannel.Beta:
						Trace.TraceInformation("User switched to Beta update branch...");
						Trace.TraceInformation("Beta branch is primarily for bug fixing.");


						break;
					case UpdateChannel.Stable:
						Trace.TraceInformation("User switched to Stable update branch...");
						break;
				}


				ShowNotification("Settings saved", DismissableNotificationType.Notification, 3000);
			}
		}

		public ACMBasicSettingsUserControlViewModel(IACMBasicSettings acmBasicSettings, INotificationManager notificationManager,
			IPluginManager pluginManager, SearchSourceOptionsUserControlViewModel searchSourceOptionsUserControlViewModel)
		{
			ACMBasicSettings = acmBasicSettings;
			NotificationManager = notificationManager;
			SearchSourceOptionsUserControlViewModel = searchSourceOptionsUserControlViewModel;
			// Any() stops at the first search source; with none, the section stays collapsed.
			SearchSourceVisibility = pluginManager.GetPluginSearchSources().Any() ? Visibility.Visible : Visibility.Collapsed;

			// The history size is held as text so the field can accept any input; ApplySettings
			// parses it back and rejects bad values.
			CallHistoryMax = acmBasicSettings.CallHistoryMax.ToString();
			UpdateRepository = acmBasicSettings.UpdateRepository;
			UpdateFeedUrl = acmBasicSettings.UpdateFeedUrl;
			ShowOutgoingCallerIdPromptBeforePlacingCall = acmBasicSettings.ShowOutgoingCallerIdPromptBeforePlacingCall;
			MaximizeOnIncoming = acmBasicSettings.MaximizeOnIncoming;
			MinimizeOnLastCall = acmBasicSettings.MinimizeOnLastCall;
			AllowMultipleInstances = acmBasicSettings.AllowMultipleInstances;
			MinimizeMainWindowOnConnect = acmBasicSettings.MinimizeMainWindowOnConnect;
			ReportErrorsAnonymously = acmBasicSettings.ReportErrorsAnonymously;

			// The command only starts the async handler, so the save carries on after the command
			// returns.
			SaveCommand = new DelegateCommand(() => SaveCommand_CommandExecuted(this, EventArgs.Empty));
		}

		/// <summary>
		/// Copies the page into the shared settings and writes them; a call history size that is
		/// not a whole number of zero or more is refused and nothing is changed.
		/// </summary>
		private async Task<Result> ApplySettings()
		{
			// "100" gives 100 and "0" passes, while "-5" and "abc" return the error before any
			// setting is touched.
			if (!int.TryParse(CallHistoryMax, out int callHistoryMax) || callHistoryMax < 0)
			{
				return Result.FromError("Maximum call history must be a positive number");
			}

			// The values are copied in before the write, so the shared object holds them even if
			// SaveToDiskAsync then reports an error.
			ACMBasicSettings.CallHistoryMax = callHistoryMax;
			ACMBasicSettings.UpdateRepository = UpdateRepository;
			ACMBasicSettings.UpdateFeedUrl = UpdateFeedUrl;
			ACMBasicSettings.ShowOutgoingCallerIdPromptBeforePlacingCall = ShowOutgoingCallerIdPromptBeforePlacingCall;
			ACMBasicSettings.MaximizeOnIncoming = MaximizeOnIncoming;
			ACMBasicSettings.MinimizeOnLastCall = MinimizeOnLastCall;
			ACMBasicSettings.AllowMultipleInstances = AllowMultipleInstances;
			ACMBasicSettings.MinimizeMainWindowOnConnect = MinimizeMainWindowOnConnect;
			ACMBasicSettings.ReportErrorsAnonymously = ReportErrorsAnonymously;
			return await ACMBasicSettings.SaveToDiskAsync();
		}

		/// <summary>
		/// Shows a dismissable notice, for the given time when one is given.
		/// </summary>
		private Notification ShowNotification(string text, DismissableNotificationType type, int? milliseconds = null)
		{
			var userControl = new DismissableNotification();
			var notification = NotificationManager.CreateNotification(userControl, milliseconds);
			// The dismiss action cancels this same notification, so the user can close the notice
			// before its time runs out.
			userControl.DataContext = new DismissableNotificationViewModel(() => NotificationManager.Cancel(notification)) { Text = text, Type = type };
			// The show task is not awaited, so the notification is returned at once and the caller
			// can cancel it while it is still on screen.
			_ = NotificationManager.ShowAsync(notification);
			return notification;
		}

		/// <summary>
		/// The shared settings loaded at startup, so the values start out as they were on disk.
		/// </summary>
		public IACMBasicSettings ACMBasicSettings { get; }
		public INotificationManager NotificationManager { get; }
		public SearchSourceOptionsUserControlViewModel SearchSourceOptionsUserControlViewModel { get; }

		public DelegateCommand SaveCommand { get; }

		/// <summary>
		/// Kept as a string rather than an int so the view can hold unparsed input until save.
		/// </summary>
		[Required]
		public string CallHistoryMax { get; set; }


		[Required]
		public Updater.UpdateChannel UpdateRepository { get; set; }

		/// <summary>
		/// The update feed the updater reads, beside the channel.
		/// </summary>
		public string UpdateFeedUrl { get; set; }

		/// <summary>
		/// The constructor always overwrites this default, using the plugin search sources.
		/// </summary>
		public Visibility SearchSourceVisibility { get; set; } = Visibility.Collapsed;

		public bool ShowOutgoingCallerIdPromptBeforePlacingCall { get; set; }
		public bool MaximizeOnIncoming { get; set; }
		public bool MinimizeOnLastCall { get; set; }
		public bool AllowMultipleInstances { get; set; }
		public bool MinimizeMainWindowOnConnect { get; set; }
		public bool ReportErrorsAnonymously { get; set; }
	}
}
