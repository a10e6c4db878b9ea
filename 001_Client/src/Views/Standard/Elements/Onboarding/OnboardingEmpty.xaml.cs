/*
 * Code-behind for an onboarding WPF user control whose only code loads its XAML layout in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingEmpty.xaml
    /// </summary>
    public partial class OnboardingEmpty : UserControl
    {
        public OnboardingEmpty()
        {
            InitializeComponent();
        }
    }
}
