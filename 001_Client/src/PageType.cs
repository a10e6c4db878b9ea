namespace CyviNor.Client
{
    public enum PageType
    {
        LOGIN,
        QUICK_CONNECT,
        SETTINGS,
        SPLASH,
        /// <summary>
        /// NONE stands for no page at all.
        /// </summary>
        NONE
    }
}
