/*
 * This part of the application class shows notification windows, optionally closing them after a
 * set time. It also cancels notifications by Guid and shuts the app down on the UI thread.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AsteriskCallManager.Commands;
using AsteriskCallManager.Security;
using AsteriskCallManager.Updater;
using AsteriskCallManager.Updater.Manager;
using AsteriskCallManager.Updater.UpdateDownloader;
using AsteriskCallManager.Updater.UpdateManager;
using AsteriskCallManager.Updater.UpdateServer;
using AsteriskCallManager.Utilities;
using AsteriskCallManager.Windows;
using AsteriskCallManagerEngine;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Events;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using Newtonsoft.Json;
using Unity;

namespace AsteriskCallManager {
	public partial class App : Application, IApp {
		public bool IsACMShuttingDown { get; private set; } = false;

		public CancellationTokenSource ShutdownCts { get; private set; }

		public static readonly RoutedCommand CallCommand = new ();

		public async Task<Guid> ShowNotificationAsync(UserControl userControl, int? milliseconds = null)
		{
			Notification notification = new (userControl);
			// Show must run on the UI thread, so it is queued through the dispatcher.
			await Dispatcher.BeginInvoke((Action) notification.Show);
			if (milliseconds != null)
			{
				// The window is polled every 100 ms until it reports it is ready, so the given
				// time is counted from then rather than from the call.
				while (notification.windowReady == false)
				{
					// ReSharper disable once MethodSupportsCancellation
					await Task.Delay(100);
				}

				// For example, 3000 waits three seconds after the window is ready before Close is
				// queued back on the UI thread.
				await Task.Run(() => Task.Delay((int) milliseconds));
				await Dispatcher.BeginInvoke((Action) notification.Close);
			}

			// With no time given the window stays open, and this Guid is the only handle for
			// closing it through CancelNotification.
			return notification.Guid;
		}

		public void CancelNotification(Guid guid)
		{
			Notification.Cancel(guid);
		}

		public async Task ShutdownCallManagerAsync()
		{
			await App.Instance.Dispatcher.BeginInvoke((Action) delegate
			{
				// The Exit handler is detached first so it does not run during this shutdown.
				Exit -= ExitApplicationConfirmationPrompt;
				App.Instance.Shutdown();
			});
		}

		public void Activate() {
		}
	}
}
