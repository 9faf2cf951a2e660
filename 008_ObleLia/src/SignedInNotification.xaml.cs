using System.Windows.Controls;

namespace ObleLia
{
    /// <summary>
    /// Interaction logic for SignedInNotification.xaml
    /// </summary>
    public partial class SignedInNotification : UserControl
    {
        public SignedInNotification()
        {
            // InitializeComponent loads the XAML. No data context is set here.
            InitializeComponent();
        }
    }
}
