/*
 * Code-behind for a user control whose layout comes from its XAML; the constructor only loads that
 * markup.
 */
using System.Windows.Controls;


namespace AsteriskCallManagerPluginAPI
{
    /// <summary>
    /// Interaction logic for DismissableNotification.xaml
    /// </summary>
    public partial class DismissableNotification : UserControl
    {
        public DismissableNotification()
        {
            InitializeComponent();
        }
    }
}
