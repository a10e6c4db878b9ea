/*
 * Code-behind that only loads the dialog's XAML markup, adding no logic or state of its own.
 */
using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for HighCapacityDialog.xaml
    /// </summary>
    public partial class HighCapacityDialog : UserControl
    {
        public HighCapacityDialog()
        {
            InitializeComponent();
        }
    }
}
