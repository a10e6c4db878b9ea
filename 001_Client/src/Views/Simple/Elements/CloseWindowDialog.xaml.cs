using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for CloseWindowDialog.xaml
    /// </summary>
    public partial class CloseWindowDialog : UserControl
    {
        public CloseWindowDialog()
        {
            // Loads the XAML markup; named elements in it exist only after this call.
            InitializeComponent();
        }
    }
}
