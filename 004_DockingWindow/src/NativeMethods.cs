using System;
using System.Runtime.InteropServices;

namespace DockingWindow
{
    /// <summary>
    /// The user32 calls that add the Dock/Undock item to the window's system menu.
    /// </summary>
    internal static class NativeMethods
    {
        public const uint MfString = 0x0;
        public const uint MfByposition = 0x400;
        public const uint MfSeparator = 0x800;

        /// <summary>
        /// Position of the Dock item in the system menu, by which it is inserted and renamed.
        /// </summary>
        public const uint DockMenuPosition = 6;

        [DllImport("user32.dll")]
        public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool InsertMenu(IntPtr hMenu, uint uPosition, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ModifyMenu(IntPtr hMenu, uint uPosition, uint uFlags, UIntPtr uIDNewItem, string lpNewItem);
    }
}
