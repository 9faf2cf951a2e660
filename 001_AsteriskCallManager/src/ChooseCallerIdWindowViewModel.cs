/*
 * Places a call to PhoneNumberToCall through the AMI client's CallWithPrimaryPhoneAsync, using
 * either the default caller ID or one chosen from the plugin manager's outbound caller-ID numbers.
 * Both commands await the call, raise an error notification when it returns false, and then close
 * the window. PhoneNumberToCall must be set before a command runs; otherwise no call is attempted
 * and the window just closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManager.PluginManager;
using AsteriskCallManager.Commands;

namespace AsteriskCallManager
{
    public class ChooseCallerIdWindowViewModel : ObservableObject
    {
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public IAMIClient AMIClient { get; set; }
        public IPluginManager PluginManager { get; set; }
        public Window Window { get; set; }
        public ObservableCollection<OutboundCallerIdNumberGroup> OutboundCallerIdNumberGroups { get; set; } = new ObservableCollection<OutboundCallerIdNumberGroup>();
        public ObservableCollection<OutboundCallerIdNumber> OutboundCallerIdNumbers { get; set; } = new ObservableCollection<OutboundCallerIdNumber>();
        public DelegateParameterCommand<Window> UseDefaultCallerIdCommand { get; private set; }
        public DelegateParameterCommand<string> UseSelectedCallerIdCommand { get; private set; }


        public ChooseCallerIdWindowViewModel(IAMIClient amiClient, IPluginManager pluginManager, INotificationManager notificationManager)
        {
            AMIClient = amiClient;
            PluginManager = pluginManager;

            // Replaces the empty collection from the initializer with the plugin manager's own
            // collection instance. The list bound here is that same object, not a copy.
            OutboundCallerIdNumbers = PluginManager.OutboundCallerIdNumbers;

            // With a null window parameter this command does nothing at all, not even a call.
            // Otherwise the window is closed only after the awaited call finishes.
            UseDefaultCallerIdCommand = new DelegateParameterCommand<Window>(async (_window) =>
            {
                if (_window != null)
                {
                    if (PhoneNumberToCall != null)
                    {
                        if (await AMIClient.CallWithPrimaryPhoneAsync(PhoneNumberToCall) == false)
                        {
                            MakeCallFailedNotification();
                        }
                    }
                    _window.Close();
                }
            });

            // Unlike the default command, this one closes the Window property rather than a
            // parameter, so Window must be assigned for the dialog to close. A null caller ID
            // skips the call but still closes the window.
            UseSelectedCallerIdCommand = new DelegateParameterCommand<string>( async (outboundCallerId) =>
            {
                if (PhoneNumberToCall != null &&  outboundCallerId != null)
                {
                    if (await AMIClient.CallWithPrimaryPhoneAsync(PhoneNumberToCall, true, CancellationToken.None, "from-internal", outboundCallerId) == false)
                    {
                        MakeCallFailedNotification();
                    }
                }
                Window?.Close();
            });

            // This local function captures notificationManager. The close callback captures this
            // particular notification, so dismissing it cancels exactly that one. DataContext is
            // set before ShowAsync, whose task is not awaited.
            void MakeCallFailedNotification()
            {
                var view = new DismissableNotification();
                var notification = notificationManager.CreateNotification(view);

                void close()
                {
                    notificationManager.Cancel(notification);
                }

                var viewModel = new DismissableNotificationViewModel(close)
                {
                    Text = "Call failed. Please try again later.",
                    Type = DismissableNotificationType.Error
                };

                view.DataContext = viewModel;

                notificationManager.ShowAsync(notification);
            }
        }

        private string _phoneNumberToCall;
        public string PhoneNumberToCall
        {
            get { return _phoneNumberToCall; }
            set { SetField(ref _phoneNumberToCall, value); }
        }
    }
}
