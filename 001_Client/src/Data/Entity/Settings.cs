using ZALNEVEL.Vpn;

namespace CyviNor.Client.Data.Entity
{
    /// <summary>The client settings of earlier versions, one row in the legacy client settings database.</summary>
    public class Settings
    {
        /// <summary>
        /// This is the key by Entity Framework convention. Property names and types map to the
        /// columns, so renaming one stops existing databases from reading.
        /// </summary>
        public int SettingsId { get; set; }

        public bool LaunchOnStartup { get; set; }

        public StartupType StartupType { get; set; }

        public string StartupCountry { get; set; }

        public QuitType QuitType { get; set; }

        public bool CheckForUpdates { get; set; }

        public bool AutomaticallyInstallUpdates { get; set; }

        public bool EnableBetaBranch { get; set; }

        public int ChangeIpInterval { get; set; }

        public bool ShowOnboarding { get; set; }

        public bool RememberMe { get; set; }

        public string LastConnectedCountry { get; set; }

        public string LastConnectedCity { get; set; }

        public string LastConnectedServer { get; set; }

        public VpnConnectionType ActiveProtocol { get; set; }

        public VpnProtocolType ActiveProtocolType { get; set; }

        public int Scramble { get; set; }

        public int Port { get; set; }

        public NetworkInfoServiceType NetworkInfoService { get; set; }
    }
}
