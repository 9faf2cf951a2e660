#nullable enable
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class CallerIdSelectionUserControl : UserControl
    {
    }
}
