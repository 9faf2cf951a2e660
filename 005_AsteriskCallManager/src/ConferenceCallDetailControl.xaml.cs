#nullable enable
using System.Windows.Controls;

namespace AsteriskCallManager
{
    public partial class ConferenceCallDetailControl : UserControl
    {
    }
}
