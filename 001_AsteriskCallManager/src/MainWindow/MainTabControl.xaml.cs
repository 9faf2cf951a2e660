using AsteriskCallManager.Events;
using AsteriskCallManagerPluginAPI;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    /// <summary>
    /// The active calls and call history tabs with the selected call's detail; the view model is
    /// MainTabControlViewModel.
    /// </summary>
    public partial class MainTabControl : UserControl
    {
        public MainTabControl()
        {
            InitializeComponent();

            // The call entries' CallSelected events bubble up to the tabs; participants listed in
            // the conference detail report theirs from there (in the active calls tab a
            // participant's choice arrives through its ConfCallControl).
            var callSelected = new RoutedEventHandler(CallSelected);
            CallTabControl.AddHandler(CallControl.CallSelectedEvent, callSelected);
            CallTabControl.AddHandler(ConfCallControl.CallSelectedEvent, callSelected);
            CallTabControl.AddHandler(CallHistoryControl.CallSelectedEvent, callSelected);
            CallTabControl.AddHandler(CallHistoryConferenceControl.CallSelectedEvent, callSelected);
            ConferenceCallDetail.AddHandler(ConfCallerControl.CallSelectedEvent, callSelected);
        }

        private MainTabControlViewModel ViewModel => DataContext as MainTabControlViewModel;

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.Loaded();
        }

        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.Unloaded();
        }

        private void CallTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs; only a change of
            // tab is passed on.
            if (e.OriginalSource == sender)
            {
                ViewModel?.CallTabControl_SelectionChanged(sender, e);
            }
        }

        private void CallSelected(object sender, RoutedEventArgs e)
        {
            ViewModel?.HandleCallSelected(sender, (SelectedCallEventArgs)e);
        }
    }

    /// <summary>
    /// Shows a conference history entry with CallHistoryConferenceControl and any other entry
    /// with CallHistoryControl.
    /// </summary>
    public class CallHistoryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CallTemplate { get; set; }

        public DataTemplate ConferenceTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return (item as ICallViewModel)?.Call is IConferenceCall ? ConferenceTemplate : CallTemplate;
        }
    }
}
