/*
 * Tracks whether the machine can reach the network and publishes changes as a property
 * notification and an event on the UI thread. Windows network address and availability events
 * postpone a shared deferred action by two seconds, and that action runs a background check. The
 * check asks wininet for a connected state, then tries a ping and an HTTP read of configured
 * targets. The result goes through the Connected setter, which notifies only when the value flips.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using CyviNor.Client.Utils;
using NLog;

namespace CyviNor.Client.Services
{
    public class NetworkConnectivityService : Base.NotifyPropertyBase
    {
        private readonly Logger mLogger;

        private bool _connected;
        public bool Connected
        {
            get { return _connected; }
            private set
            {
                // Repeated results with the same value raise nothing, so only transitions reach
                // listeners.
                if(_connected == value) return;
                _connected = value;

                RaisePropertyChangedOnUiThread(nameof(Connected));
                mLogger.Info("Connected: {0}", value);


                Execute.PostToUIThread(
                    () =>
                    {
                        if(ExternalConnectivityChanged != null)
                        {
                            // The lambda reads the field when it runs, not when it was posted, so
                            // it reports the value current at that moment.
                            ExternalConnectivityChanged(this, new ConnectivityEventArgs(_connected));
                        }
                    }
                );
            }
        }
        public event EventHandler<ConnectivityEventArgs> ExternalConnectivityChanged;
        DeferredAction _updateAction;

        // External method declare
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int description, int reserved);


        public NetworkConnectivityService()
        {
            mLogger = LogManager.GetLogger(nameof(NetworkConnectivityService));

            // Starting at true means the constructor's first check notifies only if it finds no
            // connection.
            _connected = true;
            // Create our deferred action to avoid high volume of events from Windows
            _updateAction = DeferredAction.Create(UpdateConnectivity);

            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;

            UpdateConnectivity();
        }

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _updateAction.Defer(TimeSpan.FromSeconds(2));
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            _updateAction.Defer(TimeSpan.FromSeconds(2));
        }

        private void UpdateConnectivity()
        {
            UpdateConnectivityTask();
        }


        /// <summary>
        /// Returns the continuation task, so a caller can await until Connected has been updated;
        /// UpdateConnectivity discards it.
        /// </summary>
        public Task UpdateConnectivityTask()
        {
            var task = Task.Run(TestConnectivity).ContinueWith(
                t =>
                {
                    if(!t.IsCompleted)
                    {
                        return;
                    }

                    Connected = t.Result;
                });

            task.ConfigureAwait(true);
            return task;
        }

        private bool GetConnectedState()
        {
            return InternetGetConnectedState(out _, 0);
        }

        private bool TestConnectivity()
        {
            var connected = GetConnectedState();
            // If wininet reports no connection, both probes are skipped and false is returned.
            if(!connected) return connected;

            var pingTest = false;
            bool httpTest = false;
            using var pinger = new Ping();
            try
            {
                // A malformed configured address makes Parse throw, which the empty catch absorbs,
                // leaving pingTest false.
                var pingReply = pinger.Send(IPAddress.Parse(Configuration.ApplicationSettings.Instance.ConnectivityPingAddress));
                if(pingReply?.Status == IPStatus.Success)
                {
                    pingTest = true;
                }
            }
            catch (Exception) { }

            var url = Configuration.ApplicationSettings.Instance.ConnectivityProbeUrl;

            try
            {
                // Opening the stream is enough: any response counts as success, and any exception
                // leaves httpTest false.
                using(var client = new WebClient())
                using(client.OpenRead(url))
                {
                    httpTest = true;
                }
            }
            catch
            {
                httpTest = false;
            }

            // Either probe suffices; for example, a blocked ping with a working HTTP read still
            // gives true.
            return httpTest || pingTest;
        }
    }
}
