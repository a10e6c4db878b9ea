/*
 * Drives the connect/disconnect button. Its colour and text are derived from the base class's
 * IsVpnConnected each time they are read, and are re-announced when the VPN connected event fires.
 * The button is enabled only while the connection status is Connected, Disconnected or Exception,
 * and is disabled for any other status.
 */
using System.Windows;
using System.Windows.Media;
using CyviNor.Client.Services;

namespace CyviNor.Client.ViewModel.Element {

    public class ConnectButtonViewModel : VpnViewModelBase {

        #region Public Properties

        /// <summary>
        /// Looks up the brush by resource key. This yields null when there is no running
        /// Application, because of the null-conditional access.
        /// </summary>
        public Brush ButtonColor { 
            get {
                return IsVpnConnected ? (Brush)Application.Current?.Resources[Constants.ConnectedBrush] : (Brush)Application.Current?.Resources[Constants.ConnectBrush];
            }
        }

        private bool m_isConnectButtonEnabled = true;
        public bool IsConnectButtonEnabled {
            get => m_isConnectButtonEnabled;
            set {
                m_isConnectButtonEnabled = value;
                RaisePropertyChanged(nameof(IsConnectButtonEnabled));
            }
        }

        public string ButtonText {
            get {
                return IsVpnConnected ? Properties.Resources.DISCONNECT_TEXT : Properties.Resources.CONNECT_TEXT;
            }
        }

        #endregion

        #region Constructor

        public ConnectButtonViewModel(IVpnService vpnService) : base(vpnService) {

            // Subscribe to Connection Event
            VpnConnectedEvent += ConnectionEstablished;
            VpnConnectionStatusChangeEvent += OnVpnConnectionStatusChangeEvent;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// While any other status is current, the button stays disabled and cannot be clicked until
        /// one of these three statuses arrives.
        /// </summary>
        private void OnVpnConnectionStatusChangeEvent(object sender, ZALNEVEL.Vpn.ConnectionStatusEventArgs e) {
            if (e.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Connected ||
                    e.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Disconnected ||
                    e.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Exception) {
                IsConnectButtonEnabled = true;
            }
            else {
                IsConnectButtonEnabled = false;
            }
        }

        /// <summary>
        /// ButtonColor and ButtonText have no backing fields, so bindings re-read them only when
        /// these notifications are raised.
        /// </summary>
        private void ConnectionEstablished(object sender, System.EventArgs e) {
            RaisePropertyChanged(nameof(ButtonColor));
            RaisePropertyChanged(nameof(ButtonText));
        }

        #endregion
    }
}
