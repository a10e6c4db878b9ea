/*
 * Code-behind for the account page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Pages
{
  public partial class AccountPage : UserControl
  {
    public AccountPage()
    {
      InitializeComponent();
    }
  }
}
