#region Using Directives

using System.ComponentModel.DataAnnotations.Schema;
using ZALNEVEL.Vpn;

#endregion

namespace ZALNEVEL.Data.Entity
{
	/// <summary>
	/// ServerConfiguration - One way to connect to a server: connection type, protocol, port, cipher and scrambling.
	/// </summary>
	[Table("ServerConfiguration")]
	public class ServerConfiguration
	{
		public int ServerConfigurationId { get; set; }

		public string ServerName { get; set; }

		public string ServerIPAddress { get; set; }

		public Server Server { get; set; }

		public VpnConnectionType ConnectionType { get; set; }

		public VpnProtocolType Protocol { get; set; }

		/// <summary>
		/// The port; null when the server list names none (the client then picks one).
		/// </summary>
		[NotMapped]
		public ushort? Port { get; set; }

		/// <summary>
		/// Port as stored in the database (EF6 maps no unsigned types).
		/// </summary>
		[Column("Port")]
		public int? PortNumber
		{
			get { return Port; }
			set { Port = (ushort?)value; }
		}

		public OpenVpnConfiguration.OpenVpnCipher Cipher { get; set; }

		public int? Capacity { get; set; }

		public bool ScrambleEnabled { get; set; }

		public string ScrambleWord { get; set; }

		public bool IsHidden { get; set; }

		public override bool Equals(object obj)
		{
			return obj is ServerConfiguration other && other.ServerConfigurationId == ServerConfigurationId && other.ServerName == ServerName;
		}

		public override int GetHashCode()
		{
			return ServerConfigurationId ^ (ServerName?.GetHashCode() ?? 0);
		}
	}
}
