/*
 * Code-behind for the onboarding welcome control, which keeps no state of its own. Four
 * social-link click handlers each pass a URL constant from the Strings resources to
 * ProcessExtensions.LaunchUrl. A support handler publishes a ChangeOnboardingViewMessage through
 * the MVVM Light default Messenger.
 */
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Messages;
using CyviNor.Client.Utils;
using CyviNor.Client.Resources;
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Views.Standard.Elements.Onboarding
{
    /// <summary>
    /// Interaction logic for OnboardingWelcome.xaml
    /// </summary>
    public partial class OnboardingWelcome : UserControl
    {
        public OnboardingWelcome()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four social handlers differ only in the Strings constant they hand to LaunchUrl.
        /// </summary>
        private void Social_Facebook_Click(object sender, RoutedEventArgs e)
        {
            ProcessExtensions.LaunchUrl(Strings.SOCIAL_FACEBOOK_URL);
        }

        private void Social_Twitter_Click(object sender, RoutedEventArgs e)
        {
            ProcessExtensions.LaunchUrl(Strings.SOCIAL_TWITTER_URL);
        }

        private void Social_GooglePlus_Click(object sender, RoutedEventArgs e)
        {
            ProcessExtensions.LaunchUrl(Strings.SOCIAL_GOOGLEPLUS_URL);
        }

        private void Social_Youtube_Click(object sender, RoutedEventArgs e)
        {
            ProcessExtensions.LaunchUrl(Strings.SOCIAL_YOUTUBE_URL);
        }

        private void Open_Support(object sender, RoutedEventArgs e)
        {
            // The message goes to every recipient registered on Messenger.Default for this message
            // type. This handler opens no URL itself, so whatever happens next is up to those
            // recipients.
            Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.NONE));
        }
    }
}
