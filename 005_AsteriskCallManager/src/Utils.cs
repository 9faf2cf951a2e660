using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AsteriskCallManager
{
    /// <summary>
    /// Class containing assorted untility methods to simplify application code.
    /// </summary>
    public class Utils
    {
        public static string ApplicationName { get { return Assembly.GetEntryAssembly().GetName().Name; } }
        /// <summary>
        /// Major number only, e.g. version 3.2.1 gives "v3".
        /// </summary>
        public static string ApplicationVersion { get { return "v" + Assembly.GetEntryAssembly().GetName().Version.Major; } }
        public static string DevBuildType
        {
            get
            {
#pragma warning disable IDE0046 // Convert to conditional expression
                if (IsRunningInVisualStudio)
#pragma warning restore IDE0046 // Convert to conditional expression
                {
                    return "Debug Version";
                }
                else
                {
                    return "Production";
                }
            }
        }

        public static Version Version { get { return Assembly.GetEntryAssembly().GetName().Version; } }
        /// <summary>
        /// Always true, so DevBuildType always gives "Debug Version".
        /// </summary>
        public static bool IsRunningInVisualStudio { get { return true; } }
        public static string ApplicationNameAndVersion { get { return ApplicationName + " " + ApplicationVersion; } }
        public static string GetHostDetails { get { return "Northwind Telephony Window Plugin"; } }

        /// <summary>
        /// Converts a byte array representing an image to a BitmapImage instance.
        /// </summary>
        /// <param name="byteArrayIn">Byte array representing an image</param>
        /// <returns>BitmapImage representation of the byte array.</returns>
        public static BitmapImage ByteArrayToImage(byte[] byteArrayIn)
        {
            var image = new BitmapImage();
            // OnLoad reads the stream fully during EndInit, so disposing it afterwards is allowed.
            using (var mem = new MemoryStream(byteArrayIn))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            // Frozen after the stream closes so the image can be used from other threads.
            image.Freeze();
               
            return image;
        }

        /// <summary>
        /// Check if Top and Left are in the Screen Bounds
        /// </summary>
        public static bool IsOnScreen(int top, int left)
        {
            // Virtual-screen checks from its own origin, which is negative with monitors left of
            // or above the primary one.
            return SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight > top
               && SystemParameters.VirtualScreenTop <= top
               && SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth > left
               && SystemParameters.VirtualScreenLeft <= left;
        }

        /// <summary>
        /// Finds the first parent object of type T
        /// </summary>
        /// <returns>T or null</returns>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            //Get the child's parent
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            // Stops at the visual root; the search is visual-tree only, so logical parents are not
            // followed.
            if (parentObject is null) return null;

            //Check if the parent object is of the type T
            if (parentObject is T parent)
            {
                return parent;
            }

            //We have not found a parent of the type T, look up the chain.
            return FindParent<T>(parentObject);
        }


        /// <summary>
        /// Check if the current user is a member of the System group Administrators (Local Admin)
        /// </summary>
        /// <returns>Flag indicating whether the user is a member.</returns>
        public static bool IsUserAdministrator()
        {
            bool isAdmin;

            try
            {
                // Any failure here is treated as not being an administrator rather than passed on.
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                System.Security.Principal.WindowsPrincipal principal = new(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException)
            {
                isAdmin = false;
            }
            catch (Exception)
            {
                isAdmin = false;
            }

            return isAdmin;
        }
    }
}
