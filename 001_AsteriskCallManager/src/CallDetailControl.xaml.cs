/*
 * WPF user control whose constructor just loads the layout from its paired XAML markup.
 */
using AsteriskCallManagerPluginAPI;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class CallDetailControl : UserControl
    {
        public CallDetailControl()
        {
            // Named elements from the XAML are null until this runs.
            InitializeComponent();
        }
    }
}
