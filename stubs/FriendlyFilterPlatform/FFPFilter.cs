// Stand-in for FriendlyFilterPlatform's FFPFilter, FilterAction and FilterIPVersion: a named allow/deny filter with a
// weight and conditions, kept as readable text (e.g. "port 53", "ipv4-destination 10.0.0.1/255.255.255.255").
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace FriendlyFilterPlatform
{
    public enum FilterAction
    {
        Allow,
        Deny
    }

    public enum FilterIPVersion
    {
        IPv4,
        IPv6
    }

    public class FFPFilter
    {
        public FFPFilter(string name, FilterAction action, int weight)
        {
            Name = name;
            Action = action;
            Weight = weight;
        }

        public string Name { get; }

        public FilterAction Action { get; }

        public int Weight { get; }

        public FilterIPVersion IPVersion { get; set; }

        public List<string> Conditions { get; } = new List<string>();

        public void AddIPv4DestinationCondition(IPAddress address, IPAddress mask) =>
            Conditions.Add($"ipv4-destination {address}/{mask}");

        // A null address stands for any address.
        public void AddIPv6DestinationCondition(IPAddress address, int prefixLength) =>
            Conditions.Add($"ipv6-destination {address?.ToString() ?? "::"}/{prefixLength}");

        public void AddInterfaceCondition(NetworkInterface networkInterface) =>
            Conditions.Add($"interface {networkInterface?.Id}");

        public void AddPortCondition(ushort port) => Conditions.Add($"port {port}");

        public void AddApplicationCondition(string applicationPath) => Conditions.Add($"application {applicationPath}");
    }
}
