/*
 * Filters the cities published by the server provider service by country, cipher, protocol,
 * latency band and free text, and picks a best server configuration from the cities that match.
 * Each selection setter raises a change for Cities, and the view model listens to its own
 * PropertyChanged so that every Cities notification also re-raises BestConfiguration. Changes to
 * the provider's country collection are not forwarded at once; they go through a deferred action
 * that refreshes Cities and Countries together. Every selection list starts with a null entry, and
 * a null selection means that criterion is not applied.
 */
using CyviNor.Client.Command;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ZALNEVEL;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Utils;
using ZALNEVEL.Vpn;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;

namespace CyviNor.Client.ViewModel.Element
{
    public class FilterServerListViewModel : VpnViewModelBase
    {
        /// <summary>
        /// Free-text filter; null or whitespace means IsMatch applies no text check.
        /// </summary>
        private string _currentFilter;
        private Country _selectedCountry;
        private OpenVpnCipher? _selectedCipher;
        private VpnConnectionType? _selectedProtocol;
        private LatencyFilterEnum? _selectedLatencyFilter;

        private ServerProviderService _serverProviderService;

        /// <summary>
        /// Defer the Notify events fired by the collection of countries until they are being processed
        /// </summary>
        private DeferredAction _updateCountriesAction;

        public enum LatencyFilterEnum
        {
            [Description("< 50ms")]
            ZERO_TO_FIFTY_MS,

            [Description("50 - 100ms")]
            FIFTY_TO_ONE_HUNDRED_MS,

            [Description("100 - 150ms")]
            ONE_HUNDRED_TO_ONE_FIFTY_MS,

            [Description("150-200 ms")]
            ONE_FIFTY_TO_TWO_HUNDRED_MS,

            [Description("> 200 ms")]
            OVER_TWO_HUNDRED_MS,
        }

        public string CurrentFilter
        {
            get { return _currentFilter; }
            set
            {
                // Only this setter skips equal values; the other selection setters raise their
                // notifications even when the value is unchanged.
                if (_currentFilter == value)
                {
                    return;
                }

                _currentFilter = value;

                RaisePropertyChanged(nameof(CurrentFilter));
                // Cities is recomputed on every read, so raising it makes bound views query it
                // again and run the new filter.
                RaisePropertyChanged(nameof(Cities));
            }
        }

        public List<City> Cities
        {
            // Flattens every country's cities and keeps those IsMatch accepts, building a new list
            // on each read.
            get { return _serverProviderService.Countries.SelectMany(x => x.Cities).Where(IsMatch).ToList(); }
        }

        /// <summary>
        /// Disconnects when the VPN is connected, otherwise connects to a specific server
        /// </summary>
        public ICommand CurrentConnectCommand
        {
            get
            {
                // Resolved from the service locator on each read, so the command returned follows
                // the connection state at that moment.
                return IsVpnConnected
                    ? (ICommand)ServiceLocator.Current.GetInstance<DisconnectCommand>()
                    : ServiceLocator.Current.GetInstance<ConnectSpecificCommand>();
            }
        }

        public List<Country> Countries
        {
            // The leading null entry stands for all countries; a null SelectedCountry makes
            // IsMatch skip the country check.
            get { return new List<Country>() { null }.Concat(_serverProviderService.Countries).ToList(); }
        }
        public Country SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                _selectedCountry = value;

                RaisePropertyChanged(nameof(SelectedCountry));
                RaisePropertyChanged(nameof(Cities));
            }
        }

        public OpenVpnCipher? SelectedCipher
        {
            get { return _selectedCipher; }
            set
            {
                _selectedCipher = value;

                RaisePropertyChanged(nameof(SelectedCipher));
                RaisePropertyChanged(nameof(Cities));
            }
        }

        public LatencyFilterEnum? SelectedLatencyFilter
        {
            get { return _selectedLatencyFilter; }
            set
            {
                _selectedLatencyFilter = value;

                RaisePropertyChanged(nameof(SelectedLatencyFilter));
                RaisePropertyChanged(nameof(Cities));
            }
        }

        public VpnConnectionType? SelectedProtocol
        {
            get
            {
                //On xp/vista it is only possible to connect using openvpn
                if (WindowsVersionUtil.IsWindowsVista())
                {
                    // On Vista the getter reports OpenVpn whatever the field holds, so the
                    // protocol filter and EnableCipherChanging act as if OpenVpn were chosen.
                    return VpnConnectionType.OpenVpn;
                }

                return _selectedProtocol;
            }
            set
            {
                //On xp/vista it is only possible to connect using openvpn, there is no point in allowing the user to select another type
                if (WindowsVersionUtil.IsWindowsVista())
                {
                    // Stores OpenVpn and returns without raising any notification, because the
                    // getter already reports OpenVpn.
                    _selectedProtocol = VpnConnectionType.OpenVpn;
                    return;
                }

                _selectedProtocol = value;
                RaisePropertyChanged(nameof(SelectedProtocol));
                // EnableCipherChanging depends on the protocol, and IsMatch applies the cipher
                // filter only under OpenVpn, so both values are re-raised.
                RaisePropertyChanged(nameof(EnableCipherChanging));
                RaisePropertyChanged(nameof(Cities));
            }
        }

        public List<VpnConnectionType?> Protocols
        {
            get
            {
                // The null entry means any protocol; the rest follow Enum.GetValues order before
                // the unsupported types are removed.
                var list = new List<VpnConnectionType?> { null }.Concat((Enum.GetValues(typeof(VpnConnectionType))).Cast<VpnConnectionType?>()).ToList();

                //On this client we don't want to support IKEv2 or SSTP
                list.Remove(VpnConnectionType.IKEv2);
                list.Remove(VpnConnectionType.SSTP);

                //On xp/vista it is only possible to connect using openvpn, there is no point in allowing the user to select another type
                if (WindowsVersionUtil.IsWindowsVista())
                {
                    // On Vista L2TP and PPTP are also removed from what the user can pick.
                    list.Remove(VpnConnectionType.L2TP);
                    list.Remove(VpnConnectionType.PPTP);

                    return list;
                }

                return list;
            }
        }

        public List<OpenVpnCipher?> Ciphers
        {
            get
            {
                // Null means any cipher; Blowfish and Aes192 are then taken out of the options.
                var list = new List<OpenVpnCipher?> { null }.Concat((Enum.GetValues(typeof(OpenVpnCipher))).Cast<OpenVpnCipher?>()).ToList();

                list.Remove(OpenVpnCipher.Blowfish);
                list.Remove(OpenVpnCipher.Aes192);

                return list;
            }
        }

        public List<LatencyFilterEnum?> LatencyFilters
        {
            // Null means no latency filter, followed by each band in declaration order.
            get { return new List<LatencyFilterEnum?> { null }.Concat((Enum.GetValues(typeof(LatencyFilterEnum))).Cast<LatencyFilterEnum?>()).ToList(); }
        }

        /// <summary>
        /// The cipher can only be chosen when the selected protocol is OpenVPN
        /// </summary>
        public bool EnableCipherChanging
        {
            // Reads the property, not the field, so on Vista this is always true.
            get { return SelectedProtocol == VpnConnectionType.OpenVpn; }
        }

        public ServerConfiguration BestConfiguration
        {
            // Returns null when nothing matches; Cities is read twice here, and each read runs the
            // filter again.
            get { return Cities.Count <= 0 ? null : GetBestCitiesConfiguration(Cities); }
        }

        public FilterServerListViewModel(IVpnService vpnService, ServerProviderService serverProviderService) : base(vpnService)
        {
            _serverProviderService = serverProviderService;
            _serverProviderService.Countries.CollectionChanged += OnCountriesUpdated;

            // Any raise of Cities, from a setter or from the deferred country update, passes
            // through OnFilterChanged and re-raises BestConfiguration.
            PropertyChanged += OnFilterChanged;

            VpnConnectionStatusChangeEvent += delegate(object sender, ConnectionStatusEventArgs args)
            {
                VpnConnectionStatus state = args.Status;
                // Only Error and Connected raise IsVpnConnected; every other status is ignored
                // here.
                switch (state)
                {
                    case VpnConnectionStatus.Error:
                    case VpnConnectionStatus.Connected:
                        RaisePropertyChanged(nameof(IsVpnConnected));
                        break;
                }
            };

            // One action refreshes both lists, because a change to the countries can alter the
            // country choices and the filtered cities alike.
            _updateCountriesAction = DeferredAction.Create(() =>
            {
                RaisePropertyChanged(nameof(Cities));
                RaisePropertyChanged(nameof(Countries));
            });
        }

        private void OnCountriesUpdated(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //Reduce updates to the UI
            _updateCountriesAction.Defer(TimeSpan.FromMilliseconds(250));
        }

        private void OnFilterChanged(object sender, PropertyChangedEventArgs args)
        {
            // Cities is the single trigger; BestConfiguration is derived from it.
            if (args.PropertyName == nameof(Cities))
            {
                RaisePropertyChanged(nameof(BestConfiguration));
            }
        }

        private bool IsMatch(City city)
        {
            //Check which country is selected - if any
            if (SelectedCountry != null && city.Country.Name != SelectedCountry.Name)
            {
                return false;
            }

            //Check if any servers in the city supports the selected cipher
            if (SelectedCipher.HasValue && EnableCipherChanging && city.Servers.Count(o => o.ServerConfigurations.Exists(y => y.Cipher == SelectedCipher)) == 0)
            {
                return false;
            }

            //Check if any servers in the city supports the selected protocol
            if (SelectedProtocol.HasValue && city.Servers.Count(o => o.ServerConfigurations.Exists(y => y.ConnectionType == SelectedProtocol)) == 0)
            {
                return false;
            }

            // Band limits are inclusive on both ends, so 50 ms passes both the first and second
            // bands and 100 ms passes the second and third; a city with no ping result fails any
            // selected band.
            if (SelectedLatencyFilter.HasValue)
            {
                if (SelectedLatencyFilter == LatencyFilterEnum.ZERO_TO_FIFTY_MS && (city.PingResponseTime == null || city.PingResponseTime > 50)) return false;
                if (SelectedLatencyFilter == LatencyFilterEnum.FIFTY_TO_ONE_HUNDRED_MS && (city.PingResponseTime == null || city.PingResponseTime > 100 || city.PingResponseTime < 50)) return false;
                if (SelectedLatencyFilter == LatencyFilterEnum.ONE_HUNDRED_TO_ONE_FIFTY_MS && (city.PingResponseTime == null || city.PingResponseTime > 150 || city.PingResponseTime < 100)) return false;
                if (SelectedLatencyFilter == LatencyFilterEnum.ONE_FIFTY_TO_TWO_HUNDRED_MS && (city.PingResponseTime == null || city.PingResponseTime > 200 || city.PingResponseTime < 150)) return false;
                if (SelectedLatencyFilter == LatencyFilterEnum.OVER_TWO_HUNDRED_MS && (city.PingResponseTime == null || city.PingResponseTime < 200)) return false;
            }

            //Check if a filter is selected
            if (string.IsNullOrWhiteSpace(CurrentFilter))
            {
                return true;
            }

            //Check if the city matches the filter
            if (city.Country.Name.IndexOf(CurrentFilter, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            if (city.Name.IndexOf(CurrentFilter, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            //Check any of the servers in the city match the filter
            if (city.Servers.Any(IsMatch))
            {
                return true;
            }

            return false;
        }

        private bool IsMatch(Server server)
        {
            // Only called after CurrentFilter has been checked to be non-blank.
            return server.Name.IndexOf(CurrentFilter, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public ServerConfiguration GetBestCitiesConfiguration(List<City> cities)
        {
            // Picks the city with the lowest ping, with a missing ping sorting last as
            // int.MaxValue; ties go to the higher average server capacity. For example, two cities
            // at 30 ms with averages 40 and 80 resolve to the 80 one.
            City selectedCity = cities.OrderBy(x => x.PingResponseTime ?? int.MaxValue).ThenByDescending(x => x.Servers.Average(s => s.Capacity)).FirstOrDefault();
            return GetBestCityConfiguration(selectedCity);
        }

        public ServerConfiguration GetBestCityConfiguration(City city)
        {
            if (city == null)
            {
                return null;
            }

            // Takes servers in ascending capacity, treating a missing capacity as 100, and skips
            // any server without a configuration that passes the filters; the filter is then run
            // once more on the chosen server, and null comes back when no server qualifies.
            Server server = city.Servers.OrderBy(x => x.Capacity ?? 100).FirstOrDefault(x => GetBestServerConfiguration(x) != null);
            return GetBestServerConfiguration(server);
        }

        public ServerConfiguration GetBestServerConfiguration(Server server)
        {
            if (server == null)
            {
                return null;
            }

            // Returns the first configuration in list order that passes the protocol filter and,
            // under OpenVpn only, the cipher filter, or null if none passes.
            return server.ServerConfigurations.Where(o =>
            {
                var protocolPass = true;
                var cipherPass = true;

                if (SelectedCipher.HasValue && EnableCipherChanging)
                {
                    if (o.Cipher != SelectedCipher)
                    {
                        cipherPass = false;
                    }
                }

                if (SelectedProtocol.HasValue)
                {
                    if (o.ConnectionType != SelectedProtocol)
                    {
                        protocolPass = false;
                    }
                }

                return protocolPass && cipherPass;
            }).FirstOrDefault();
        }
    }
}
