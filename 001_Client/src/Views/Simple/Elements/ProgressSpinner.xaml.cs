using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Elements
{
    /// <summary>
    /// Interaction logic for ProgressSpinner.xaml
    /// </summary>
    public partial class ProgressSpinner : UserControl
    {
        public ProgressSpinner()
        {
            // Loads the spinner's XAML, where any animation it shows must be defined.
            InitializeComponent();
        }
    }
}
