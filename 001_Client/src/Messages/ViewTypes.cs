namespace CyviNor.Client.Messages
{
    public enum ChangeOnboardingViewType
    {
        START,
        QUICK_CONNECT,
        SWITCH,
        VIEW,
        WELCOME,
        /// <summary>
        /// NONE is last (5), so the default value here is START, not NONE.
        /// </summary>
        NONE
    }

    public enum ChangeRootViewType
    {
        NONE,
        LOGIN_CONTAINER,
        MAIN_CONTAINER
    }
}
