/*
 * Holds the Win32 appbar structures and message codes that AppBarWindow passes to SHAppBarMessage.
 * It also has helpers that read a window's monitor bounds or working area in device pixels through
 * Windows Forms Screen.
 */
using System;

namespace DockingWindow
{
    public class Utils
    {
        public class WindowMessaging
        {
            public struct RECT
            {
                /// <summary>
                /// right and bottom are computed as origin plus size, so they lie one past the last
                /// pixel of the area.
                /// </summary>
                public int left, top, right, bottom;
            }

            /// <summary>
            /// The field order is the layout the shell reads. Callers set cbSize to Marshal.SizeOf
            /// before each call.
            /// </summary>
            public struct APPBARDATA
            {
                public int cbSize;
                public IntPtr hWnd;
                public int uCallbackMessage;
                public int uEdge;
                public RECT rc;
                public IntPtr lParam;
            }

            /// <summary>
            /// Values 0 to 3 as the shell sends them in wParam of the appbar callback message.
            /// </summary>
            public enum AppBarNotify : int
            {
                ABN_STATECHANGE,
                ABN_POSCHANGED,
                ABN_FULLSCREENAPP,
                ABN_WINDOWARRANGE
            }

            /// <summary>
            /// The values count up from 0 in declaration order to match the shell's ABM_ codes, so
            /// reordering members changes the messages sent.
            /// </summary>
            public enum AppBarMsg : int
            {
                ABM_NEW,
                ABM_REMOVE,
                ABM_QUERYPOS,
                ABM_SETPOS,
                ABM_GETSTATE,
                ABM_GETTASKBARPOS,
                ABM_ACTIVATE,
                ABM_GETAUTOHIDEBAR,
                ABM_SETAUTOHIDEBAR,
                ABM_WINDOWPOSCHANGED,
                ABM_SETSTATE
            }

            /// <summary>
            /// The working area leaves out the taskbar and any docked bars, unlike GetMonitorRect,
            /// which uses the full bounds.
            /// </summary>
            public static RECT GetMonitorWorkingAreaRect(System.Windows.Window window)
            {
                System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(window).Handle);

                return new WindowMessaging.RECT()
                {
                    left = screen.WorkingArea.X,
                    top = screen.WorkingArea.Y,
                    right = screen.WorkingArea.X + screen.WorkingArea.Width,
                    bottom = screen.WorkingArea.Y + screen.WorkingArea.Height
                };
            }

            public static RECT GetMonitorRect(System.Windows.Forms.Screen monitor)
            {
                return new WindowMessaging.RECT()
                {
                    left = monitor.Bounds.X,
                    top = monitor.Bounds.Y,
                    right = monitor.Bounds.X + monitor.Bounds.Width,
                    bottom = monitor.Bounds.Y + monitor.Bounds.Height
                };
            }

            /// <summary>
            /// Converts WPF units to device pixels by truncation, so fractions are dropped.
            /// </summary>
            public static RECT GetRect(System.Windows.Window window)
            {
                // The scale factors are per axis, for example 1.25 at 120 DPI, so Top 10.5 becomes
                // 13 after truncating 13.125.
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(window);
                return new WindowMessaging.RECT()
                {
                    top = (int)(window.Top * dpi.DpiScaleY),
                    left = (int)(window.Left * dpi.DpiScaleX),
                    bottom = (int)((window.Top + window.ActualHeight) * dpi.DpiScaleY),
                    right = (int)((window.Left + window.ActualWidth) * dpi.DpiScaleX)
                };
            }
        }
    }
}
