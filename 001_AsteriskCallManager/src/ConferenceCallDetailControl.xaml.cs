/*
 * A user control whose constructor only loads its XAML content, adding no behaviour of its own in
 * code.
 */
using System.Windows;
using System.Windows.Controls;
using AsteriskCallManager.Events;
using Unity;

namespace AsteriskCallManager
{
    /// <summary>
    /// Logique d'interaction pour ConferenceCallDetailControl.xaml
    /// </summary>
    public partial class ConferenceCallDetailControl : UserControl
    {
        // ctor
        public ConferenceCallDetailControl()
        {
            this.InitializeComponent();
        }
    }
}
