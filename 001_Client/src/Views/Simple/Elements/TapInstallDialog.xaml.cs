/*
 * Code-behind that only loads the dialog's XAML; any content or bindings it shows are declared in
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for TapInstallDialog.xaml
    /// </summary>
    public partial class TapInstallDialog : UserControl
    {
        public TapInstallDialog()
        {
            InitializeComponent();
        }
    }
}
