/*
 * Code-behind for a contact control; construction only loads its markup through
 * InitializeComponent.
 */
#nullable enable
using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows.Automation;

namespace AsteriskCallManager
{
    public partial class ContactUserControl : UserControl
    {
        public ContactUserControl()
        {
            InitializeComponent();
        }
    }
}
