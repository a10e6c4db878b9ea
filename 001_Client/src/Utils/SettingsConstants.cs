namespace CyviNor.Client.Utils
{
    /// <summary>
    /// These are file names only. SettingsUtil joins them under ApplicationDataDirectory and the
    /// user name.
    /// </summary>
    public static class SettingsConstants
    {
        /// <summary>The program the logon task starts (file name without ".exe").</summary>
        public const string ApplicationFileName = "CyviNor.Client";

        /// <summary>The argument of the logon task that starts the program hidden.</summary>
        public const string ApplicationStartupModeHide = "startup-hide";

        /// <summary>The legacy client settings database of a user (ClientSettingsContext).</summary>
        public const string IpvSettingsFile = "ClientSettings.sqlite";

        /// <summary>The VPN database of a user (VpnContext): servers, user and the legacy VPN settings.</summary>
        public const string VpnSettingsFile = "VpnSettings.sqlite";
    }
}
