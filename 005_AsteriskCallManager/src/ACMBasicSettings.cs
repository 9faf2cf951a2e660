/*
 * Holds the basic application options, which are kept in a settings file in the call manager's app
 * folder. The two IDataErrorInfo members are marked XmlIgnore, so a bound page can validate the
 * values without those members being serialized.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using AsteriskCallManager.Updater;
using AsteriskCallManagerPluginAPI;

namespace AsteriskCallManager {
	public class ACMBasicSettings : AppSetting, IDataErrorInfo, IACMBasicSettings {
		public override string FileName {
			get {
				return Path.Combine(Constants.CallManagerAppFolder, Constants.AppBasicSettingsFileName);
			}
		}

		public bool MinimizeMainWindowOnConnect { get; set; }

		public bool ShowOutgoingCallerIdPromptBeforePlacingCall { get; set; }

		public bool AllowMultipleInstances { get; set; }

		public bool MinimizeOnLastCall { get; set; }
		
		public bool MaximizeOnIncoming { get; set; }

		public bool ShowRolodexWindowOnConnect { get; set; }

		public bool ReportErrorsAnonymously { get; set; }

		public UpdateChannel UpdateRepository { get; set; } = UpdateChannel.Stable;

		public string UpdateFeedUrl { get; set; } = Constants.UpdateFeedURL;

		public int CallHistoryMax { get; set; } = 100;

		/// <summary>
		/// Nullable, but it starts at 0 rather than null for a fresh settings object.
		/// </summary>
		public int? TotalAppCalls { get; set; } = 0;
		public string LastConnectedPhoneUserAgent { get; set; }


		#region IDataErrorInfo Members

		[XmlIgnore]
		public string Error
		{
			// No object-level error is ever reported; all validation happens in the per-column
			// indexer below.
			get { return null; }
		}

		[XmlIgnore]
		public string this[string columnName]
		{
			get
			{
				// Only CallHistoryMax is checked. 0 passes and -1 gets the message, and any other
				// column name returns null, meaning valid.
				if (columnName == "CallHistoryMax" && CallHistoryMax < 0)
				{
					return "Maximum call history must be a positive number";
				}

				return null;
			}
		}
	}
	#endregion
}
