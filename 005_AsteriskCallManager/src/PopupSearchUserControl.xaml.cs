using AsteriskCallManagerPluginAPI;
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

        /// <summary>
        /// Sequential layout matches the native RECT field order of left, top, right, bottom, so
        /// the struct can be passed to Win32 calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left, Top, Right, Bottom; }
    }

    public partial class PopupSearchUserControl : UserControl
    {
    }

    public class PopupSearchUserControlViewModel : ObservableObject
    {
        /// <summary>
        /// In the past, PopupSearchUserControl.xaml ran this method as an event on the textbox. innefficiently.
        /// This method contains the functionality of the event or is called by the enter key pressed (and the textbox gets it's text after pressing, meaning vajue does not match searchtext).
        /// </summary>
        private async void Thing()
        {

            // A null or empty SearchText becomes "". Otherwise surrounding whitespace is trimmed.
            var text = !String.IsNullOrEmpty(SearchText) ? SearchText.Trim() : "";
            IsSearching = true;
            // Results are cleared before the search starts, so the previous hits vanish even if
            // the search fails.
            Results.Clear();

            try
            {
                // At most 3 items are taken from the composed source, with a 100000 ms limit,
                // which is 100 seconds. The token passed is new and never cancelled.
                await foreach (var option in PluginManager.PluginComposedSearchSource.Take(3).Timeout(TimeSpan.FromMilliseconds(100000)).WithCancellation(new CancellationToken()))
                {
                    // Items that are not IContactControlViewModel are silently skipped.
                    if (option is IContactControlViewModel contact)
                    {
                        Results.Add(contact);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex);
                MessageBox.Show(ex.Message);
                return;
            }
        }

        #region Fields

        /// <summary>
        /// A public field with the same meaning as IsPopupOpen. It is not read anywhere in this
        /// class.
        /// </summary>
        public bool _isPopupOpen = false;

        #endregion Fields

        #region Properties

        public AsteriskCallManager.PluginManager.IPluginManager PluginManager { get; set; }

        public AsteriskCallManagerPluginAPI.IAMIClient AMIClient { get; set; }

        /// <summary>
        /// Command fired when a number is selected from the result popup list
        /// </summary>
        public Commands.DelegateParameterCommand<string> NumberSelectedCommand { get; set; } = new((s) =>
        {
            // The selected number is broadcast as a plain string message.
            MessengerInstance.Send(s);
        });

        /// <summary>
        /// Clearing broadcasts an empty string on the same string channel as a selected number.
        /// </summary>
        public AsteriskCallManagerPluginAPI.Commands.DelegateCommand ClearCommand { get; set; } = new(() => MessengerInstance.Send(""));

        public ObservableCollection<IContactControlViewModel> Results { get; } = new();

        public SearchSourceOptionsUserControlViewModel SearchSourceOptionsUserControlViewModel { get; } = new();

        #endregion Properties

        #region Events

        public void ContextMenu_ContextMenuOpening(object sender,
ContextMenuEventArgs e)
        {
        }

        #endregion Events

        #region Properties

        public bool IsSearching { get; set; }
        public bool IsContextMenuOpen { get; set; }
        public string SearchText { get; set; }
        public double PopupHorizontalOffset { get; set; }

        /// <summary>
        /// Text to be displayed in the search box as a watermark when it's empty and unfocused
        /// </summary>
        public string SearchHint { get; set; }

        /// <summary>
        /// Sets the Popup's IsOpen property (which is xaml bound)
        /// </summary>
        public bool IsPopupOpen { get; set; } = false;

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
                Thing();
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
