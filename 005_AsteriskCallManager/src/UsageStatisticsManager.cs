using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AsteriskCallManagerEngine;
using AsteriskCallManagerEngine.Settings.Installation;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager
{
	public class UsageStatisticsManager
	{
		public IACMBasicSettings AcmBasicSettings { get; }

		public UsageStatisticsManager(IACMBasicSettings acmBasicSettings)
		{
			AcmBasicSettings = acmBasicSettings;
		}

		/// <summary>
		/// Null while no installation id has been saved.
		/// </summary>
		public async Task<InstallationSetting> LoadInstallationSettingAsync()
		{
			var setting = await AppSetting.LoadSettingAsync<InstallationSetting>();
			return setting.UniqueInstallationID is null ? null : setting;
		}

		/// <summary>
		/// Creates a new random installation id and returns it only if the write succeeded, else
		/// null.
		/// </summary>
		public async Task<Guid?> SaveInstallationSettingToDiskAsync()
		{
			InstallationSetting settings = new()
			{
				UniqueInstallationID = Guid.NewGuid()
			};

			Result result = await settings.SaveToDiskAsync();

			return result.HasError ? null : settings.UniqueInstallationID;
        }

		/// <summary>
		/// Sends the statistics through an endpoint to the application back-end.
		/// 
		/// This method sends the statistics cached locally.
		/// </summary>
		public async Task SendStatsHome(CancellationTokenSource cts)
		{
			try
			{
				// A new HttpClient is created and disposed on every call.
				using var httpClient = new System.Net.Http.HttpClient();
				{
					var result = await PrepareStatistics();

					// Null means preparation failed or produced nothing, and nothing is sent.
					if (result is null)
					{
						return;
					}

					// The response is not checked, so a failing status code is not logged.
					await httpClient.PostAsync(Constants.ApplicationWebhookURL, new System.Net.Http.StringContent(result.ToString()), cts.Token);
				}
			}
			catch (Exception ex)
			{
				// Errors are only logged; sending stats never throws to the caller.
				Trace.TraceWarning($"An error occurred while attempting to send the usage stats to the Vallatia HQ webhook. Error message: {ex.Message}.");
			}
        }

		/// <summary>
		/// Prepares the statistics cached locally for sending to the application back-end.
		/// </summary>
		/// <returns>The statistics payload, or null.</returns>
		private async Task<object> PrepareStatistics()
		{
			try
			{
				var settings = await LoadInstallationSettingAsync();

				if (settings is null)
				{
					// First run: write a fresh id, then read it back so the payload uses what is
					// on disk.
					await SaveInstallationSettingToDiskAsync();
					// If the write failed this can still be null, and the next line then throws
					// into the catch below.
					settings = await LoadInstallationSettingAsync();
				}

				// The installation id and the number of calls handled, as JSON text.
				var payload = JsonSerializer.Serialize(new { InstallationId = settings.UniqueInstallationID, AcmBasicSettings.TotalAppCalls });

				if (payload is null)
				{
					return null;
				}

				return payload;
			}
			catch (Exception ex)
			{
				// Logged and swallowed; the caller receives null.
				Trace.TraceWarning($"An error occurred sending stats. Error message: {ex.Message}.");
			}

			return null;
		}
	}
}
