using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for VpnErrorDialog.xaml
    /// </summary>
    public partial class VpnErrorDialog : UserControl
    {
        public VpnErrorDialog()
        {
            // Loads the dialog's XAML; the control has no behaviour of its own.
            InitializeComponent();
        }
    }
}
