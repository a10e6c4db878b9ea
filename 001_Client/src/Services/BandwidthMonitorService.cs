/*
 * Turns the VPN service's cumulative byte counters into session totals and per-sample deltas for
 * subscribers. The first sample after construction or after a connect only records a baseline and
 * raises nothing. Later samples subtract that baseline and the bytes already counted, skip
 * implausibly large jumps, and raise BandwidthChanged on the UI thread.
 */
using System;
using ZALNEVEL.Vpn;
using System.Windows;

namespace CyviNor.Client.Services
{
    public class BandwidthMonitorService : IBandwidthMonitorService
    {
        public event BandwidthChangedEventHandler BandwidthChanged;

        private ulong _pastBytesUp;
        private ulong _pastBytesDown;
        private ulong _startBytesUp;
        private ulong _startBytesDown;
        private bool _firstRun;
        private NLog.Logger log;

        public BandwidthMonitorService(IVpnService vpnService)
        {
            _firstRun = true;
            log = NLog.LogManager.GetLogger("BWM");
            vpnService.BandwidthChanged += VpnService_BandwidthChanged;
            vpnService.VpnConnected += VpnService_VpnConnected;
        }
        
        private void VpnService_VpnConnected(object sender, EventArgs e)
        {
            // Makes the next sample the new baseline, so totals restart with each connection.
            _firstRun = true;
            _pastBytesUp = 0;
            _pastBytesDown = 0;
        }

        private void VpnService_BandwidthChanged(object sender, BandwidthStatisticsEventArgs e)
        {
            if (_firstRun)
            {
                _startBytesUp = e.BytesTransmitted;
                _startBytesDown = e.BytesReceived;

                _pastBytesUp = 0;
                _pastBytesDown = 0;

                _firstRun = false;
                return;
            }

            // For example, baseline 1000, already counted 500 and counter 1800 give a delta of
            // 300. A counter below baseline plus counted wraps to a huge unsigned value, which the
            // limit check below rejects.
            ulong downloadDiff = e.BytesReceived - _startBytesDown - _pastBytesDown;
            ulong uploadDiff = e.BytesTransmitted - _startBytesUp - _pastBytesUp;

            // Something ain't right
            if (uploadDiff > 125000000 || downloadDiff > 125000000)
            {
                // Totals stay unchanged, so the skipped bytes fold into the next accepted delta.
                log.Debug("Received a bandwidth change that was greater than the limit of 124 MB.");
                return;
            }

            // Update our totals
            var totalBytesDown = _pastBytesDown += downloadDiff;
            // The locals capture this sample's totals for the queued callback.
            var totalBytesUp = _pastBytesUp += uploadDiff;

            // Send off to our even handler
            Utils.Execute.PostToUIThread(() =>
            {
                // If nothing is subscribed when the callback runs, no event is raised.
                BandwidthChanged?.Invoke(
                    this,
                    new BandwidthChangedEventArgs(
                        totalBytesDown,
                        totalBytesUp,
                        downloadDiff,
                        uploadDiff));
            });
        }
    }

    public class BandwidthChangedEventArgs : EventArgs
    {
        public ulong TotalBytesDown;
        public ulong TotalBytesUp;
        public ulong DownloadDifference;
        public ulong UploadDifference;

        public BandwidthChangedEventArgs(ulong bytesDown, ulong bytesUp, ulong downloadDiff, ulong uploadDiff)
        {
            TotalBytesDown = bytesDown;
            TotalBytesUp = bytesUp;
            DownloadDifference = downloadDiff;
            UploadDifference = uploadDiff;
        }
    }
}
