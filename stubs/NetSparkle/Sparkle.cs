// Stand-in for NetSparkle's AppLimit.NetSparkle.Sparkle (the customised fork the client calls): reads the app-cast
// (RSS with Sparkle's xmlns "http://www.andymatuschak.org/xml-namespaces/sparkle": <item> with <description>,
// <sparkle:releaseNotesLink> and <enclosure url=".." sparkle:version=".."/>) at its URL and calls back with the newest
// item when it is newer than the running version; InstallUpdate downloads the enclosure and starts it.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AppLimit.NetSparkle
{
    public class Sparkle
    {
        public enum UpdateDialogResult
        {
            Skip,
            Remind,
            InstallUpdate
        }

        private static readonly XNamespace SparkleNs = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly string _appCastUrl;
        private readonly bool _diagnostic;
        private readonly string _referenceAssembly;
        private readonly Func<NetSparkleAppCastItem, UpdateDialogResult> _onAppCastItemFound;
        private string _skippedVersion;

        public Sparkle(string appcastUrl, Icon applicationIcon, bool diagnostic, string referenceAssembly,
            Func<NetSparkleAppCastItem, UpdateDialogResult> onAppCastItemFound)
        {
            _appCastUrl = appcastUrl;
            _diagnostic = diagnostic;
            _referenceAssembly = referenceAssembly;
            _onAppCastItemFound = onAppCastItemFound;
        }

        private static readonly TimeSpan CheckFrequency = TimeSpan.FromHours(24);

        // Checks now (when asked) and then every CheckFrequency; the callback runs on the caller's synchronization context.
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            var context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                if (!doInitialCheck)
                {
                    await Task.Delay(CheckFrequency);
                }

                while (true)
                {
                    var item = CheckForUpdate();
                    if (item != null)
                    {
                        if (context != null)
                        {
                            context.Post(_ => Offer(item), null);
                        }
                        else
                        {
                            Offer(item);
                        }
                    }

                    await Task.Delay(CheckFrequency);
                }
            });
        }

        // Returns the newest feed item if it is newer than the installed version (and not skipped), else null.
        private NetSparkleAppCastItem CheckForUpdate()
        {
            try
            {
                var installed = InstalledVersion();
                string xml;
                using (var client = new WebClient())
                {
                    xml = client.DownloadString(_appCastUrl);
                }

                var newest = XDocument.Parse(xml).Descendants("item").Select(x => ReadItem(x, installed))
                    .Where(x => Version.TryParse(x.Version, out _))
                    .OrderByDescending(x => Version.Parse(x.Version)).FirstOrDefault();
                if (newest == null || Version.Parse(newest.Version) <= installed || newest.Version == _skippedVersion)
                {
                    return null;
                }

                return newest;
            }
            catch (Exception e)
            {
                Log("update check failed: " + e.Message);
                return null;
            }
        }

        private void Offer(NetSparkleAppCastItem item)
        {
            var result = _onAppCastItemFound(item);
            if (result == UpdateDialogResult.Skip)
            {
                // This stub keeps the skipped version only in memory, so it is offered again after
                // a restart; NetSparkle's own configuration keeps it across runs.
                _skippedVersion = item.Version;
            }
            else if (result == UpdateDialogResult.InstallUpdate && !string.IsNullOrEmpty(item.DownloadLink))
            {
                Task.Run(() => Install(item));
            }
        }

        private void Install(NetSparkleAppCastItem item)
        {
            try
            {
                var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(item.DownloadLink).LocalPath));
                using (var client = new WebClient())
                {
                    client.DownloadFile(item.DownloadLink, file);
                }

                Process.Start(file);
            }
            catch (Exception e)
            {
                Log("update install failed: " + e.Message);
            }
        }

        private static NetSparkleAppCastItem ReadItem(XElement item, Version installed)
        {
            var enclosure = item.Element("enclosure");
            return new NetSparkleAppCastItem
            {
                AppVersionInstalled = installed.ToString(),
                Version = (string)enclosure?.Attribute(SparkleNs + "version") ?? (string)item.Element(SparkleNs + "version"),
                Description = (string)item.Element("description"),
                ReleaseNotesLink = (string)item.Element(SparkleNs + "releaseNotesLink"),
                DownloadLink = (string)enclosure?.Attribute("url")
            };
        }

        // The version of the loaded assembly named referenceAssembly, else of the entry assembly.
        private Version InstalledVersion()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == _referenceAssembly)
                           ?? Assembly.GetEntryAssembly();
            return assembly.GetName().Version;
        }

        private void Log(string message)
        {
            if (_diagnostic)
            {
                Debug.WriteLine("NetSparkle: " + message);
            }
        }
    }
}
