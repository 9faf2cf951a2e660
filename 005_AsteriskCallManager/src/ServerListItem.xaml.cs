/*
 * A server list entry control; its constructor only loads the XAML layout, which defines all it
 * displays.
 */
using AsteriskCallManager.Commands;
using AsteriskCallManagerPluginAPI;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for ServerListItem.xaml
    /// </summary>
    public partial class ServerListItem : UserControl
    {
        public ServerListItem()
        {
            InitializeComponent();
        }
    }
}
