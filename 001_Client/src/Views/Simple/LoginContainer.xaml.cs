using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple
{
    /// <summary>
    /// Interaction logic for LoginContainer.xaml
    /// </summary>
    public partial class LoginContainer : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no logic lives in this code-behind.
        /// </summary>
        public LoginContainer() => InitializeComponent();
    }
}
