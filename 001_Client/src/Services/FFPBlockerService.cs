/*
 * Keeps a set of named Windows firewall filters in line with the VPN connection state and the
 * user's settings, covering the kill switch, DNS and IPv6 leak prevention and LAN access. Each
 * toggle method rebuilds its filter objects from scratch and then adds or removes them through
 * AddFilter and RemoveFilter, which match existing filters only by name, so a filter's name is its
 * identity. The four boolean properties are the entry points: their setters do nothing when the
 * value is unchanged and otherwise run the matching toggle method. Event handlers for settings
 * changes, connection status changes and logout drive those properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using FriendlyFilterPlatform;
using CyviNor.Client.Utils;
using NLog;
using ZALNEVEL.Vpn;
using System.Net.NetworkInformation;
using System.IO;

namespace CyviNor.Client.Services
{
    
    //
    // Provides an interface to block traffic using the Windows Filtering Platform (WFP) via the FriendlyFilterPlatform API
    //
    public class FFPBlockerService : IBlockerService
    {
        /// <summary>
        /// Declared and initialised but not read anywhere in the code shown.
        /// </summary>
        List<IPAddress> blockedIPs;

        FFPManager ffp;
        ISettingsProviderService settingsService;
        IVpnService vpnService;
        readonly UserProviderService userProviderService;

        Logger logger = LogManager.GetLogger("FFPBlockerService");

        bool _dnsLeakPreventionEnabled = false;
        bool _ipV6LeakPreventionEnabled = false;
        bool _killSwitchEnabled = false;
        bool _blockLANTrafficEnabled = false;

        /// <summary>
        /// Serialises every access to the filter manager, including the add and remove helpers, the
        /// logout reset and the finalizer.
        /// </summary>
        object ffpLock = new object();

        public FFPBlockerService(IVpnService vpnService, ISettingsProviderService settingsService, UserProviderService userProviderService)
        {

            this.settingsService = settingsService;
            this.vpnService = vpnService;
            this.userProviderService = userProviderService;

            blockedIPs = new List<IPAddress>();

            ffp = new FFPManager("CyviNor", "CyviNor Client", "40b8caed-d42d-484a-a54b-6c2e264cf98c");

            ffp.InstallEngine(2048);

            vpnService.PropertyChanged += VpnService_PropertyChanged;

            settingsService.PropertyChanged += SettingsService_PropertyChanged;

            userProviderService.UserLoggedOut += UserProviderService_UserLoggedOut;

            // Order matters. With the kill switch still off, the LAN getter reads false, so
            // setting true here adds the LAN allow filters. The next line turns the kill switch
            // on, and that removes them again because the getter then reads true && true.
            BlockLANTrafficEnabled = settingsService.BlockLanTraffic;

            KillSwitchEnabled = settingsService.KillSwitch;
        }

        /// <summary>
        /// Clears every filter directly and resets three flags without running their toggles.
        /// Because the setters skip unchanged values, the next true assignment re-adds all filters.
        /// _blockLANTrafficEnabled is kept across logout.
        /// </summary>
        private void UserProviderService_UserLoggedOut(object sender, EventArgs e)
        {
            lock (ffpLock)
            {
                ffp?.ClearFilters();
                _dnsLeakPreventionEnabled = _ipV6LeakPreventionEnabled = _killSwitchEnabled = false;
            }
        }

        
        private void SettingsService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "KillSwitch":

                    // A kill switch change is applied only while not connected, or for OpenVPN
                    // connections. Otherwise the status handler below decides the kill switch
                    // state.
                    if (vpnService?.ConnectionStatus != VpnConnectionStatus.Connected || vpnService?.ConnectionVpnType == VpnConnectionType.OpenVpn)
                    {
                        KillSwitchEnabled = settingsService.KillSwitch;
                    }

                    break;

                case "BlockLanTraffic":
                    BlockLANTrafficEnabled = settingsService.BlockLanTraffic;
                    break;
            }
        }

        /// <summary>
        /// Reacts only to ConnectionStatus. For non-OpenVPN types with the setting on, the kill
        /// switch is active exactly while the status is not Connected, and it drops once the tunnel
        /// is up.
        /// </summary>
        void VpnService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionStatus")
            {
                if (settingsService.KillSwitch)
                {
                    if (vpnService.ConnectionVpnType != VpnConnectionType.OpenVpn)
                    {
                        KillSwitchEnabled = (vpnService.ConnectionStatus != VpnConnectionStatus.Connected);
                    }

                    if (vpnService.ConnectionStatus == VpnConnectionStatus.InitiatingVpn)
                    {
                        // While initiating, the chosen server's address gets its own allow filter
                        // so the connection can be made past the kill switch's deny-all rules. The
                        // name embeds the address, so each server gets a distinct filter.
                        FFPFilter vpnTrafficFilter = new FFPFilter($"CyviNor Client (Apr 23 '18) - VPN Connection - {vpnService.ConnectedServer.IPAddress}", FilterAction.Allow, 5);

                        vpnTrafficFilter.IPVersion = FilterIPVersion.IPv4;

                        vpnTrafficFilter.AddIPv4DestinationCondition(IPAddress.Parse(vpnService.ConnectedServer.IPAddress), IPAddress.Parse("255.255.255.255"));

                        AddFilter(vpnTrafficFilter);
                    }
                }

                if (vpnService.ConnectionStatus == VpnConnectionStatus.Connected)
                {
                    // DNS leak prevention is applied only to OpenVPN connections, while IPv6
                    // prevention follows its setting for any connection type. Both are switched
                    // off on every other status.
                    DNSLeakPreventionEnabled = (settingsService.PreventDnsLeaks && vpnService.ConnectionVpnType == VpnConnectionType.OpenVpn);

                    IPv6LeakPreventionEnabled = settingsService.PreventIPv6Traffic;
                }
                else
                {
                    DNSLeakPreventionEnabled = false;

                    IPv6LeakPreventionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Removes all filters and the engine when the object is finalised, under the same lock as
        /// the other filter operations.
        /// </summary>
        ~FFPBlockerService()
        {
            lock (ffpLock)
            {
                ffp?.ClearFilters();
                ffp?.RemoveEngine();
            }
        }

        NetworkInterface GetTapDevice()
        {
            // Throws instead of returning null, so every caller must have an adapter present or
            // handle TapDeviceNotFoundException.
            NetworkInterface tapInterface = NetworkInterface.GetAllNetworkInterfaces().GetSupportedTapDevice();

            if (tapInterface == null)
            {
                throw new TapDeviceNotFoundException("HockeySDKWindowsForm.VpnService (ZALNEVEL.Vpn) |  [VPNService, GetTapDevice()] - TAP device not found; your computer may not be running TAP network drivers.");
            }

            return tapInterface;
        }

        /// <summary>
        /// Builds one DHCP allow filter for each interface whose description contains either
        /// substring. Its name carries the family and the interface Id, so removal finds it only if
        /// that interface is still listed.
        /// </summary>
        void AllowDHCP(FilterIPVersion filterIPVer, bool enable)
        {
            string filterName = "IPv4";

            if (filterIPVer == FilterIPVersion.IPv6)
            {
                filterName = "IPv6";
            }

            foreach (NetworkInterface interf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (interf.Description.Contains("TAP-Windows Adapter") || interf.Description.Contains("WAN Miniport"))
                {
                    var allowTapDHCP = new FFPFilter($"CyviNor Client (Apr 23 '18) - DHCP Only ({filterName} / InterfaceId: {interf.Id})", FilterAction.Allow, 5);

                    allowTapDHCP.IPVersion = filterIPVer;
                    allowTapDHCP.AddInterfaceCondition(interf);

                    if (enable)
                    {
                        AddFilter(allowTapDHCP);
                    }
                    else
                    {
                        RemoveFilter(allowTapDHCP);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks port 53 for both address families at weight 2, then allows port 53 on the TAP
        /// adapter at weight 5. GetTapDevice runs even on the disable path, so turning this off
        /// also throws when no adapter is found.
        /// </summary>
        void AllowTapDNS()
        {

            FFPFilter denyDNSFilter = new FFPFilter("CyviNor Client (Apr 23 '18) - Deny DNS Port 53 (IPv4)", FilterAction.Deny, 2);

            denyDNSFilter.IPVersion = FilterIPVersion.IPv4;
            denyDNSFilter.AddPortCondition(53);

            FFPFilter denyDNSFilter6 = new FFPFilter("CyviNor Client (Apr 23 '18) - Deny DNS Port 53 (IPv6)", FilterAction.Deny, 2);

            denyDNSFilter6.IPVersion = FilterIPVersion.IPv6;
            denyDNSFilter6.AddPortCondition(53);

            FFPFilter allowDNSFilter = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow DNS Port 53 (IPv4)", FilterAction.Allow, 5);
            allowDNSFilter.IPVersion = FilterIPVersion.IPv4;
            allowDNSFilter.AddPortCondition(53);

            allowDNSFilter.AddInterfaceCondition(GetTapDevice());

            FFPFilter allowDNSFilter6 = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow DNS Port 53 (IPv6)", FilterAction.Allow, 5);
            allowDNSFilter6.IPVersion = FilterIPVersion.IPv6;
            allowDNSFilter6.AddPortCondition(53);

            allowDNSFilter6.AddInterfaceCondition(GetTapDevice());

            if (DNSLeakPreventionEnabled)
            {
                AddFilter(denyDNSFilter);
                AddFilter(denyDNSFilter6);

                AddFilter(allowDNSFilter);
                AddFilter(allowDNSFilter6);
            }

            else
            {
                RemoveFilter(denyDNSFilter);
                RemoveFilter(denyDNSFilter6);

                RemoveFilter(allowDNSFilter);
                RemoveFilter(allowDNSFilter6);
            }
        }

        /// <summary>
        /// Denies every IPv6 destination, since a prefix length of 0 matches all addresses, except
        /// traffic from the helper executable. It then updates the IPv6 DHCP, LAN and port 67/68
        /// filters.
        /// </summary>
        public void ToggleIPv6TrafficFilters()
        {
            FFPFilter blockAllIPv6Traffic = new FFPFilter("CyviNor Client (Apr 23 '18) - Block All IPv6 Traffic", FilterAction.Deny, 2);

            blockAllIPv6Traffic.IPVersion = FilterIPVersion.IPv6;
            blockAllIPv6Traffic.AddIPv6DestinationCondition(IPAddress.IPv6Any, 0);

            FFPFilter allowCyviNorIPv6Traffic = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow CyviNor IPv6 Traffic", FilterAction.Allow, 5);

            allowCyviNorIPv6Traffic.IPVersion = FilterIPVersion.IPv6;

            allowCyviNorIPv6Traffic.AddApplicationCondition(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Charon", "CyviNorVPNHelper64.exe"));

            if (IPv6LeakPreventionEnabled)
            {
                AddFilter(blockAllIPv6Traffic);
                AddFilter(allowCyviNorIPv6Traffic);

            }
            else
            {
                RemoveFilter(blockAllIPv6Traffic);
                RemoveFilter(allowCyviNorIPv6Traffic);
            }

            AllowDHCP(FilterIPVersion.IPv6, IPv6LeakPreventionEnabled);

            ToggleLANTrafficFilters(FilterIPVersion.IPv6, !BlockLANTrafficEnabled);

            // The port 67/68 filters for IPv6 are shared with the kill switch, so they stay while
            // either feature is on. Turning off one feature then leaves filters the other still
            // needs.
            AllowDNSStartupRenewal(FilterIPVersion.IPv6, IPv6LeakPreventionEnabled || KillSwitchEnabled);
        }

        /// <summary>
        /// Allow filters carry weight 5 and the deny-all filters weight 2. The allowed set is
        /// loopback, this assembly's own executable and the helper executable. Afterwards it
        /// refreshes the DHCP, LAN and port 67/68 filters for both families.
        /// </summary>
        void ToggleKillSwitchFilters()
        {
            FFPFilter allowLoopbackIp4 = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow Loopback IPv4 Traffic", FilterAction.Allow, 5);

            FFPFilter allowLoopbackIp6 = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow Loopback IPv6 Traffic", FilterAction.Allow, 5);

            FFPFilter allowCyviNor = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow CyviNor Connection Traffic", FilterAction.Allow, 5);

            FFPFilter allowCharon = new FFPFilter("CyviNor Client (Apr 23 '18) - Allow Charon", FilterAction.Allow, 5);

            FFPFilter denyIPv4 = new FFPFilter("CyviNor Client (Apr 23 '18) - Deny All Other IPv4 Traffic", FilterAction.Deny, 2);

            FFPFilter denyIPv6 = new FFPFilter("CyviNor Client (Apr 23 '18) - Deny All Other IPv6 Traffic", FilterAction.Deny, 2);

            allowLoopbackIp4.IPVersion = FilterIPVersion.IPv4;
            allowLoopbackIp4.AddIPv4DestinationCondition(IPAddress.Loopback, IPAddress.Parse("255.255.255.255"));

            allowLoopbackIp6.IPVersion = FilterIPVersion.IPv6;
            allowLoopbackIp6.AddIPv6DestinationCondition(IPAddress.IPv6Loopback, 128);

            allowCyviNor.IPVersion = FilterIPVersion.IPv4;
            // CodeBase is a file URI, and LocalPath turns it into the file-system path that the
            // application condition takes.
            allowCyviNor.AddApplicationCondition(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

            allowCharon.IPVersion = FilterIPVersion.IPv4;
            allowCharon.AddApplicationCondition(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Charon", "CyviNorVPNHelper64.exe"));

            denyIPv4.IPVersion = FilterIPVersion.IPv4;
            denyIPv4.AddIPv4DestinationCondition(IPAddress.Parse("0.0.0.0"), IPAddress.Parse("0.0.0.0"));
            denyIPv6.IPVersion = FilterIPVersion.IPv6;
            denyIPv6.AddIPv6DestinationCondition(null, 0);

            if (KillSwitchEnabled)
            {
                AddFilter(allowLoopbackIp4);
                AddFilter(allowLoopbackIp6);

                AddFilter(allowCyviNor);

                AddFilter(allowCharon);

                AddFilter(denyIPv4);
                AddFilter(denyIPv6);
            }

            else
            {
                RemoveFilter(allowLoopbackIp4);
                RemoveFilter(allowLoopbackIp6);

                RemoveFilter(allowCyviNor);

                RemoveFilter(allowCharon);

                RemoveFilter(denyIPv4);
                RemoveFilter(denyIPv6);
            }

            AllowDHCP(FilterIPVersion.IPv4, KillSwitchEnabled);
            // Passing !BlockLANTrafficEnabled re-adds the LAN allow filters when the kill switch
            // turns off, because the getter then reads false.
            ToggleLANTrafficFilters(FilterIPVersion.IPv4, !BlockLANTrafficEnabled);
            ToggleLANTrafficFilters(FilterIPVersion.IPv6, !BlockLANTrafficEnabled);

            AllowDNSStartupRenewal(FilterIPVersion.IPv4, KillSwitchEnabled);
            AllowDNSStartupRenewal(FilterIPVersion.IPv6, IPv6LeakPreventionEnabled || KillSwitchEnabled);
        }

        /// <summary>
        /// Covers only interfaces that are up and are neither loopback nor tunnel, and makes one
        /// allow filter per matching unicast address. Each name embeds the address, so several
        /// addresses on one adapter produce separate filters.
        /// </summary>
        void ToggleLANTrafficFilters(FilterIPVersion filterIPVer, bool enable)
        {
            foreach (NetworkInterface interf in NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel).ToList())
            {
                if (interf.GetIPProperties() != null)
                {
                    foreach (UnicastIPAddressInformation unicastAdrrInfo in interf.GetIPProperties().UnicastAddresses)
                    {
                        FFPFilter currentInterfaceNetwork = null;

                        if (unicastAdrrInfo?.Address?.AddressFamily == AddressFamily.InterNetwork && filterIPVer == FilterIPVersion.IPv4)
                        {
                            currentInterfaceNetwork = new FFPFilter($"CyviNor Client (Apr 23 '18) - Allow LAN Interface Outbound IPv4 Traffic ({unicastAdrrInfo.Address.ToString()})", FilterAction.Allow, 5);

                            currentInterfaceNetwork.IPVersion = FilterIPVersion.IPv4;

                            currentInterfaceNetwork.AddIPv4DestinationCondition(unicastAdrrInfo.Address, unicastAdrrInfo.IPv4Mask);
                        }

                        else if (unicastAdrrInfo?.Address?.AddressFamily == AddressFamily.InterNetworkV6 && filterIPVer == FilterIPVersion.IPv6)
                        {
                            currentInterfaceNetwork = new FFPFilter($"CyviNor Client (Apr 23 '18) - Allow LAN Interface Outbound IPv6 Traffic ({unicastAdrrInfo.Address.ToString()})", FilterAction.Allow, 5);

                            currentInterfaceNetwork.IPVersion = FilterIPVersion.IPv6;

                          // IPv6 uses a fixed /64 prefix rather than the address's actual prefix
                          // length.
                          currentInterfaceNetwork.AddIPv6DestinationCondition(unicastAdrrInfo.Address, 64);
                        }

                        if (currentInterfaceNetwork != null)
                        {
                            if (enable)
                            {
                                AddFilter(currentInterfaceNetwork);
                            }
                            else
                            {
                                RemoveFilter(currentInterfaceNetwork);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Ports 67 and 68 are the standard DHCP server and client ports. Each family gets its own
        /// pair, told apart by the family in the name.
        /// </summary>
        void AllowDNSStartupRenewal(FilterIPVersion filterIPVer, bool enable)
        {
            string filterName = "IPv4";

            if (filterIPVer == FilterIPVersion.IPv6)
            {
                filterName = "IPv6";
            }

            FFPFilter allowDNSRenewalPort67Filter = new FFPFilter($"CyviNor Client (Apr 23 '18) - Allow DNS Renewal Process ({filterName})", FilterAction.Allow, 5);

            allowDNSRenewalPort67Filter.IPVersion = filterIPVer;

            allowDNSRenewalPort67Filter.AddPortCondition(67);

            FFPFilter allowDNSRenewalPort68Filter = new FFPFilter($"CyviNor Client (Apr 23 '18) - Allow DNS Renewal Process Port 68 ({filterName})", FilterAction.Allow, 5);

            allowDNSRenewalPort68Filter.IPVersion = filterIPVer;

            allowDNSRenewalPort68Filter.AddPortCondition(68);

            if (enable)
            {
                AddFilter(allowDNSRenewalPort67Filter);
                AddFilter(allowDNSRenewalPort68Filter);
            }
            else
            {
                RemoveFilter(allowDNSRenewalPort67Filter);
                RemoveFilter(allowDNSRenewalPort68Filter);
            }
        }

        //
        // Adds and logs a filter to the Manager, but won't re-apply a filter if
        // it already exists in the manager
        //        

        void AddFilter(FFPFilter filter)
        {
            lock (ffpLock)
            {
                // Add filter, but don't re-add it if it already exists
                if (ffp?.CurrentFilters?.FirstOrDefault(x => x.Name == filter.Name) == null)
                {
                    logger.Trace("Adding: {0}", filter.Name);

                    ffp?.AddFilter(filter);
                }
            }
        }

        //
        // Removes and logs a filter to the Manager
        //

        void RemoveFilter(FFPFilter filter)
        {
            lock (ffpLock)
            {

                // Removes every current filter with that name, and does nothing when none is
                // present or the manager is null.
                var removeFilters = ffp?.CurrentFilters?.Where(x => x.Name == filter.Name)?.ToList();

                if (removeFilters?.Count > 0)
                {

                    logger.Trace("Removing ip filters ({0})", string.Join(",", removeFilters.Select(x => x.Name).ToList()));

                    ffp.RemoveFilterList(removeFilters);
                }
            }
        }


        public bool DNSLeakPreventionEnabled
        {
            get
            {
                return _dnsLeakPreventionEnabled;
            }

            set
            {

                // Skips unchanged values so that repeated status events do not rebuild the
                // filters.
                if (value == _dnsLeakPreventionEnabled)
                    return;

                _dnsLeakPreventionEnabled = value;

                // AllowTapDNS reads this property back, so the field must be assigned first.
                AllowTapDNS();

                logger.Info("{0} DNS Leak Prevention Filters", value ? "Enabled" : "Disabled");
            }
        }

        public bool IPv6LeakPreventionEnabled
        {
            get
            {
                return _ipV6LeakPreventionEnabled;
            }
            set
            {
                if (value == _ipV6LeakPreventionEnabled)
                {
                    return;
                }

                _ipV6LeakPreventionEnabled = value;

                // ToggleIPv6TrafficFilters reads the new value through the property, which is why
                // the field is set first.
                ToggleIPv6TrafficFilters();

                logger.Info("{0} IPv6 Leak Prevention Filters", value ? "Enabled" : "Disabled");
            }
        }

        public bool KillSwitchEnabled
        {
            get
            {
                return _killSwitchEnabled;
            }
            set
            {
                if (value == _killSwitchEnabled)
                {
                    return;
                }

                _killSwitchEnabled = value;

                // Also refreshes the LAN filters, because BlockLANTrafficEnabled depends on this
                // value.
                ToggleKillSwitchFilters();

                logger.Info("{0} Kill Switch Filters", value ? "Enabled" : "Disabled");

            }
        }

        public bool BlockLANTrafficEnabled
        {
            get
            {
                // LAN blocking only takes effect while the kill switch is on. Without it no
                // deny-all filter exists, so the LAN allow filters stay in place.
                return KillSwitchEnabled && _blockLANTrafficEnabled;
            }

            set
            {
                if (value == _blockLANTrafficEnabled)
                {
                    return;
                }
                _blockLANTrafficEnabled = value;

                ToggleLANTrafficFilters(FilterIPVersion.IPv4, !BlockLANTrafficEnabled);
                ToggleLANTrafficFilters(FilterIPVersion.IPv6, !BlockLANTrafficEnabled);

                // Setting true means LAN traffic is blocked, which removes the LAN allow filters,
                // so the message reads Disabled.
                logger.Info("{0} Lan Traffic Filters", value ? "Disabled" : "Enabled");

            }
        }
    }
}
