/*
 * Backs a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace OutlookIntegrationPlugin
{
    public partial class SettingsUc : UserControl
    {
        public SettingsUc()
        {
            InitializeComponent();
        }
    }
}
