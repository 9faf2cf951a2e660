/*
 * Code-behind for the transfer-call control that only builds the control from its markup; no view
 * model is set here.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for TransferCallControl
    /// </summary>
    public partial class TransferCallControl : UserControl
    {
        public TransferCallControl()
        {
            InitializeComponent();
        }
    }
}
