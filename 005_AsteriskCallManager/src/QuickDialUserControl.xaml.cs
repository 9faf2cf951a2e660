using System;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static System.Windows.Forms.AxHost;
using DateTime = System.DateTime;
using Image = System.Drawing.Image;

namespace AsteriskCallManager
{
    /// <summary>
    /// Interaction logic for QuickDialContactUserControl.xaml
    /// </summary>
    public partial class QuickDialContactUserControl : UserControl
    {
        public QuickDialContactUserControl()
        {
            InitializeComponent();
        }
    }

    public class QuickDialContactUserControlViewModel : AsteriskCallManagerPluginAPI.ObservableObject, IContactControlViewModel
    {
        private string _number;

        /// <summary>
        /// Each selection dials the chosen number through the program's call command; hosts
        /// replace this settable command to react otherwise.
        /// </summary>
        public AsteriskCallManager.Commands.DelegateParameterCommand<string> NumberSelectedCommand { get; set; } = new((s) =>
        {
            App.CallCommand.Execute(s, Application.Current.MainWindow);
        });

        /// <summary>
        /// A fixed score of 100 for every quick-dial entry, whatever the number.
        /// </summary>
        public double Score => 100;

        public string Number { get => _number; set => _number = value; }
    }
}
