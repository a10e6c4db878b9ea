#region Using Directives

using System.Net;
using ZALNEVEL.Data.Entity;

#endregion

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// RasConfiguration - A PPTP, L2TP or SSTP connection through Windows' RAS dialer: the phone-book entry to dial and the credentials.
	/// </summary>
	public class RasConfiguration : IVpnConfiguration
	{
		public RasConfiguration(User User, Server Server, ServerConfiguration ServerConfiguration, string PhoneBookName, string EntryName, VpnConnectionType ConnectionType)
		{
			Credentials = new NetworkCredential(User.Username, User.Password);
			ServerAddress = Server.IPAddress;
			this.PhoneBookName = PhoneBookName;
			this.EntryName = EntryName;
			this.ConnectionType = ConnectionType;
		}

		public VpnConnectionType ConnectionType { get; }

		public NetworkCredential Credentials { get; }

		/// <summary>
		/// The server to dial (host name or IP address).
		/// </summary>
		public string ServerAddress { get; }

		/// <summary>
		/// The name of the phone-book file the entry is written to.
		/// </summary>
		public string PhoneBookName { get; }

		public string EntryName { get; }
	}
}
