/*
 * Code-behind that only loads the caller ID information XAML.
 */
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class CallerIdInformationUserControl : UserControl
    {
        public CallerIdInformationUserControl()
        {
            InitializeComponent();
        }
    }
}
