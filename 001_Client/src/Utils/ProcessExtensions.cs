using System.Diagnostics;

namespace CyviNor.Client.Utils
{
    public static class ProcessExtensions
    {
        public static void LaunchUrl(string url)
        {
            // UseShellExecute lets the shell open the URL with its registered handler.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
