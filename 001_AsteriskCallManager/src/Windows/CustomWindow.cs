using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AsteriskCallManager.Windows
{
    /// <summary>
    /// Specifies the form a window should take.
    /// </summary>
    public class CustomWindow : Window
    {
        #region Interop-Structures

        /// <summary>
        /// Represents a Win32 point.
        /// </summary>
        public struct POINT
        {
            /// <summary>
            /// The X-coordinate of a point.
            /// </summary>
            public int x;

            /// <summary>
            /// The Y-coordinate of a point.
            /// </summary>
            public int y;

            /// <summary>
            /// Creates a new instance of the POINT struct.
            /// </summary>
            /// <param name="x">The initial X-coordinate of the struct.</param>
            /// <param name="y">The initial Y-coordinate of the struct.</param>
            public POINT(int x, int y)
            {
                // The compiler rejects a struct constructor that leaves a field unassigned, so
                // both coordinates must be set here.
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Represents a Win32 rectangle.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
            Justification = "Equality not used @ present.")]
        public readonly struct RECT
        {
            /// <summary>
            /// All four coordinates are zero, so IsEmpty is true for it because left is not less
            /// than right.
            /// </summary>
            public static readonly RECT Empty = new RECT();

            /// <summary>
            /// The x-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public readonly int left;

            /// <summary>
            /// The y-coordinate of the upper-left corner of the rectangle.
            /// </summary>
            public readonly int top;

            /// <summary>
            /// The x-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public readonly int right;

            /// <summary>
            /// The y-coordinate of the lower-right corner of the rectangle.
            /// </summary>
            public readonly int bottom;

            /// <summary>
            /// Nothing orders the edges, so this can be negative: left 10, right 4 gives -6. Left
            /// 0, right 1920 gives 1920.
            /// </summary>
            public int Width => right - left;

            /// <summary>
            /// Can also be negative when top is greater than bottom. Top 0, bottom 1080 gives 1080.
            /// </summary>
            public int Height => bottom - top;

            /// <summary>
            /// Initializes a new instance of the <see cref="RECT"/> struct.
            /// </summary>
            /// <param name="left">
            /// The x-coordinate of the upper-left corner of the rectangle.
            /// </param>
            /// <param name="top">
            /// The y-coordinate of the upper-left corner of the rectangle.
            /// </param>
            /// <param name="right">
            /// The x-coordinate of the lower-right corner of the rectangle.
            /// </param>
            /// <param name="bottom">
            /// The y-coordinate of the lower-right corner of the rectangle.
            /// </param>
            public RECT(int left, int top, int right, int bottom)
            {
                // The fields are readonly, so a constructor is the only place they can be set. No
                // order is checked, and left greater than right is accepted as is.
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="RECT"/> struct.
            /// </summary>
            /// <param name="rcSrc">
            /// A <see cref="RECT"/> structure from which to copy the upper-left and lower-right coordinates.
            /// </param>
            public RECT(RECT rcSrc)
            {
                // Copies the four fields one by one into a new value.
                left = rcSrc.left;
                top = rcSrc.top;
                right = rcSrc.right;
                bottom = rcSrc.bottom;
            }

            /// <summary>
            /// Indicates whether this rectangle is empty.
            /// </summary>
            public bool IsEmpty =>
                left >= right || top >= bottom;

            /// <summary>
            /// Returns a <see cref="string"/> that contains the values for this instance.
            /// </summary>
            public override string ToString()
            {
                return "{left=" + left + ",top=" + top + ",right=" + right + ",bottom=" + bottom + "}";
            }

            public override bool Equals(object obj)
            {
                // Null or any boxed type other than RECT compares unequal, and no exception is
                // thrown.
                if (!(obj is RECT))
                {
                    return false;
                }

                // Unboxes and defers to ==, so Equals and the operator always agree.
                return this == (RECT)obj;
            }

            public override int GetHashCode()
            {
                // Equal rectangles always give equal sums, as Equals requires. Different ones can
                // share a sum, e.g. (0,0,10,20) and (10,20,0,0) both give 30. The sum wraps on
                // overflow unless checked arithmetic is enabled.
                return left.GetHashCode() + top.GetHashCode() + right.GetHashCode() + bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                // All four coordinates must match, so two empty rectangles at different positions
                // are unequal.
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right
                       && rect1.bottom == rect2.bottom;
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                // Defined through == so the two operators cannot drift apart.
                return !(rect1 == rect2);
            }
        }

        /// <summary>
        /// Provides information about the size and position of a window's client area.
        /// </summary>
        public struct MINMAXINFO
        {
            /// <summary>
            /// Reserved; do not use.
            /// </summary>
            public POINT ptReserved;

            /// <summary>
            /// The maximized width and height of the window.
            /// </summary>
            public POINT ptMaxSize;

            /// <summary>
            /// The position of the left side of the maximized window (X-coordinate)
            /// and the position of the top of the maximized window (Y-coordinate).
            /// </summary>
            public POINT ptMaxPosition;

            /// <summary>
            /// The minimum tracking width and height of the window.
            /// </summary>
            public POINT ptMinTrackSize;

            /// <summary>
            /// The maximum tracking width and height of the window.
            /// </summary>
            public POINT ptMaxTrackSize;
        }

        /// <summary>
        /// Contains information about a display monitor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes",
            Justification = "Equality not used @ present.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible",
            Justification = "N/A")]
        public class MONITORINFO
        {
            /// <summary>
            /// The size, in bytes, of the structure.
            /// </summary>
            public int cbSize;

            /// <summary>
            /// A RECT structure that specifies the display monitor rectangle, expressed in virtual-screen coordinates.
            /// </summary>
            public RECT rcMonitor;

            /// <summary>
            /// A RECT structure that specifies the work area rectangle of the display monitor.
            /// </summary>
            public RECT rcWork;

            /// <summary>
            /// The class uses sequential layout, so this field order is the native field order.
            /// Reordering or adding fields changes what native code reads and writes.
            /// </summary>
            public int dwFlags;
        }

        #endregion
    }
}
