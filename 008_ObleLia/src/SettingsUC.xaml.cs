using System.Windows.Controls;

namespace ObleLia
{
    /// <summary>
    /// Interaction logic for SettingsUC.xaml
    /// </summary>
    public partial class SettingsUc : UserControl
    {
        public SettingsUc()
        {
            // InitializeComponent loads the XAML. No data context is set here.
            InitializeComponent();
        }
    }
}
