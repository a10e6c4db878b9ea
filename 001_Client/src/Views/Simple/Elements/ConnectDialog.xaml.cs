using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for ConnectDialog.xaml
    /// </summary>
    public partial class ConnectDialog : UserControl
    {
        public ConnectDialog()
        {
            // Builds the dialog from its XAML; no code-behind logic beyond this.
            InitializeComponent();
        }
    }
}
