using System.Linq;
using System.Net.NetworkInformation;

namespace CyviNor.Client.Utils
{
    public static class NetworkInterfaceExtensions
    {
        /// <summary>The OpenVPN TAP adapter (driver tap0901) among the given interfaces, or null when there is none.</summary>
        public static NetworkInterface GetSupportedTapDevice(this NetworkInterface[] interfaces)
        {
            // Matched on part of the description, so numbered copies such as "... #2" match too.
            // The first match wins.
            return interfaces.FirstOrDefault(x => x.Description.Contains("TAP-Windows Adapter V9"));
        }
    }
}
