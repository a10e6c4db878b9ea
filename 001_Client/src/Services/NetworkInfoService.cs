/*
 * Keeps the machine's public IP address and location current by fetching a lookup URL and parsing
 * its JSON reply. Network address and availability changes, the constructor itself, and any failed
 * attempt all schedule RefreshData through a five-second deferred action. The reply is handled on
 * a thread-pool continuation that sets CurrentLocation and CurrentAddress, which raise
 * property-change notifications. The _currentlyCheckingIP flag is shared between RefreshData and
 * the continuation to limit overlapping lookups.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using CyviNor.Client.Base;
using CyviNor.Client.Models;
using CyviNor.Client.Utils;
using NLog;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.Services
{
    public class NetworkInfoService : NotifyPropertyBase, INetworkInfoService
    {
        private IPAddress _currentAddress;
        private Location _currentLocation;
        private CancellationTokenSource _checkIpToken;
        private HttpClient _httpClient;
        private DeferredAction _autoCheckIpDeferred;
        private bool _currentlyCheckingIP;
        private IVpnService _vpnService;
        private Logger _log;

        public NetworkInfoService(IVpnService vpnService)
        {
            _currentLocation = new Location();
            // IPAddress.Any is held until the first successful lookup sets a real address.
            _currentAddress = IPAddress.Any;

            _checkIpToken = new CancellationTokenSource();
            _httpClient = new HttpClient();
            _log = LogManager.GetLogger(nameof(NetworkInfoService));
            _vpnService = vpnService;
            _autoCheckIpDeferred = DeferredAction.Create(RefreshData);

            NetworkChange.NetworkAddressChanged += OnAutoCheckIPEvent;
            NetworkChange.NetworkAvailabilityChanged += OnAutoCheckIPEvent;
            // Calling the handler directly queues a first lookup at startup, without waiting for a
            // network event.
            OnAutoCheckIPEvent(this, null);
        }

        private void OnAutoCheckIPEvent(object sender, EventArgs e)
        {
            _autoCheckIpDeferred.Defer(TimeSpan.FromSeconds(5));
        }

        public IPAddress CurrentAddress
        {
            get { return _currentAddress; }
            set
            {
                // When _currentAddress is null the comparison yields null rather than false, so
                // nothing is logged. The change notification is raised on every set, even for an
                // equal value.
                if (_currentAddress?.Equals(value) == false)
                    _log.Info("IP Address Is Changing {0} -> {1}", _currentAddress, value);

                _currentAddress = value;
                RaisePropertyChanged(nameof(CurrentAddress));
            }
        }

        public Location CurrentLocation
        {
            get { return _currentLocation; }
            set
            {
                if (_currentLocation != value)
                    _log.Info("Location Is Changing {0} -> {1}", _currentLocation, value);

                _currentLocation = value;
                RaisePropertyChanged(nameof(CurrentLocation));
            }
        }

        public void RefreshData()
        {
            // A new lookup starts when none is in progress. If one is running, another still
            // starts unless the VPN status is Connected or Idle. For example, while one check is
            // running and the VPN is InitiatingVpn, a second request is sent.
            if (_currentlyCheckingIP == false || (_vpnService.ConnectionStatus != VpnConnectionStatus.Connected && _vpnService.ConnectionStatus != VpnConnectionStatus.Idle))
                _currentlyCheckingIP = true;
            else
                return;

            // The reply is processed on the default (thread-pool) scheduler, not the caller's
            // context.
            _httpClient.GetStringAsync(Configuration.ApplicationSettings.Instance.IpLookupUrl)
                .ContinueWith(RefreshServerWebResponse, TaskScheduler.Default).ConfigureAwait(true);
        }

        private void RefreshServerWebResponse(Task<string> task)
        {
            // Short-circuiting means task.Result is read only when the task completed, so a
            // faulted request does not throw here.
            if (task.IsFaulted || task.IsCanceled || string.IsNullOrEmpty(task.Result) == true)
            {
                _currentlyCheckingIP = false;
                _autoCheckIpDeferred.Defer(TimeSpan.FromSeconds(5));
                return;
            }

            try
            {
                var serializer = new JavaScriptSerializer();
                dynamic deserializedOutput = serializer.Deserialize<dynamic>(task.Result);
                var location = new Location();

                // The lookup can return the boolean false in place of a city name. That case is
                // mapped to a readable text.
                if (deserializedOutput["location"]["city"] is bool && deserializedOutput["location"]["city"] == false)
                    location.City = "Unknown City";
                else
                    location.City = (string)deserializedOutput["location"]["city"];

                location.Country = (string)deserializedOutput["location"]["country_long"];

                // While a VPN is connected or connecting, the location is taken from the selected
                // server instead of the lookup. Any missing link in that chain gives a null name.
                if (_vpnService.ConnectionStatus == VpnConnectionStatus.Connected || _vpnService.ConnectionStatus == VpnConnectionStatus.InitiatingVpn)
                    CurrentLocation = new Location
                    {
                        City = _vpnService?.ConnectedServer?.City?.Name,
                        Country = _vpnService?.ConnectedServer?.City?.Country?.Name
                    };
                else
                    CurrentLocation = location;
                
                // A malformed ip_address makes Parse throw. The catch below then retries, and
                // CurrentLocation has already been updated by then.
                CurrentAddress = IPAddress.Parse(deserializedOutput["ip_address"]);
                _currentlyCheckingIP = false;
            }
            catch
            {
                // Clearing the flag before rescheduling lets the deferred retry pass the guard in
                // RefreshData.
                _currentlyCheckingIP = false;
                _autoCheckIpDeferred.Defer(TimeSpan.FromSeconds(5));
            }
        }
    }
}
