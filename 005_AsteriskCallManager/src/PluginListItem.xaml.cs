/*
 * A plug-in list entry control whose code only loads its XAML layout; what it shows comes from
 * that markup and its bindings.
 */
using AsteriskCallManager.Windows;
using AsteriskCallManagerPluginAPI;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for PluginListItem.xaml
    /// </summary>
    public partial class PluginListItem : UserControl
    {
        public PluginListItem()
        {
            InitializeComponent();
        }
    }
}
