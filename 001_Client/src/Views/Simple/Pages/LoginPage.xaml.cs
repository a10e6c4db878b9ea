/*
 * Code-behind for the login page: the constructor loads its XAML and sets no state, handlers or
 * data context of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;
using CyviNor.Client.Views.Simple.Elements;

namespace CyviNor.Client.Views.Simple.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : UserControl
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
