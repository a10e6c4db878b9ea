/*
 * Code-behind for the quick connect page; its constructor only loads the XAML, adding no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Simple.Pages
{
    /// <summary>
    /// Interaction logic for QuickConnectPage.xaml
    /// </summary>
    public partial class QuickConnectPage : UserControl
    {
        public QuickConnectPage()
        {
            InitializeComponent();
        }
    }
}
