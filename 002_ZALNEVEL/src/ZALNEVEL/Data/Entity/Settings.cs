#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using ZALNEVEL.Network.Dns;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// Settings - The framework-wide settings chosen by the user.
	/// </summary>
	[Table("Settings")]
	public class Settings
	{
		public int SettingsId { get; set; }

		public bool AutomaticReconnectOnClientDisconnect { get; set; }

		public bool BlockLanTraffic { get; set; }

		public bool KillSwitch { get; set; }

		public DnsServerType PreferredDnsServerType { get; set; }

		public bool PreventDnsLeaks { get; set; }

		public bool PreventIPv6Traffic { get; set; }

		public bool PreventSystemSplitTunneling { get; set; }

		public string PrimaryDns { get; set; }

		public string SecondaryDns { get; set; }

		/// <summary>
		/// GetCustomDnsAddressList - The third-party DNS servers (primary, then secondary) that parse as IP addresses.
		/// </summary>
		public List<IPAddress> GetCustomDnsAddressList()
		{
			var addresses = new List<IPAddress>();
			foreach (var dns in new[] { PrimaryDns, SecondaryDns })
			{
				if (IPAddress.TryParse(dns, out var address))
				{
					addresses.Add(address);
				}
			}
			return addresses;
		}
	}
}
