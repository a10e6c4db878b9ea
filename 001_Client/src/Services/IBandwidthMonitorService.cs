namespace CyviNor.Client.Services
{
    /// <summary>
    /// This delegate differs from IVpnService.BandwidthChanged, which uses EventHandler with
    /// BandwidthStatisticsEventArgs.
    /// </summary>
    public delegate void BandwidthChangedEventHandler(object sender, BandwidthChangedEventArgs e);

    public interface IBandwidthMonitorService
    {
        event BandwidthChangedEventHandler BandwidthChanged;
    }
}
