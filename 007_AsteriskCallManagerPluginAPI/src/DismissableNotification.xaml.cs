using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// A dismissable card dialog user control. This can be used to show single line popup dialogs that
    /// can be dismissed by the user. This is not modal, but, requires the user to dismiss.
    /// </summary>
    public partial class DismissableNotification : UserControl
    {
    }
}
