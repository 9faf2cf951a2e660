using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using AsteriskCallManager.Windows;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// The ServersManagerWindow class.
    /// </summary>
    public partial class ServersManagerWindow : CustomWindow
    {
        /// <summary>
        /// Unity sets this after construction, so it is still null inside the constructor and must
        /// not be used there. It is held as the DataContext.
        /// </summary>
        [Dependency]
        public ServersManagerWindowViewModel ViewModel
        {
            get { return DataContext as ServersManagerWindowViewModel; }
            set { DataContext = value; }
        }

        public ServersManagerWindow()
        {
            InitializeComponent();
        }
    }
}
