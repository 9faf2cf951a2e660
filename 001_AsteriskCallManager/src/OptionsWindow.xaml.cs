using AsteriskCallManager.Windows;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// The user's options: the general settings page and the dockable toolbar page. The opener
    /// builds up the two pages' view models by their x:Name.
    /// </summary>
    public partial class OptionsWindow : CustomWindow
    {
        [Dependency]
        public OptionsWindowViewModel ViewModel
        {
            get { return DataContext as OptionsWindowViewModel; }
            set { DataContext = value; }
        }

        public OptionsWindow()
        {
            InitializeComponent();
        }
    }
}
