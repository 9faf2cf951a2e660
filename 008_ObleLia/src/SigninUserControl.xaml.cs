using System.Windows.Controls;

namespace ObleLia
{
    /// <summary>
    /// Interaction logic for SigninUserControl.xaml
    /// </summary>
    public partial class SigninUserControl : UserControl
    {
        public SigninUserControl()
        {
            // InitializeComponent loads the XAML. No data context is set here.
            InitializeComponent();
        }
    }
}
