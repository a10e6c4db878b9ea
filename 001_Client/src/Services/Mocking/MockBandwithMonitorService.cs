/*
 * Simulates bandwidth monitoring: a timer started in the constructor fires every two seconds, and
 * each tick raises BandwidthChanged with random per-interval byte counts plus running totals.
 */
using System;
using System.Windows.Threading;

namespace CyviNor.Client.Services.Mocking
{
    public class MockBandwithMonitorService : IBandwidthMonitorService
    {
        private Random _random;
        private ulong _totalReceived;
        private ulong _totalSent;

        public event EventHandler UploadChanged;

        public event EventHandler DownloadChanged;

        public event BandwidthChangedEventHandler BandwidthChanged;

        public MockBandwithMonitorService()
        {
            _random = new Random();
            // The timer ticks on the dispatcher of the thread that creates this service.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += OnTimerTick;
            timer.Interval = TimeSpan.FromSeconds(2d);
            timer.Start();
        }

        private void RaiseRandomBandwidth()
        {
            ulong received = (ulong)_random.Next(0, 3072000);
            ulong sent = (ulong)_random.Next(0, 2072000);
            // The reported totals already include this interval before the fields are updated,
            // e.g. a stored total of 100 with 50 received reports 150, which is then stored.
            BandwidthChanged?.Invoke(this, new BandwidthChangedEventArgs(_totalReceived + received, _totalSent + sent, received, sent));
            _totalReceived += received;
            _totalSent += sent;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            RaiseRandomBandwidth();
        }
    }
}
