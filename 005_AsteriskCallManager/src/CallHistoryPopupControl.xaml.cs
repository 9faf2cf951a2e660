#nullable enable
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManager.Events;
using AsteriskCallManagerPluginAPI;
using AsteriskCallManagerPluginAPI.Utils;

namespace AsteriskCallManager
{
    public partial class CallHistoryPopupControl : UserControl
    {
    }
}
