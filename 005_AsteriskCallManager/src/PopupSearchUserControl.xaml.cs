using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.SearchResults;
using System;
using System.Buffers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static System.Windows.Forms.AxHost;

namespace AsteriskCallManager
{
    /// <summary>
    /// A primitive Popup class that use SetWindowsPosition API to keep popup on top
    /// </summary>

    public partial class NonTopmostPopup : System.Windows.Controls.Primitives.Popup
    {

        /// <summary>
        /// Defaults to false. Changes go through OnIsTopmostChanged.
        /// </summary>
        public static readonly DependencyProperty IsTopmostProperty =
            DependencyProperty.Register("IsTopmost", typeof(bool), typeof(NonTopmostPopup),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsTopmostChanged)));
        public bool IsTopmost
        {
            get { return (bool)GetValue(IsTopmostProperty); }
            set { SetValue(IsTopmostProperty, value); }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);

            // The z-order is reapplied every time the popup opens, after the base class has
            // created its window.
            ResetPopupZOrderPosition(IsTopmost);
        }

        private static void OnIsTopmostChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((NonTopmostPopup)obj).ResetPopupZOrderPosition((bool)e.NewValue);
        }

        /// <summary>
        /// Puts the popup's own window above all windows (topmost) or only above the normal ones,
        /// so a non-topmost popup no longer floats over other applications.
        /// </summary>
        private void ResetPopupZOrderPosition(bool isTopmost)
        {
            // The popup has a window only while it is open.
            if (Child == null || PresentationSource.FromVisual(Child) is not HwndSource hwndSource)
                return;

            SetWindowPos(hwndSource.Handle, isTopmost ? HWND_TOPMOST : HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
        }

        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOACTIVATE = 0x0010;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        /// <summary>
        /// Sequential layout matches the native RECT field order of left, top, right, bottom, so
        /// the struct can be passed to Win32 calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left, Top, Right, Bottom; }
    }

    public partial class PopupSearchUserControl : UserControl
    {
        public PopupSearchUserControl()
        {
            InitializeComponent();
        }

        private void SearchTxtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as PopupSearchUserControlViewModel)?.SearchTxtBox_PreviewKeyDown(sender, e);
        }

        private void SearchBoxPopup_Opened(object sender, EventArgs e)
        {
            SearchTxtBox.Focus();
        }
    }

    public class PopupSearchUserControlViewModel : ObservableObject
    {
        private CancellationTokenSource _searchCts;
        private bool _isSearching;
        private string _searchText;

        public PopupSearchUserControlViewModel(AsteriskCallManager.PluginManager.IPluginManager pluginManager, IAMIClient amiClient)
        {
            PluginManager = pluginManager;
            AMIClient = amiClient;
            SearchSourceOptionsUserControlViewModel = new(pluginManager);
            // A changed choice of sources searches the current text again.
            SearchSourceOptionsUserControlViewModel.SelectionChangedEvent += Search;

            // The number is dialled through the program's call command, which every window
            // handles; the popup then closes.
            NumberSelectedCommand = new((s) =>
            {
                App.CallCommand.Execute(s, Application.Current.MainWindow);
                IsPopupOpen = false;
            });

            ClearCommand = new(() => SearchText = string.Empty);
        }

        /// <summary>
        /// In the past, PopupSearchUserControl.xaml ran this method as an event on the textbox. innefficiently.
        /// This method contains the functionality of the event or is called by the enter key pressed (and the textbox gets it's text after pressing, meaning vajue does not match searchtext).
        /// </summary>
        private async void Search()
        {

            // A null or empty SearchText becomes "". Otherwise surrounding whitespace is trimmed.
            var text = !String.IsNullOrEmpty(SearchText) ? SearchText.Trim() : "";
            // Each search cancels the one before it, so only the newest text fills Results.
            _searchCts?.Cancel();
            var cts = _searchCts = new CancellationTokenSource();
            IsSearching = text.Length > 0;
            // Results are cleared before the search starts, so the previous hits vanish even if
            // the search fails.
            Results.Clear();

            try
            {
                // Contacts become ContactUserControlViewModel and numbers
                // QuickDialContactUserControlViewModel, each kept in order of Score, highest first.
                await foreach (var result in PluginManager.SearchContacts(text, cts.Token))
                {
                    if (cts.IsCancellationRequested)
                        break;
                    IContactControlViewModel contact = result switch
                    {
                        PersonSearchResult person => new ContactUserControlViewModel(person),
                        NumberSearchResult number => new QuickDialContactUserControlViewModel { Number = number.Number },
                        _ => null
                    };
                    if (contact == null)
                        continue;
                    contact.NumberSelectedCommand = NumberSelectedCommand;
                    Results.Insert(Results.TakeWhile(o => o.Score >= contact.Score).Count(), contact);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (cts == _searchCts)
                IsSearching = false;
        }

        #region Fields

        /// <summary>
        /// The backing field of IsPopupOpen.
        /// </summary>
        public bool _isPopupOpen = false;

        #endregion Fields

        #region Properties

        public AsteriskCallManager.PluginManager.IPluginManager PluginManager { get; set; }

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }

        /// <summary>
        /// Command fired when a number is selected from the result popup list
        /// </summary>
        public Commands.DelegateParameterCommand<string> NumberSelectedCommand { get; set; }

        /// <summary>
        /// Clearing empties the search text, which also empties the results.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand ClearCommand { get; set; }

        public ObservableCollection<IContactControlViewModel> Results { get; } = new();

        public SearchSourceOptionsUserControlViewModel SearchSourceOptionsUserControlViewModel { get; }

        #endregion Properties

        #region Events

        public void ContextMenu_ContextMenuOpening(object sender,
ContextMenuEventArgs e)
        {
        }

        #endregion Events

        #region Properties

        public bool IsSearching { get => _isSearching; set => SetField(ref _isSearching, value); }
        public bool IsContextMenuOpen { get; set; }

        /// <summary>
        /// Typing searches: each change starts a new search, and the plug-in manager waits half a
        /// second before it asks the plug-ins.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetField(ref _searchText, value);
                Search();
            }
        }
        public double PopupHorizontalOffset { get; set; }

        /// <summary>
        /// Text to be displayed in the search box as a watermark when it's empty and unfocused
        /// </summary>
        public string SearchHint { get; set; }

        /// <summary>
        /// Sets the Popup's IsOpen property (which is xaml bound)
        /// </summary>
        public bool IsPopupOpen { get => _isPopupOpen; set => SetField(ref _isPopupOpen, value); }

        #endregion Properties

        #region Methods

        public void OnPopupClosed(object sender, EventArgs e)
        {
        }

        public void LayoutUpdated(object sender, EventArgs e)
        {
        }

        public void SearchTxtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // This assumes the exact visual nesting TextBox → Grid → Popup → PlacementTarget →
                // Popup. Any other layout throws a NullReferenceException at one of the casts.
                var popup = ((((sender as System.Windows.Controls.TextBox).Parent as System.Windows.Controls.Grid).Parent as System.Windows.Controls.Primitives.Popup).PlacementTarget as System.Windows.FrameworkElement).Parent as System.Windows.Controls.Primitives.Popup;
                popup.IsOpen = false;

                // Marking Escape as handled stops it from reaching parent handlers after the popup
                // closes.
                e.Handled = true;
            }
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                // The key is marked handled before the search runs, so Enter never reaches the
                // TextBox itself.
                e.Handled = true;
                Search();
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// A rectangle in double coordinates with both edge values and position/size values. These are
    /// set independently and are not kept consistent.
    /// </summary>
    internal class Region
    {
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public static Region GetRegion(FrameworkElement e)
        {
            return null;
        }

        public static Region GetMouseRegion(Window window)
        {
            return null;
        }

        public Region Intersect(Region region)
        {
            return null;
        }

        public Region Union(Region region)
        {
            return null;
        }

        public bool Contains(Region region)
        {
            return false;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    public class ScrollViewerBehavior
    {
        public static readonly DependencyProperty AutoScrollToTopProperty =
                DependencyProperty.RegisterAttached("AutoScrollToTop", typeof(bool), typeof(ScrollViewerBehavior), new UIPropertyMetadata(false,
                (s, e) =>
                {
                }));

        public static bool GetAutoScrollToTop(DependencyObject obj)
        {
            // A null object reads as false instead of throwing.
            return obj != null && (bool)obj.GetValue(AutoScrollToTopProperty);
        }

        public static void SetAutoScrollToTop(DependencyObject obj, bool value)
        {
            // Setting the value on a null object does nothing.
            obj?.SetValue(AutoScrollToTopProperty, value);
        }
    }
}
