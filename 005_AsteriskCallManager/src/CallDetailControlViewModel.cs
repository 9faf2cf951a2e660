/*
 * A view model for the call detail panel. It exposes the commands and visibility flags that the
 * panel binds to. When it is built, it creates its own settings object through the factory and
 * resolves the plugin manager and GUI services from the engine's container, so that container must
 * already exist. The sub-panels start hidden. The button visibilities with public setters are left
 * for the owner to set for the call being shown.
 */
using System.CodeDom;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AsteriskCallManager.Commands;
using AsteriskCallManager.Utilities;
using AsteriskCallManagerPluginAPI;
using Unity;

namespace AsteriskCallManager {
	public class CallDetailControlViewModel : ObservableObject {
		/// <summary>
		/// A separate settings object made by the factory, not one passed in by a caller.
		/// </summary>
		public IACMBasicSettings ACMBasicSettings { get; }  = AppSettingFactory.Create<ACMBasicSettings>();
		/// <summary>
		/// Resolved once from the engine singleton while the object is being built; if the engine
		/// instance is not yet set, building this view model throws.
		/// </summary>
		public PluginManager.IPluginManager PluginManager { get; } = AsteriskCallManagerEngine.AsteriskCallManagerEngine.Instance.Container.Resolve<PluginManager.IPluginManager>();
		public IAsteriskCallManagerGUI AsteriskCallManagerGui { get; } = AsteriskCallManagerEngine.AsteriskCallManagerEngine.Instance.Container.Resolve<IAsteriskCallManagerGUI>();

		// this is for `Back` & `Leave` button
		public DelegateCommand CloseCommand { get; set; }

		// this is for `End`, `Refuse`, & `Cancel` button
		public DelegateCommand GoBackCommand { get; set; }

		/// <summary>
		/// A get-only command, so it can be assigned only inside this class.
		/// </summary>
		public DelegateParameterCommand<IAsteriskCall> RedialCallCommand { get; }

		public DelegateParameterCommand<IAsteriskCall> DeselectContactCommand { get; }
		
		public DelegateParameterCommand<IAsteriskCall> AnswerCallCommand { get; }
		
		public DelegateParameterCommand<IAsteriskCall> HangupCallCommand { get; }

		public DelegateParameterCommand<IAsteriskCall> OpenTransferCommand { get; }
		
		public DelegateParameterCommand<IAsteriskCall> OpenMergeCommand { get; }

		public DelegateParameterCommand<IAsteriskCall> KickCallCommand { get; }
		
		public DelegateParameterCommand<IAsteriskCall> MuteCallCommand { get; }
		
		public DelegateParameterCommand<IAsteriskCall> SendToVoicemailCallCommand { get; }
		
		/// <summary>
		/// This one has a public setter, so the owner can supply the handler.
		/// </summary>
		public DelegateParameterCommand<IAsteriskCall> RemoveFromCallHistoryCommand { get; set; }
		
		public TransferCallControlViewModel TransferCallControlViewModel { get; set; }

		public MergeCallControlViewModel MergeCallControlViewModel { get; set; }

		public CallerIdSelectionUserControlViewModel CallerIdSelectionUserControlViewModel { get; set;}

		public CallerIdInformationUserControlViewModel CallerIdInformationUserControlViewModel { get; set; }

		/// <summary>
		/// The call whose details are shown, set by the owner.
		/// </summary>
		public ICallViewModel SelectedCall { get; set; }

		public void AlwaysShowBackButton() {
			BackButtonVisibility = System.Windows.Visibility.Visible;
		}

		public void HideCloseButton() {
			// Hidden rather than Collapsed, so the button keeps its space and the layout does not
			// shift.
			CloseButtonVisibility = System.Windows.Visibility.Hidden;
		}

		/// <summary>
		/// No initializer, so this starts as Visible, the zero value of Visibility; the same holds
		/// for CloseButtonVisibility.
		/// </summary>
		public System.Windows.Visibility BackButtonVisibility { get; private set; }

		public System.Windows.Visibility CloseButtonVisibility { get; private set; }

		/// <summary>
		/// These panels start Hidden; their setters are private, so they can change only inside
		/// this class.
		/// </summary>
		public System.Windows.Visibility ActionButtonsVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		public System.Windows.Visibility MergeControlVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		public System.Windows.Visibility CallerIdSelectionUserControlVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		public System.Windows.Visibility TransferControlVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		public System.Windows.Visibility AddParticipantControlVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		public System.Windows.Visibility ClientDetailControlVisibility { get; private set; } = System.Windows.Visibility.Hidden;

		/// <summary>
		/// The setter is private and is never set in this class, so this keeps its default of
		/// false.
		/// </summary>
		public bool IsOnRoot { get; private set; }
		
		/// <summary>
		/// These have public setters and no initializer, so every one starts Visible until the
		/// owner hides the buttons that do not apply to the call.
		/// </summary>
		public System.Windows.Visibility AnswerButtonVisibility { get; set; }
		
		public System.Windows.Visibility TransferButtonVisibility { get; set; }
		
		public System.Windows.Visibility MuteButtonVisibility { get; set; }

		public System.Windows.Visibility EndButtonVisibility { get; set; }

		public System.Windows.Visibility LeaveButtonVisibility { get; set; }

		public System.Windows.Visibility KickButtonVisibility { get; set; }

		public System.Windows.Visibility RedialButtonVisibility { get; set; }

		public System.Windows.Visibility WrongContactVisibility { get; set; }

		public System.Windows.Visibility RemoveFromHistoryButtonVisibility { get; set; }

		public System.Windows.Visibility DeclineButtonVisibility { get; set; }

		public System.Windows.Visibility MergeButtonVisibility { get; set; }

		public System.Windows.Visibility CallerIdInformationUserControlVisibility { get; set; }

		/// <summary>
		/// A plain auto-property, so setting it raises no change notification by itself.
		/// </summary>
		public bool IsMuted { get; set; }
		
	}
}
