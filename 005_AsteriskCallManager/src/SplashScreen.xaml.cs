/*
 * A splash window whose view model Unity injects after construction and holds as its DataContext,
 * so the markup's bindings read the loading text from it.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// A splash screen window.
    /// </summary>
    public partial class SplashScreen : Window
    {
        [Dependency]
        public SplashScreenViewModel ViewModel
        {
            get { return DataContext as SplashScreenViewModel; }
            set { DataContext = value; }
        }

        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
