using System;
using System.IO;

namespace CyviNor.Client.Utils
{
    public static class SettingsUtil
    {
        /// <summary>
        /// Settable, so the data root can be redirected. Per-user paths read it on each call and
        /// follow a change.
        /// </summary>
        public static string ApplicationDataDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyviNor");

        /// <summary>The server database shipped with the program, copied for a user who has none.</summary>
        public static string DefaultServerSettingsFilePath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", SettingsConstants.VpnSettingsFile);

        public static string TermsOfServicePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TermsOfService.rtf");

        public static string LicensesPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licenses.rtf");

        public static string GetUserSettingsFilePath(string username)
        {
            return GetUserSettingsFilePath(username, SettingsConstants.VpnSettingsFile);
        }

        public static string GetUserSettingsConnectionString(string username)
        {
            return GetUserSettingsConnectionString(username, SettingsConstants.VpnSettingsFile);
        }

        public static string GetUserSettingsConnectionString(string username, string settingsFileName)
        {
            return $"Data Source={GetUserSettingsFilePath(username, settingsFileName)}";
        }

        /// <summary>Whether the user has the settings database of an earlier version.</summary>
        public static bool UserHasExistingSettings(string username)
        {
            return File.Exists(GetUserSettingsFilePath(username, SettingsConstants.IpvSettingsFile));
        }

        private static string GetUserSettingsFilePath(string username, string settingsFileName)
        {
            // The user name is used unchanged as a directory name.
            return Path.Combine(ApplicationDataDirectory, username, settingsFileName);
        }
    }
}
