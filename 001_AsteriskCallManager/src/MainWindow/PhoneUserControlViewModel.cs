/*
 * Gives one phone tile three commands: connect, open an edit dialog, and delete after a yes/no
 * prompt. Phone must be set before any command runs or is queried, since the commands read it. The
 * edit and delete conditions also read phoneManager.PreventAdding. The connect condition follows
 * the AMI client's state and is re-evaluated whenever the client raises PropertyChanged.
 */
using System.Windows;
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Commands;
using Unity;
using Unity.Resolution;

namespace AsteriskCallManager.MainWindow
{
    /// <summary>
    /// One phone in the phone selector: connect to it, edit it or delete it.
    /// </summary>
    public class PhoneUserControlViewModel : ObservableObject
    {
        private Phone _phone;

        public PhoneUserControlViewModel(IAMIClient amiClient, IPhoneManager phoneManager, IWindowManager windowManager, IUnityContainer container)
        {
            // Enabled only while the client is neither connected nor connecting, so a second
            // connect can't start during an attempt.
            ConnectCommand = new DelegateCommand(() => !amiClient.IsConnected && !amiClient.IsConnecting, async () =>
            {
                var result = await amiClient.ConnectAsync(Phone);
                // A failed result is shown in a message box rather than thrown.
                if (result.HasError)
                    CallManagerMessageBoxWindow.Show(result.Message, "Connection error");
            });
            // The parameter only sets the dialog's owner; a null parameter leaves the dialog
            // unowned.
            EditCommand = new DelegateParameterCommand<DependencyObject>(_ => Phone.IsEditable && !phoneManager.PreventAdding, dependencyObject =>
            {
                var window = windowManager.CreateWindow<AddEditPhoneWindow>();
                if (dependencyObject != null)
                    window.Owner = Window.GetWindow(dependencyObject);
                // DependencyOverride makes the container pass this tile's Phone to the edit view
                // model's constructor.
                window.DataContext = container.Resolve<AddEditPhoneWindowViewModel>(new DependencyOverride<Phone>(Phone));
                window.ShowDialog();
            });
            DeleteCommand = new DelegateCommand(() => Phone.IsEditable && !phoneManager.PreventAdding, async () =>
            {
                if (CallManagerMessageBoxWindow.Show($"Delete the phone {Phone.Name}?", "Delete phone", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    return;
                phoneManager.Phones.Remove(Phone);
                await phoneManager.SaveToDiskAsync();
            });
            // Dispatcher.Invoke raises CanExecuteChanged on the UI thread, whatever thread the
            // client raises PropertyChanged on. With no current Application, nothing is raised.
            amiClient.PropertyChanged += (s, e) => Application.Current?.Dispatcher.Invoke(ConnectCommand.RaiseCanExecuteChanged);
        }

        public Phone Phone { get => _phone; set => SetField(ref _phone, value); }

        public DelegateCommand ConnectCommand { get; }

        public DelegateParameterCommand<DependencyObject> EditCommand { get; }

        public DelegateCommand DeleteCommand { get; }
    }
}
