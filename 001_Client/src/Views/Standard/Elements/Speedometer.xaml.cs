/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements
{
    /// <summary>
    /// Interaction logic for Speedometer.xaml
    /// </summary>
    public partial class Speedometer : UserControl
    {
        public Speedometer()
        {
            InitializeComponent();
        }
    }
}
