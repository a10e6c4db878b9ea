/*
 * Code-behind for a dialog with no logic of its own; the constructor just loads its XAML layout.
 */
using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for ServerMaintenanceSoonDialog.xaml
    /// </summary>
    public partial class ServerMaintenanceSoonDialog : UserControl
    {
        public ServerMaintenanceSoonDialog()
        {
            InitializeComponent();
        }
    }
}
