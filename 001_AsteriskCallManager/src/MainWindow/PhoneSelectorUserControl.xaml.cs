using System.Windows.Controls;
using Unity;

namespace AsteriskCallManager.MainWindow
{
    public partial class PhoneSelectorUserControl : UserControl
    {
        public PhoneSelectorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity sets this after construction; the XAML binds Phones and AddPhoneCommand, so
        /// DataContext must stay this view model or the phone list stays empty.
        /// </summary>
        [Dependency]
        public PhoneSelectorUserControlViewModel ViewModel
        {
            get { return DataContext as PhoneSelectorUserControlViewModel; }
            set { DataContext = value; }
        }
    }
}
