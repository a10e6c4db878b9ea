using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements.Onboarding
{
    /// <summary>
    ///     Interaction logic for OnboardingStart.xaml
    /// </summary>
    public partial class OnboardingStart : UserControl
    {
        /// <summary>
        /// Builds the XAML visual tree only; no state or handlers are set here.
        /// </summary>
        public OnboardingStart() => InitializeComponent();
    }
}
