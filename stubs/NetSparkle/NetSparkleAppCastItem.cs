// Stand-in for NetSparkle's AppLimit.NetSparkle.NetSparkleAppCastItem: one <item> of an app-cast feed.
namespace AppLimit.NetSparkle
{
    public class NetSparkleAppCastItem
    {
        public string AppVersionInstalled { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        public string ReleaseNotesLink { get; set; }

        public string DownloadLink { get; set; }
    }
}
