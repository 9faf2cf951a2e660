using System.Windows.Controls;

namespace AsteriskCallManager
{
    /// <summary>
    /// Lists the active calls the selected call can be merged with (MergeCallControlViewModel).
    /// </summary>
    public partial class MergeCallControl : UserControl
    {
        public MergeCallControl()
        {
            InitializeComponent();
        }
    }
}
