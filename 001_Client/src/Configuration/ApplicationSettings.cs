using System.Configuration;
using CyviNor.Client.Resources;

namespace CyviNor.Client.Configuration
{
    /// <summary>
    /// Application-wide settings. The outside addresses the services call are the program's appSettings keys of the
    /// same name, else the addresses the services name.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// A single shared instance. The values are read from appSettings once, when this instance
        /// is created, so later changes to the config file are not picked up.
        /// </summary>
        public static ApplicationSettings Instance { get; } = new ApplicationSettings();

        public string AppIdentity => Strings.BRAND_NAME;

        /// <summary>The service NetworkInfoService asks for the public IP address and its location (JSON).</summary>
        public string IpLookupUrl { get; set; } = Read(nameof(IpLookupUrl), "https://ip-lookup.example/");

        /// <summary>The address NetworkConnectivityService pings to see whether the internet is reachable.</summary>
        public string ConnectivityPingAddress { get; set; } = Read(nameof(ConnectivityPingAddress), "1.1.1.1");

        /// <summary>The page NetworkConnectivityService opens to see whether the internet is reachable.</summary>
        public string ConnectivityProbeUrl { get; set; } = Read(nameof(ConnectivityProbeUrl), "http://www.google.com");

        /// <summary>The app-cast feed the updater reads (App.OnStartup).</summary>
        public string UpdateAppCastUrl { get; set; } = Read(nameof(UpdateAppCastUrl), Strings.UPDATE_APPCAST_URL);

        /// <summary>The domain under which each city's ping host (its prefix) is named.</summary>
        public string PingDomain { get; set; } = Read(nameof(PingDomain), ".cyvinor.com");

        /// <summary>
        /// A missing key returns the default shown beside each property. A key that is present
        /// overrides that default.
        /// </summary>
        private static string Read(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
