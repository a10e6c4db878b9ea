/*
 * Code-behind for the login page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Pages
{
    public partial class LoginPage : UserControl
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
