/*
 * Code-behind for caller ID selection; the constructor only loads XAML, so behavior lives in
 * markup.
 */
using AsteriskCallManager.Events;
using System.Windows;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class CallerIdSelectionUserControl : UserControl
    {
        public CallerIdSelectionUserControl()
        {
            InitializeComponent();
        }
    }
}
