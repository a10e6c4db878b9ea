/*
 * Code-behind for an onboarding control that sets a SimpleMode flag on its MainContainer element
 * according to which selector raised the click.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingView.xaml
    /// </summary>
    public partial class OnboardingView : UserControl
    {
        public OnboardingView()
        {
            InitializeComponent();
        }

        public void ModeSelector_Clicked(object sender, EventArgs e)
        {
            // Any sender other than the SimpleMode element, null included, sets the flag to false.
            if (object.Equals(sender, SimpleMode))
            {
                MainContainer.SimpleMode = true;
                return;
            }
            MainContainer.SimpleMode = false;
        }
    }
}
