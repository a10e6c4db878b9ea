/*
 * Keeps a rolling three-minute plot of download and upload rates, plus text labels showing the
 * latest rates. The bandwidth service pushes rate values into two fields through BandwidthChanged,
 * and only while connected. A one-second DispatcherTimer copies those fields into the two chart
 * series, slides the X axis window and refreshes the labels. The VpnConnectedEvent handler clears
 * both series, then either resets to the not-connected labels or seeds 180 zero points so the
 * graph starts full. X values are DateTime ticks, mapped through a LiveCharts mapper registered in
 * the constructor.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.View;
using CyviNor.Utilities;
using LiveCharts;
using LiveCharts.Configurations;
using System;
using System.Windows;
using System.Windows.Threading;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.ViewModel.Element
{
    /// <summary>
    /// The BandwidthGraphViewModel contains all logic for the bandwidth graph, which plots the download and upload rates
    /// and shows the current rates.  VpnViewModelBase and all methods defined therein are also available to this class.
    /// </summary>
    public class BandwidthGraphViewModel : VpnViewModelBase
    {
        /// <summary>
        /// One chart point: a rate sample and the moment it was taken, plotted as Time.Ticks on X
        /// and Usage on Y.
        /// </summary>
        public class BandwidthValueModel
        {
            public DateTime Time;
            public ulong Usage;

            public BandwidthValueModel(ulong usage, DateTime time)
            {
                Usage = usage;
                Time = time;
            }
        }

        /// <summary>
        /// Axis bounds are DateTime tick counts, the same unit as the mapped X values.
        /// </summary>
        double _axisMax;
        double _axisMin;
        #region Public Properties

        public double AxisMax
        {
            get { return _axisMax; }
            set
            {
                _axisMax = value;
                RaisePropertyChanged(nameof(AxisMax));
            }
        }

        public double AxisMin
        {
            get { return _axisMin; }
            set
            {
                _axisMin = value;
                RaisePropertyChanged(nameof(AxisMin));
            }
        }

        /// <summary>
        /// This setter raises no change notification, so a later change would not reach a bound
        /// view; it is set once in the constructor.
        /// </summary>
        double _axisStep;
        public double AxisStep
        {
            get { return _axisStep; }
            set { _axisStep = value; }
        }

        string _currentDownloadRate;
        public string CurrentDownloadRate
        {
            get { return _currentDownloadRate; }
            set
            {
                _currentDownloadRate = value;
                RaisePropertyChanged(nameof(CurrentDownloadRate));
            }
        }

        string _currentUploadRate;
        public string CurrentUploadRate
        {
            get { return _currentUploadRate; }
            set
            {
                _currentUploadRate = value;
                RaisePropertyChanged(nameof(CurrentUploadRate));
            }
        }

        public ChartValues<BandwidthValueModel> DownloadValues { get; set; }

        public ChartValues<BandwidthValueModel> UploadValues { get; set; }

        #endregion

        #region Private Properties
        /// <summary>
        /// Latest rates stored by BandwidthChanged; each timer tick plots them, so the last value
        /// repeats on the graph until a new event overwrites it.
        /// </summary>
        ulong _currentDownloadRateValue;
        ulong _currentUploadRateValue;

        DispatcherTimer _timer;
        #endregion

        public BandwidthGraphViewModel(IVpnService vpnService, IBandwidthMonitorService bandwidthService)
            : base(vpnService)
        {
            _timer = new DispatcherTimer();

            // Charting.For registers this mapping for BandwidthValueModel globally, so any chart
            // of this type plots ticks against usage.
            Charting.For<BandwidthValueModel>(Mappers.Xy<BandwidthValueModel>()
                .X(model => model.Time.Ticks)
                .Y(model => model.Usage));

            DownloadValues = new ChartValues<BandwidthValueModel>();
            UploadValues = new ChartValues<BandwidthValueModel>();

            // One second is 10,000,000 ticks, which gives one axis step per sample interval.
            AxisStep = TimeSpan.FromSeconds(1).Ticks;

            // Sets an initial window so the axis has bounds before the first tick.
            UpdateXAxis(DateTime.Now);

            CurrentDownloadRate = Strings.LABEL_NOT_CONNECTED;
            CurrentUploadRate = Strings.LABEL_NOT_CONNECTED;

            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += GraphTimerTick;

            bandwidthService.BandwidthChanged += BandwidthChanged;

            VpnConnectedEvent += BandwidthGraphViewModel_VpnConnectedEvent;
            // The timer runs regardless of VPN state; GraphTimerTick returns early while
            // disconnected.
            _timer.Start();
        }


        /// <summary>
        /// Samples the stored rates once per second, appends one point to each series and trims the
        /// oldest so the series covers the axis window.
        /// </summary>
        void GraphTimerTick(object sender, EventArgs e)
        {
            if (IsVpnDisconnected)
                return;
            var now = DateTime.Now;
            DownloadValues.Add(new BandwidthValueModel(_currentDownloadRateValue, now));
            UploadValues.Add(new BandwidthValueModel(_currentUploadRateValue, now));

            UpdateXAxis(now);

            // After the 180 seeded zeros, each tick raises the count to 181 and this removes one,
            // back to 180, which is one point per second for three minutes.
            if (DownloadValues.Count >= 180)
                DownloadValues.RemoveAt(0);
            if (UploadValues.Count >= 180)
                UploadValues.RemoveAt(0);

            CurrentUploadRate = FormatUtilities.SpeedSuffix(_currentUploadRateValue);
            CurrentDownloadRate = FormatUtilities.SpeedSuffix(_currentDownloadRateValue);
        }

        /// <summary>
        /// Only stores the rates; drawing happens on the next timer tick, and updates that arrive
        /// while not connected are dropped.
        /// </summary>
        void BandwidthChanged(object sender, BandwidthChangedEventArgs bandwidthEventArgs)
        {
            if (!IsVpnConnected)
                return;
            _currentDownloadRateValue = bandwidthEventArgs.DownloadDifference;
            _currentUploadRateValue = bandwidthEventArgs.UploadDifference;
        }

        void BandwidthGraphViewModel_VpnConnectedEvent(object sender, EventArgs e)
        {
            // Clear Data
            DownloadValues.Clear();
            UploadValues.Clear();

            // Both series are cleared before this branch, so this handler covers both the
            // connected and the not-connected case.
            if (!IsVpnConnected)
            {
                CurrentDownloadRate = Strings.LABEL_NOT_CONNECTED;
                CurrentUploadRate = Strings.LABEL_NOT_CONNECTED;
                // Zeroing the stored rates keeps an old rate from being plotted again after a
                // reconnect, before the next BandwidthChanged arrives.
                _currentDownloadRateValue = 0;
                _currentUploadRateValue = 0;
                return;
            }

            // Add 3 minutes of 0 values so the graph is pulled in
            var now = DateTime.Now;
            // i runs from 180 down to 1, so the points fall from now minus 180 s to now minus 1 s,
            // one second apart and in ascending time.
            for (var i = 180; i > 0; i--)
            {
                DownloadValues.Add(new BandwidthValueModel(0, now - TimeSpan.FromSeconds(i)));
                UploadValues.Add(new BandwidthValueModel(0, now - TimeSpan.FromSeconds(i)));
            }

            CurrentDownloadRate = "0-";
            CurrentUploadRate = "0-";
        }

        /// <summary>
        /// Window runs from three minutes back to one second ahead; for example, it spans 181 s,
        /// which is 1,810,000,000 ticks.
        /// </summary>
        void UpdateXAxis(DateTime now)
        {
            AxisMax = now.Ticks + TimeSpan.FromSeconds(1).Ticks;
            AxisMin = now.Ticks - TimeSpan.FromMinutes(3).Ticks;
        }
    }
}
