using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager.MainWindow
{
    /// <summary>
    /// A headed list of the phones of the PhoneSelectorUserControlViewModel it inherits as DataContext.
    /// </summary>
    public partial class PhonePanel : UserControl
    {
        public static readonly DependencyProperty MainHeaderProperty =
            DependencyProperty.Register("MainHeader", typeof(string), typeof(PhonePanel), new PropertyMetadata(""));

        public string MainHeader
        {
            get => (string)GetValue(MainHeaderProperty);
            set => SetValue(MainHeaderProperty, value);
        }

        public PhonePanel()
        {
            InitializeComponent();
        }
    }
}
