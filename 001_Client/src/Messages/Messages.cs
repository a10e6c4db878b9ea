namespace CyviNor.Client.Messages
{
    /// <summary>
    /// Each message holds one value, set once in its constructor and never checked for null.
    /// </summary>
    public class NotifyUserMessage
    {
        public string Message { get; }

        public NotifyUserMessage(string message)
        {
            Message = message;
        }
    }

    public class ChangeRootViewMessage
    {
        public ChangeRootViewType RootView { get; }

        public ChangeRootViewMessage(ChangeRootViewType rootView)
        {
            RootView = rootView;
        }
    }

    public class ChangeOnboardingViewMessage
    {
        public ChangeOnboardingViewType OnboardingView { get; }

        public ChangeOnboardingViewMessage(ChangeOnboardingViewType onboardingView)
        {
            OnboardingView = onboardingView;
        }
    }
}
