/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no behavior.
 */
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements
{
    /// <summary>
    /// Interaction logic for QuickConnectStatus.xaml
    /// </summary>
    public partial class QuickConnectStatus : UserControl
    {
        public QuickConnectStatus()
        {
            InitializeComponent();
        }
    }
}
