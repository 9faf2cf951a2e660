/*
 * Window for choosing a caller ID. Unity injects its view model through the [Dependency] property,
 * and the constructor attaches a Loaded handler.
 */
#nullable enable
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManager.Windows;
using Unity;

namespace AsteriskCallManager
{
    public partial class ChooseCallerIdWindow : CustomWindow
    {
        [Dependency]
        public ChooseCallerIdWindowViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        public ChooseCallerIdWindow()
        {
            Loaded += ChooseCallerIdWindow_Loaded;
        }
    }
}
