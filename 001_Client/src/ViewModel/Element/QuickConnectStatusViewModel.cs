/*
 * Feeds the quick-connect status panel: connection time, protocol, server and transfer totals.
 * Each of these shows the not-available label while the VPN is disconnected. The connected event
 * refreshes every property and starts a one-second dispatcher timer that re-raises TimeConnected.
 * Transfer totals are copied from bandwidth monitor events only while connected, and the
 * IsVpnConnected checks hide them otherwise.
 */
using System;
using System.Windows.Threading;
using CyviNor.Client.Services;
using CyviNor.Utilities;
using ZALNEVEL.Vpn.Extensions;

namespace CyviNor.Client.ViewModel.Element {
    public class QuickConnectStatusViewModel : VpnViewModelBase {

        #region Member Variables

        private DispatcherTimer m_timer;

        /// <summary>
        /// Cumulative byte counts as last reported by the bandwidth service, formatted for display
        /// through SizeSuffix.
        /// </summary>
        private ulong m_totalDownload;
        private ulong m_totalUpload;

        #endregion

        #region Public Properties

        public string TimeConnected {
            get {
                if ( IsVpnConnected ) {
                    // Computed on each read from the service's start time, using TimeSpan's
                    // default format, for example 01:02:03.4567890 with fractional seconds. A null
                    // service gives an empty string.
                    return $"{DateTime.Now - BoundVpnService?.ConnectionStartTime}";
                } else {
                    return Properties.Resources.LABEL_NOT_AVAILABLE;
                }
            }
        }

        public string CurrentProtocol {
            get {
                if ( IsVpnConnected ) {
                    var builder = new System.Text.StringBuilder();
                    builder.Append(BoundVpnService?.ConnectionVpnType.ToParameterValue());

                    // Only OpenVPN connections append the upper-cased transport protocol after " -
                    // ".
                    if( BoundVpnService?.ConnectionVpnType == ZALNEVEL.Vpn.VpnConnectionType.OpenVpn ) {
                        builder.AppendFormat(" - {0}", BoundVpnService?.ConnectionVpnProtocol.ToParameterValue().ToUpper());
                    }

                    return builder.ToString();
                } else {
                    return Properties.Resources.LABEL_NOT_AVAILABLE;
                }
            }
        }

        public string CurrentServer {
            get {
                if ( IsVpnConnected ) {
                    return BoundVpnService?.ConnectedServer.Name;
                } else {
                    return Properties.Resources.LABEL_NOT_AVAILABLE;
                }
            }
        }

        public string TotalDownload {
            get {
                if ( IsVpnConnected ) {
                    return m_totalDownload.SizeSuffix();
                } else {
                    return Properties.Resources.LABEL_NOT_AVAILABLE;
                }
            }
        }

        public string TotalUpload {
            get {
                if ( IsVpnConnected ) {
                    return m_totalUpload.SizeSuffix();
                } else {
                    return Properties.Resources.LABEL_NOT_AVAILABLE;
                }
            }
        }

        #endregion

        #region Constructor

        public QuickConnectStatusViewModel(IVpnService vpnService, IBandwidthMonitorService bandwidthService) : base(vpnService) {

            // Created stopped and bound to the application dispatcher, so ticks run on that
            // dispatcher's thread at Background priority.
            m_timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, TimerElapsed, System.Windows.Application.Current.Dispatcher);

            VpnConnectedEvent += ConnectionEstablished;

            // Reports arriving while disconnected are dropped. After a reconnect, the totals from
            // the previous session are therefore shown until the next report arrives.
            bandwidthService.BandwidthChanged += (sender, e) => {
                if (IsVpnConnected) {
                    m_totalDownload = e.TotalBytesDown;
                    m_totalUpload = e.TotalBytesUp;
                    RaisePropertyChanged(nameof(TotalDownload));
                    RaisePropertyChanged(nameof(TotalUpload));
                }
            };
        }

        #endregion

        #region Helper Functions

        private void TimerElapsed(object sender, EventArgs e) {
            RaisePropertyChanged(nameof(TimeConnected));
        }

        private void ConnectionEstablished(object sender, EventArgs e) {
            RaisePropertyChanged(nameof(CurrentProtocol));
            RaisePropertyChanged(nameof(TotalDownload));
            RaisePropertyChanged(nameof(TotalUpload));
            RaisePropertyChanged(nameof(TimeConnected));
            RaisePropertyChanged(nameof(CurrentServer));

            // IsVpnConnected is checked again here, so if this event is raised while disconnected
            // the timer is stopped and the per-second TimeConnected refresh ends.
            if (IsVpnConnected) {
                m_timer.Start();
            } else {
                m_timer.Stop();
            }
        }

        #endregion
    }
}
