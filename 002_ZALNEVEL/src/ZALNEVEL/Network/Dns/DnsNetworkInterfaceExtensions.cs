#region Using Directives

using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

#endregion

namespace ZALNEVEL.Network.Dns
{
	public static class DnsNetworkInterfaceExtensions
	{
		/// <summary>
		/// ActiveInternetInterface - The interface that is up and has a default gateway (the one that reaches the internet).
		/// </summary>
		public static NetworkInterface ActiveInternetInterface
		{
			get
			{
				return NetworkInterface.GetAllNetworkInterfaces()
					.Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
					.FirstOrDefault(x => x.GetIPProperties().GatewayAddresses.Any(g => !g.Address.Equals(IPAddress.Any) && !g.Address.Equals(IPAddress.IPv6Any)));
			}
		}

		/// <summary>
		/// SetDns - Makes the given servers (in order) the interface's static DNS servers (Windows, through netsh).
		/// </summary>
		public static void SetDns(this NetworkInterface networkInterface, IPAddress[] dnsServers)
		{
			foreach (var family in new[] { AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 })
			{
				var context = family == AddressFamily.InterNetwork ? "ipv4" : "ipv6";
				var addresses = dnsServers.Where(x => x.AddressFamily == family).ToList();
				for (var i = 0; i < addresses.Count; i++)
				{
					WindowsCommand.Run("netsh", i == 0
						? $"interface {context} set dnsservers name=\"{networkInterface.Name}\" source=static address={addresses[i]} register=primary validate=no"
						: $"interface {context} add dnsservers name=\"{networkInterface.Name}\" address={addresses[i]} index={i + 1} validate=no");
				}
			}
		}
	}
}
