using System.Windows.Controls;

namespace AsteriskCallManager.Windows
{
    /// <summary>
    /// Resources that XAML reaches with x:Static.
    /// </summary>
    public static class MyStaticResources
    {
        public static BooleanToVisibilityConverter BooleanToVisibilityConverter { get; } = new BooleanToVisibilityConverter();
    }
}
