using System.Collections.Generic;
using System.ComponentModel;
using CyviNor.Client.Data.Entity;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Network.Dns;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.Services
{
    public interface ISettingsProviderService : INotifyPropertyChanged
    {
        void LoadClientSettings(List<Country> countries);

        void MigrateOldDbToSettingsFile(User user);

        bool LaunchOnStartup { get; set; }

        bool HideOnStartup { get; set; }

        StartupType StartupType { get; set; }

        string StartupCountry { get; set; }

        QuitType QuitType { get; set; }

        bool CheckForUpdates { get; set; }

        bool AutomaticallyInstallUpdates { get; set; }

        bool EnableBetaBranch { get; set; }

        /// <summary>
        /// A plain int with no unit or range set here, so zero and negative values can reach
        /// implementations.
        /// </summary>
        int ChangeIpInterval { get; set; }

        bool ShowOnboarding { get; set; }

        bool RememberMe { get; set; }

        /// <summary>
        /// ActiveProtocol and ActiveProtocolType are set separately; nothing here keeps them
        /// consistent.
        /// </summary>
        VpnConnectionType ActiveProtocol { get; set; }

        VpnProtocolType ActiveProtocolType { get; set; }

        string LastConnectedCountry { get; set; }

        string LastConnectedCity { get; set; }

        string LastConnectedServer { get; set; }

        string Username { get; set; }

        OpenVpnConfiguration.OpenVpnScrambleMode Scramble { get; set; }

        NetworkInfoServiceType NetworkInfoService { get; set; }

        /// <summary>
        /// ushort limits the port to 0–65535, and the type allows 0.
        /// </summary>
        ushort Port { get; set; }

        bool AutomaticReconnectOnClientDisconnect { get; set; }

        bool KillSwitch { get; set; }

        bool BlockLanTraffic { get; set; }

        DnsServerType PreferredDnsServerType { get; set; }

        /// <summary>
        /// The DNS addresses are strings, so parsing them is left to implementations.
        /// </summary>
        string PrimaryDns { get; set; }

        string SecondaryDns { get; set; }

        bool PreventDnsLeaks { get; set; }

        bool PreventIPv6Traffic { get; set; }

        bool PreventSystemSplitTunneling { get; set; }
    }
}
