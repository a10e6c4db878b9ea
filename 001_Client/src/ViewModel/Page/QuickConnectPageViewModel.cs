/*
 * Backs the quick-connect page by exposing city and server lists taken from the shared server
 * provider, plus a connect or disconnect command that depends on the VPN state. The constructor
 * subscribes to the provider's collection and selection changes and to VPN status changes,
 * re-raising CityList, ServerList or CurrentConnectCommand. It then runs the post-login tasks
 * right away. Those tasks start server pings, restore the last country and city selection, and may
 * auto-connect according to the startup type setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Command;
using CyviNor.Client.Data.Entity;
using CyviNor.Client.Services;
using CommonServiceLocator;
using NLog;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.ViewModel.Page
{
    public class QuickConnectPageViewModel : VpnViewModelBase
    {
        private readonly ServerProviderService _serverProviderService;
        private readonly ISettingsProviderService _settingsProviderService;
        private readonly Logger _defaultLogger;

        public QuickConnectPageViewModel(IVpnService vpnService, ServerProviderService serverProviderService, ISettingsProviderService settingsProviderService) : base(vpnService)
        {
            _defaultLogger = LogManager.GetLogger("QUICK_CONNECT_PAGE_VIEW_MODEL");
            _serverProviderService = serverProviderService;
            _settingsProviderService = settingsProviderService;
            // Any change to the country collection can change both lists, so both are refreshed.
            _serverProviderService.Countries.CollectionChanged += (sender, e) =>
            {
                RaisePropertyChanged("CityList");
                RaisePropertyChanged("ServerList");
            };
            // Selecting a country refreshes only CityList, and selecting a city refreshes only
            // ServerList.
            _serverProviderService.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "SelectedCountry")
                {
                    RaisePropertyChanged("CityList");
                }
                if (e.PropertyName == "SelectedCity")
                {
                    RaisePropertyChanged("ServerList");
                }
            };

            // Only the Disconnected and Connected statuses swap the command; other statuses leave
            // the current command bound.
            VpnConnectionStatusChangeEvent += (sender, e) =>
            {
                switch (e.Status)
                {
                    // Update switch button state
                    case VpnConnectionStatus.Disconnected:
                    case VpnConnectionStatus.Connected:
                        RaisePropertyChanged("CurrentConnectCommand");
                        break;
                }
            };
            // Because this runs from the constructor, any startup auto-connect fires as soon as
            // the view model is built.
            PerformPostLoginTasks();
        }

        public void PerformPostLoginTasks()
        {
            if (!_settingsProviderService.KillSwitch)
            {
                _defaultLogger.Info("Pinging servers after render");
                _serverProviderService.PingAllServers();
            } else
            {
                // With the kill switch on, pinging waits five seconds.
                // TaskScheduler.FromCurrentSynchronizationContext needs a current synchronization
                // context, so the caller must be on a thread that has one, such as the UI thread.
                Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(task =>
                {
                    _serverProviderService.PingAllServers();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            
            City lastConnectedCity = null;
            Country lastConnectedCountry = null;
            // The city is matched by Prefix, but only among visible cities whose country code
            // equals the stored last country. A stored city without a matching country therefore
            // yields null.
            if (!string.IsNullOrEmpty(_settingsProviderService.LastConnectedCity))
            {
                lastConnectedCity = _serverProviderService.Countries.SelectMany(x => x.Cities).Where(
                    c => { return !c.IsHidden && c.CountryCountryCode == _settingsProviderService.LastConnectedCountry; })
                    .FirstOrDefault(a => a.Prefix == _settingsProviderService.LastConnectedCity);
            }
            if (!string.IsNullOrEmpty(_settingsProviderService.LastConnectedCountry))
            {
                lastConnectedCountry = _serverProviderService.Countries.Where(country => { return !country.IsHidden; })
                    .FirstOrDefault(a => a.CountryCode == _settingsProviderService.LastConnectedCountry);
            }
            // The country is set before the city, so the city list is raised for the country first
            // and the city selection follows.
            if (lastConnectedCountry != null)
            {
                _serverProviderService.SelectedCountry = lastConnectedCountry;
            }
            if (lastConnectedCity != null)
            {
                _serverProviderService.SelectedCity = lastConnectedCity;
            }

            // The service is resolved from the container rather than taken from the constructor
            // argument. The null-conditional calls below skip connecting if it is missing.
            var vpnService =
                SimpleIoc.Default
                    .GetInstance<IVpnService>();
            // Startup resolution in LAST_CONNECTED mode works in priority order. A stored server
            // name is used first, then the restored city, then the restored country. If a server
            // name is stored but no visible server matches it, nothing connects and the city and
            // country fallbacks are not tried.
            if (_settingsProviderService.StartupType == StartupType.LAST_CONNECTED)
            {
                _defaultLogger.Info("Last Connect mode");
                if (_settingsProviderService.LastConnectedServer != null)
                {
                    Server lastConnectedServer =
                        _serverProviderService.Countries.SelectMany(x => x.Cities)
                            .SelectMany(city => city.Servers)
                            .Where(s => { return !s.IsHidden; })
                            .FirstOrDefault(a => a.Name == _settingsProviderService.LastConnectedServer);
                    if (lastConnectedServer != null)
                    {
                        // Here the city is assigned before its country, the reverse of the restore
                        // order above.
                        _serverProviderService.SelectedCity = lastConnectedServer.City;
                        _serverProviderService.SelectedCountry = lastConnectedServer.City.Country;
                        vpnService?.Connect(lastConnectedServer, null, null);
                    }
                }
                else if (lastConnectedCity != null)
                {
                    _serverProviderService.SelectedCity = lastConnectedCity;
                    _serverProviderService.SelectedCountry = lastConnectedCity.Country;
                    vpnService?.Connect(lastConnectedCity, null, null);
                }
                else if (lastConnectedCountry != null)
                {
                    _serverProviderService.SelectedCountry = lastConnectedCountry;
                    _serverProviderService.SelectedCity = null;
                    vpnService?.Connect(lastConnectedCountry, null, null);
                }
            }
            else if (_settingsProviderService.StartupType == StartupType.FASTEST_IN_COUNTRY)
            {
                _defaultLogger.Info("Fastest in country mode {0}", _settingsProviderService.StartupCountry);
                // This lookup does not filter out hidden countries, unlike the last-connected
                // lookups.
                Country country =
                    _serverProviderService.Countries.FirstOrDefault(
                        a => a.CountryCode == _settingsProviderService.StartupCountry);
                if (country != null)
                {
                    vpnService?.Connect(country, null, null);
                    _serverProviderService.SelectedCountry = country;
                }
            }
            else if (_settingsProviderService.StartupType == StartupType.FASTEST_SERVER)
            {
                _defaultLogger.Info("Fastest server in country mode");
                //always using ping
                var bestConnection = _serverProviderService.Countries.SelectMany(x => x.Cities)
                    .Where(
                        x => x.PingResponseTime.HasValue)
                    .OrderBy(city => city.PingResponseTime)
                    .FirstOrDefault();
                if (bestConnection != null)
                {
                    // The same query is run again for the connect target. It gives the same city
                    // as bestConnection unless ping values change between the two evaluations.
                    vpnService?.Connect(
                        _serverProviderService.Countries.SelectMany(x => x.Cities)
                            .Where(
                                x => x.PingResponseTime.HasValue)
                            .OrderBy(city => city.PingResponseTime)
                            .FirstOrDefault(), null, null);
                    _serverProviderService.SelectedCountry = bestConnection.Country;
                    _serverProviderService.SelectedCity = null;
                }
            }
        }

        /// <summary>
        /// The command is resolved from the service locator on each read. Callers get the one
        /// matching IsVpnConnected at the moment the property changed event was raised.
        /// </summary>
        public ICommand CurrentConnectCommand => IsVpnConnected ? ServiceLocator.Current.GetInstance<DisconnectCommand>() : ServiceLocator.Current.GetInstance<ConnectBackedCommand>();

        public List<City> CityList
        {
            get
            {
                // With no countries loaded, the list is null rather than empty.
                if (_serverProviderService.Countries.Count == 0)
                {
                    return null;
                }
                // The selected country is found by name. With no selection, the name is null and
                // normally no country matches, which gives the single-null list below.
                var selectedCountry =
                    _serverProviderService.Countries.DefaultIfEmpty(_serverProviderService.Countries.First())
                        .FirstOrDefault(a => a.Name == _serverProviderService.SelectedCountry?.Name);
                var list = selectedCountry?.Cities.Where(c => !c.IsHidden).ToList();
                if (list == null)
                {
                    // Both returns begin with a null entry, so the list always has at least one
                    // element.
                    return new List<City>() { null };
                }
                return new List<City>() { null }.Concat(list).ToList();
            }
        }
        public List<Server> ServerList
        {
            get
            {
                // As with CityList, a null entry always comes first, and it is the only entry when
                // no city is selected.
                List<Server> list = new List<Server>() { null };
                if (_serverProviderService.SelectedCity != null)
                {
                    return list.Concat(_serverProviderService.SelectedCity.Servers.Where(s =>
                    {
                        if (s.IsHidden)
                        {
                            return false;
                        }
                        // A MinValue date means no maintenance is scheduled, so the server is
                        // shown.
                        if (s.ScheduledMaintenanceDate == DateTime.MinValue)
                        {
                            return true;
                        }
                        // Otherwise the server is shown only if maintenance is more than one hour
                        // away. For example, maintenance 30 minutes from now gives 0.5 hours and
                        // hides the server, and a past date gives a negative value and also hides
                        // it.
                        if ((s.ScheduledMaintenanceDate - (DateTime.Now)).TotalHours > 1)
                        {
                            return true;
                        }
                        return false;
                    })).ToList();
                }
                return list;
            }
        }

        /// <summary>
        /// The provider is exposed so bindings can reach its selected country and city directly.
        /// </summary>
        public ServerProviderService ServerProviderService
        {
            get { return _serverProviderService; }
        }
    }
}
