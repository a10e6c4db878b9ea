#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// Server - A VPN server of a city. Two servers are the same server when their names match
	/// (the merge of a new server list takes over a changed IP address).
	/// </summary>
	[Table("Server")]
	public class Server
	{
		public string Name { get; set; }

		public string IPAddress { get; set; }

		public string CityPrefix { get; set; }

		public string CityCountryCountryCode { get; set; }

		public City City { get; set; }

		public int? Capacity { get; set; }

		public bool IsOnline { get; set; }

		public bool IsHidden { get; set; }

		public int? PingResponseTime { get; set; }

		public DateTime ScheduledMaintenanceDate { get; set; }

		public DateTime LastConnectedDate { get; set; }

		public List<ServerConfiguration> ServerConfigurations { get; set; } = new List<ServerConfiguration>();

		public override bool Equals(object obj)
		{
			return obj is Server other && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}
	}
}
