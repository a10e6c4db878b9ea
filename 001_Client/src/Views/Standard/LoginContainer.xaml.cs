using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard
{
    /// <summary>
    /// Interaction logic for LoginContainer.xaml
    /// </summary>
    public partial class LoginContainer : UserControl
    {
        public LoginContainer()
        {
            InitializeComponent();
        }
    }
}
