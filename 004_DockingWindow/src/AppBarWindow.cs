/*
 * Turns a WPF window into a shell application bar that reserves a full-width band at the top or
 * bottom of its monitor, and can later return it to its earlier floating state. On first use, Dock
 * registers the window through SHAppBarMessage and saves its style, size limits, width and
 * position. It then asks the shell for a band as tall as the window and moves the window into it.
 * Undock goes through RestoreWindow, which releases the band and puts the saved values back. A
 * window procedure hook toggles docking from a title-bar double-click or an added system-menu
 * item, blocks moving while docked, and redocks after shell notifications, collapsed into one
 * call. Shell rectangles are in device pixels and WPF properties are in device-independent units,
 * so values are scaled by the monitor's DPI factor in both directions.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using static DockingWindow.Utils;

namespace DockingWindow
{
    /// <summary>
    /// Left to Bottom are 0 to 3, the same numbers as the shell's ABE_ edge codes, so Dock casts an
    /// Edge straight into APPBARDATA.uEdge. None is never sent, because Dock returns before
    /// building that data.
    /// </summary>
    public enum Edge
    {
        Left,
        Top,
        Right,
        Bottom,
        None
    }
    /// <summary>
    /// Window that can be docked to the Windows Shell
    /// </summary>
    public class AppBarWindow : Window
    {
        /// <summary>
        /// Command id of the added system-menu item. WndProc compares it with the raw WM_SYSCOMMAND
        /// wParam.
        /// </summary>
        private const int DockMenuId = 1000;
        /// <summary>
        /// These Original fields are saved on the first Dock while unregistered and put back by
        /// RestoreWindow. Later redocks leave them untouched, so the floating state survives
        /// repeated Dock calls.
        /// </summary>
        private WindowStyle OriginalWindowStyle;
        private ResizeMode OriginalResizeMode;
        private Size OriginalMinSize;
        private double OriginalWidth;
        private Size OriginalMaxSize;
        /// <summary>
        /// Outer window position in device pixels: Left and Top multiplied by the DPI factor at
        /// docking time.
        /// </summary>
        private Point OriginalPosition;
        /// <summary>
        /// True from ABM_NEW until RestoreWindow. It decides whether Dock registers and saves the
        /// floating state, and whether RestoreWindow does anything at all.
        /// </summary>
        private bool IsRegistered;
        /// <summary>
        /// Set once Loaded has run, so OnLocationChanged does not measure the nearest edge before
        /// the window is shown.
        /// </summary>
        private bool IsLoaded;

        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        private static extern uint SHAppBarMessage(int dwMessage, ref WindowMessaging.APPBARDATA pData);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string msg);

        /// <summary>
        /// Message the shell sends appbar notifications with, the ABN_ code in wParam; given to
        /// the shell by ABM_NEW.
        /// </summary>
        private readonly int AppBarCallbackMessage = RegisterWindowMessage("AppBarMessage");

        public Edge DockedEdge { get; private set; } = Edge.None;

        /// <summary>
        /// Collapses bursts of shell notifications into one redock.
        /// </summary>
        DebounceDispatcher WndProcDebouncer = new DebounceDispatcher();

        public AppBarWindow()
        {
            // SystemEvents is static and keeps a reference to this window through the handler,
            // which is why OnClosing removes it.
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            SourceInitialized += AppBarWindow_SourceInitialized;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Top or Bottom, whichever half of the working area holds the window's centre. It is the
        /// target edge when docking is toggled on.
        /// </summary>
        public Edge NearestVerticalEdge { get; private set; }

        private void AppBarWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Runs once the native handle exists, the first point where the hook and the system
            // menu can be reached.
            var windowInteroper = new WindowInteropHelper(this);
            var source = HwndSource.FromHwnd(windowInteroper.Handle);

            if (source == null)
            {
                return;
            }

            source.AddHook(WndProc);
            IntPtr systemMenu = NativeMethods.GetSystemMenu(windowInteroper.Handle, false);
            // A separator and the Dock item are inserted by position, then the item's text is set
            // to match DockedEdge.
            NativeMethods.InsertMenu(systemMenu, 5, NativeMethods.MfByposition | NativeMethods.MfSeparator, UIntPtr.Zero, string.Empty);
            NativeMethods.InsertMenu(systemMenu, NativeMethods.DockMenuPosition, NativeMethods.MfByposition, (UIntPtr)DockMenuId, "Dock");
            ModifyDockMenuNames();
        }

        /// <summary>
        /// Uses the saved floating width, not the docked full width. Example: a working area at
        /// Left 1920, Top 0, 1920 by 1040, with a window 400 wide and 200 high, gives Top 420 and
        /// Left 2680.
        /// </summary>
        private void SetCenterScreen()
        {
            Rect monitorWorkingAreaRectDpiAware = GetMonitorWorkingAreaRectDpiAware(this);

            double screenHeight = monitorWorkingAreaRectDpiAware.Height;
            double screenWidth = monitorWorkingAreaRectDpiAware.Width;
            double windowHeight = Height;
            double windowWidth = OriginalWidth;

            Width = OriginalWidth;
            // The working area Top and Left are added so the window is centred on the monitor's area.
            Top = (screenHeight / 2) - (windowHeight / 2) + monitorWorkingAreaRectDpiAware.Top;
            Left = (screenWidth / 2) - (windowWidth / 2) + monitorWorkingAreaRectDpiAware.Left;
        }

        private void ModifyDockMenuNames()
        {
            var windowInteroper = new WindowInteropHelper(this);
            IntPtr systemMenu = NativeMethods.GetSystemMenu(windowInteroper.Handle, false);
            // Rewrites the text of the item at DockMenuPosition, keeping id DockMenuId, so the
            // menu reads Undock while docked and Dock otherwise.
            NativeMethods.ModifyMenu(systemMenu,
               NativeMethods.DockMenuPosition,
               NativeMethods.MfByposition | NativeMethods.MfString,
               (UIntPtr)DockMenuId,
               DockedEdge == Edge.None ? "Dock" : "Undock");
        }

        private bool IsOnScreen(Rect windowRect)
        {
            // Any overlap with the working area counts as on screen.
            return windowRect.IntersectsWith(GetMonitorWorkingAreaRectDpiAware(this));
        }

        /// <summary>
        /// Example: a working area from Top 0 to Bottom 1040, with the window top at 600 and Height
        /// 200, gives a centre of 700. That is past the midpoint 520, so the result is Bottom.
        /// </summary>
        private Edge FindNearestVerticalEdge()
        {
            Rect monitorWorkingAreaRectDpiAware = GetMonitorWorkingAreaRectDpiAware(this);
            // PointToScreen returns device pixels, so y is multiplied by the inverse DPI factor
            // before it is compared with the working area in WPF units.
            Point windowPosition = PointToScreen(new Point(0, 0));
            var dpi = 96.0 / (CalculateDpiFactor(this) * 96.0);

            double windowCenter = Math.Abs(windowPosition.Y * dpi - monitorWorkingAreaRectDpiAware.Top) + Height / 2;
            double screenCenter = (monitorWorkingAreaRectDpiAware.Bottom - monitorWorkingAreaRectDpiAware.Top) / 2;

            if (windowCenter > screenCenter)
                return Edge.Bottom;
            else
                return Edge.Top;
        }

        /// <summary>
        /// Converts the working area from device pixels to WPF units by dividing by the DPI factor.
        /// At factor 1.5, a 2880 by 1560 area becomes 1920 by 1040.
        /// </summary>
        private Rect GetMonitorWorkingAreaRectDpiAware(Window window)
        {
            var dpi = 96.0 / (CalculateDpiFactor(window) * 96.0);
            var rect = WindowMessaging.GetMonitorWorkingAreaRect(window);

            return new Rect(rect.left * dpi,
                rect.top * dpi,
                (rect.right - rect.left) * dpi,
                (rect.bottom - rect.top) * dpi);
        }

        private void RestoreWindow()
        {
            // Only a window registered by Dock has a band to release and saved values to restore.
            // Otherwise nothing happens and no event is raised.
            if (IsRegistered)
            {
                IsRegistered = false;
                DeAllocateDockSpace();
                MinWidth = OriginalMinSize.Width;
                MinHeight = OriginalMinSize.Height;
                MaxWidth = OriginalMaxSize.Width;
                MaxHeight = OriginalMaxSize.Height;
                WindowStyle = OriginalWindowStyle;
                ResizeMode = OriginalResizeMode;

                var dpi = 96.0 / (CalculateDpiFactor(this) * 96.0);
                // OriginalPosition, the outer window position, is kept in device pixels, so it is
                // scaled back to WPF units here.
                var originalWindowRect = new Rect(OriginalPosition.X * dpi, OriginalPosition.Y * dpi, OriginalWidth, Height);

                // If window was placed outside of screen, center it
                if (!IsOnScreen(originalWindowRect))
                {
                    SetCenterScreen();
                }
                else
                {
                    Top = originalWindowRect.Y;
                    Left = originalWindowRect.X;
                    // Only the width changed while docked. Height was never altered, so it needs
                    // no restoring.
                    Width = OriginalWidth;
                }

                ModifyDockMenuNames();
                // DockedEdge is None here, set by Dock or DeAllocateDockSpace, so listeners see
                // the undocked state.
                RaiseEvent(new ChangedEdgeArgs(OnDockEdgeChangedEvent, DockedEdge));
            }
        }

        /// <summary>
        /// Restore window to its original size and position ("undock")
        /// </summary>
        public void Undock()
        {
            Dock(Edge.None);
        }

        /// <summary>
        /// Dock the window to the edge of the screen
        /// </summary>
        /// <param name="edge">Edge of window to dock</param>
        public void Dock(Edge edge)
        {
            // The edge is stored first, so RestoreWindow, the menu text and the raised event all
            // see the new value.
            DockedEdge = edge;

            if (edge == Edge.None)
            {
                RestoreWindow();
                return;
            }

            var windowInteropHelper = new WindowInteropHelper(this);

            var appbarData = new WindowMessaging.APPBARDATA();
            appbarData.cbSize = Marshal.SizeOf(appbarData);
            appbarData.hWnd = windowInteropHelper.Handle;
            appbarData.uEdge = (int)edge;

            // First dock only: registers with the shell, handing it the callback message, and
            // saves the floating state before the style is changed below.
            if (!IsRegistered)
            {
                appbarData.uCallbackMessage = AppBarCallbackMessage;
                SHAppBarMessage((int)WindowMessaging.AppBarMsg.ABM_NEW, ref appbarData);
                OriginalWindowStyle = WindowStyle;
                OriginalResizeMode = ResizeMode;
                // Stored in device pixels, so RestoreWindow can convert it back with the DPI
                // factor current at that time.
                OriginalPosition = new Point(Left * CalculateDpiFactor(this), Top * CalculateDpiFactor(this));
                WindowStyle = WindowStyle.None;
                ResizeMode = ResizeMode.NoResize;
                OriginalMaxSize = new Size(MaxWidth, MaxHeight);
                OriginalMinSize = new Size(MinWidth, MinHeight);
                OriginalWidth = Width;
                IsRegistered = true;
            }

            appbarData.rc = FindDockingPosition(this, edge);

            // ABM_SETPOS reserves the band. The shell may adjust appbarData.rc, and the window is
            // then placed from the rectangle it returns.
            SHAppBarMessage((int)WindowMessaging.AppBarMsg.ABM_SETPOS, ref appbarData);

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // The limits are cleared so the window can take the band's full width.
            MinWidth = 0;
            MinHeight = 0;
            MaxHeight = Double.PositiveInfinity;
            MaxWidth = Double.PositiveInfinity;

            // Example: at factor 1.25, a band from left 0 to right 2400 gives Width 1920. Height
            // is kept, because the band was sized from it.
            var dpi = 96.0 / (CalculateDpiFactor(this) * 96.0);
            Width = (appbarData.rc.right - appbarData.rc.left) * dpi;
            Top = (appbarData.rc.top * dpi);
            Left = (appbarData.rc.left * dpi);

            ModifyDockMenuNames();
            RaiseEvent(new ChangedEdgeArgs(OnDockEdgeChangedEvent, DockedEdge));
        }

        /// <summary>
        /// Device pixels per WPF unit along x, for example 1.5 at 144 DPI. If any step throws, such
        /// as when the window has no presentation source yet, 1 is returned.
        /// </summary>
        private static double CalculateDpiFactor(Window window)
        {
            try
            {
                var presentationSource = PresentationSource.FromVisual(window);
                var compositionTarget = presentationSource.CompositionTarget;
                Matrix m = compositionTarget.TransformToDevice;
                return m.M11;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Builds the device-pixel band for Dock. ABM_QUERYPOS first lets the shell trim the full
        /// monitor bounds to space not held by the taskbar or other appbars. A band of the window's
        /// height is then cut from the top or bottom of that rectangle.
        /// </summary>
        private static WindowMessaging.RECT FindDockingPosition(Window window, Edge edge)
        {
            var appbarData = new WindowMessaging.APPBARDATA();
            appbarData.cbSize = Marshal.SizeOf(appbarData);
            appbarData.hWnd = new WindowInteropHelper(window).Handle;
            appbarData.uEdge = (int)edge;
            System.Windows.Forms.Screen s = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            appbarData.rc = WindowMessaging.GetMonitorRect(s);
            SHAppBarMessage((int)WindowMessaging.AppBarMsg.ABM_QUERYPOS, ref appbarData);

            WindowMessaging.RECT rect = new WindowMessaging.RECT();
            var dpi = CalculateDpiFactor(window);
            // Example: Height 60 at factor 1.25 gives 75 pixels. For Bottom, with a trimmed bottom
            // of 1040, the band runs from 965 to 1040.
            var docPanelMaxSize = (int)Math.Floor(window.Height * dpi);

            // Only Top and Bottom set the rectangle; any other edge returns it zeroed.
            switch (appbarData.uEdge)
            {
                case (int)Edge.Top:
                    rect.top = appbarData.rc.top;
                    rect.bottom = appbarData.rc.top + docPanelMaxSize;
                    rect.left = appbarData.rc.left;
                    rect.right = appbarData.rc.right;
                    break;
                case (int)Edge.Bottom:
                    rect.top = appbarData.rc.bottom - docPanelMaxSize;
                    rect.bottom = appbarData.rc.bottom;
                    rect.left = appbarData.rc.left;
                    rect.right = appbarData.rc.right;
                    break;
            }

            return rect;
        }

        /// <summary>
        /// Runs once: it sets the starting nearest edge, hooks WndProc, marks the window loaded and
        /// unsubscribes itself.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            NearestVerticalEdge = FindNearestVerticalEdge();
            var windowInteropHelper = new WindowInteropHelper(this);
            var source = HwndSource.FromHwnd(windowInteropHelper.Handle);
            source.AddHook(WndProc);
            IsLoaded = true;
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// Every path returns zero. handled is set only where default processing must be skipped.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // These notifications arrive only after ABM_NEW gave the shell this message id, and
            // they are ignored while undocked.
            if (DockedEdge != Edge.None && msg == AppBarCallbackMessage) // Message processing for a docked window
            {
                // Use debounce so the message is handled correctly
                switch (wParam.ToInt32())
                {
                    case (int)WindowMessaging.AppBarNotify.ABN_FULLSCREENAPP:
                    case (int)WindowMessaging.AppBarNotify.ABN_POSCHANGED:
                    case (int)WindowMessaging.AppBarNotify.ABN_STATECHANGE:
                    case (int)WindowMessaging.AppBarNotify.ABN_WINDOWARRANGE:
                        // Each notification restarts a 100 ms timer, so a burst ends in a single
                        // Dock with the current edge, which queries and sets the band again.
                        WndProcDebouncer.Debounce(100, (p) =>
                        {
                            Dock(DockedEdge);
                        });
                        break;
                }

            }

            switch (msg)
            {
                // A title-bar double-click toggles docking instead of the default maximize or
                // restore.
                case 0xA3: // WM_NCLBUTTONDBLCLK
                    Dock(DockedEdge == Edge.None ? NearestVerticalEdge : Edge.None);
                    handled = true;
                    break;
                case 0x112: // WM_SYSCOMMAND
                    // The system uses the low four bits of a system command, so they are masked
                    // off before testing SC_ values. The Dock item's id is compared unmasked.
                    int command = wParam.ToInt32() & 0xfff0;

                    if (DockMenuId == wParam.ToInt32())
                    {
                        Dock(DockedEdge == Edge.None ? NearestVerticalEdge : Edge.None);
                        handled = true;
                        break;
                    }

                    // SC_MOVE: a docked window stays in place
                    if (command == 0xF010 && DockedEdge != Edge.None)
                    {
                        handled = true;
                    }
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The band was computed from the old monitor layout, so a docked window is undocked when
        /// display settings change.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            if (DockedEdge != Edge.None)
            {
                Undock();
            }
        }

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int value);
        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// While floating, each move updates the edge a later toggle will dock to. A docked window
        /// keeps the edge it had.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            if (DockedEdge == Edge.None && IsLoaded)
            {
                NearestVerticalEdge = FindNearestVerticalEdge();
            }

            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Bubbling routed event raised by Dock and RestoreWindow with ChangedEdgeArgs. Handlers
        /// receive it as a RoutedEventHandler and read Edge after casting.
        /// </summary>
        public static readonly RoutedEvent OnDockEdgeChangedEvent =
            EventManager.RegisterRoutedEvent("DockEdgeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AppBarWindow));

        public event RoutedEventHandler OnDockEdgeChanged
        {
            add { AddHandler(OnDockEdgeChangedEvent, value); }
            remove { RemoveHandler(OnDockEdgeChangedEvent, value); }
        }

        /// <summary>
        /// Also clears DockedEdge, so the window counts as undocked once the shell has dropped it.
        /// </summary>
        private void DeAllocateDockSpace()
        {
            DockedEdge = Edge.None;
            WindowMessaging.APPBARDATA appbarData = new WindowMessaging.APPBARDATA();
            appbarData.cbSize = Marshal.SizeOf(appbarData);
            appbarData.hWnd = new WindowInteropHelper(this).Handle;
            appbarData.rc = new WindowMessaging.RECT();
            // Set the dock position to 0 to undock it properly / effectively
            SHAppBarMessage((int)WindowMessaging.AppBarMsg.ABM_SETPOS, ref appbarData);
            // Then remove the dock / all registration of it while freeing space
            SHAppBarMessage((int)WindowMessaging.AppBarMsg.ABM_REMOVE, ref appbarData);
        }

        /// <summary>
        /// Releases the band on every close, docked or not, and removes the static display-settings
        /// handler.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            SourceInitialized -= AppBarWindow_SourceInitialized;
            Loaded -= OnLoaded;

            DeAllocateDockSpace();

            base.OnClosing(e);

            GC.SuppressFinalize(this);
        }
    }
}
