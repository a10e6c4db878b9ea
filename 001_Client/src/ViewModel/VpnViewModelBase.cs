/*
 * Base view model that mirrors an IVpnService's connection status into two bindable flags and
 * relays the service's changes to subscribers. The constructor hooks the service's PropertyChanged
 * event. Each change recomputes both flags when it concerns ConnectionStatus, then raises
 * VpnConnectionStatusChangeEvent with the current status.
 */
using GalaSoft.MvvmLight;
using CyviNor.Client.Services;
using System;
using System.ComponentModel;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.ViewModel
{
    public class VpnViewModelBase : ViewModelBase
    {
        private bool _isVpnConnected;
        private bool _isVpnDisconnected;

        /// <summary>
        /// The setter notifies only when the value actually changes, so repeated identical status
        /// reports raise neither PropertyChanged nor VpnConnectedEvent.
        /// </summary>
        public bool IsVpnConnected
        {
            get { return _isVpnConnected; }
            private set
            {
                if (_isVpnConnected == value)
                {
                    return;
                }

                _isVpnConnected = value;
                RaisePropertyChanged(nameof(IsVpnConnected));
                VpnConnectedEvent?.Invoke(this, null);
            }
        }

        public bool IsVpnDisconnected
        {
            get { return _isVpnDisconnected; }
            private set
            {
                if (_isVpnDisconnected == value)
                {
                    return;
                }

                _isVpnDisconnected = value;
                RaisePropertyChanged(nameof(IsVpnDisconnected));
                // The disconnected flag raises the same VpnConnectedEvent, so listeners hear about
                // a change to either flag.
                VpnConnectedEvent?.Invoke(this, null);
            }
        }

        public IVpnService BoundVpnService { get; private set; }

        public event EventHandler VpnConnectedEvent;
        public event EventHandler<ConnectionStatusEventArgs> VpnConnectionStatusChangeEvent;

        protected VpnViewModelBase(IVpnService vpnService)
        {
            _isVpnDisconnected = true; // component IsVpnConnected buttons will not evaluate '' as false
            BoundVpnService = vpnService;
            BoundVpnService.PropertyChanged += VpnService_PropertyChanged;
        }

        void VpnService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vpnService = sender as IVpnService;

            // A sender that is not an IVpnService is ignored entirely, with no flag update and no
            // event.
            if (vpnService == null)
            {
                return;
            }
            
            switch (e.PropertyName)
            {
                case nameof(vpnService.ConnectionStatus):
                    // Only Connected counts as connected; every other status sets
                    // IsVpnDisconnected to true, even one that is not Disconnected.
                    IsVpnConnected = vpnService.ConnectionStatus == VpnConnectionStatus.Connected;
                    IsVpnDisconnected = !IsVpnConnected;
                    break;
                default:
                    break;
            }

            // Runs for any property name the service reports, not just ConnectionStatus, and
            // always carries the current status.
            VpnConnectionStatusChangeEvent?.Invoke(this, new ConnectionStatusEventArgs(vpnService.ConnectionStatus));
        }
    }
}
