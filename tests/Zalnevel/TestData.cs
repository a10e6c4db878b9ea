using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;

namespace CyviNor.Tests.Zalnevel
{
	/// <summary>A small server list: Germany / Frankfurt with two servers and their OpenVPN configurations.</summary>
	internal static class TestData
	{
		/// <summary>
		/// Each call builds a new graph, so tests can change it (ScrambleEnabled, IsHidden) without
		/// affecting each other.
		/// </summary>
		public static Country Country()
		{
			var country = new Country { CountryCode = "DE", Name = "Germany" };
			var city = new City { Prefix = "de-fra", CountryCountryCode = "DE", Country = country, Name = "Frankfurt" };
			country.Cities.Add(city);
			// The capacities 40 and 10 differ so that least-loaded selection picks de-fra-2. The
			// distinct IPs show which server was chosen.
			city.Servers.Add(Server(city, "de-fra-1", "127.0.0.1", 40));
			city.Servers.Add(Server(city, "de-fra-2", "127.0.0.2", 10));
			return country;
		}

		private static Server Server(City city, string name, string ip, int capacity)
		{
			// Key columns are set alongside the navigation properties, matching what the SQLite
			// round trip saves.
			var server = new Server { Name = name, IPAddress = ip, City = city, CityPrefix = city.Prefix, CityCountryCountryCode = city.CountryCountryCode, Capacity = capacity, IsOnline = true };
			// UDP comes first with id 1 and TCP second with id 2. Tests use index [0] for UDP and
			// look up id 2 for TCP.
			server.ServerConfigurations.Add(Configuration(server, 1, VpnProtocolType.UDP, capacity));
			server.ServerConfigurations.Add(Configuration(server, 2, VpnProtocolType.TCP, capacity));
			return server;
		}

		private static ServerConfiguration Configuration(Server server, int id, VpnProtocolType protocol, int capacity)
		{
			return new ServerConfiguration
			{
				ServerConfigurationId = id, Server = server, ServerName = server.Name, ServerIPAddress = server.IPAddress,
				ConnectionType = VpnConnectionType.OpenVpn, Protocol = protocol, Port = 1194, Cipher = OpenVpnCipher.Aes256, Capacity = capacity
			};
		}
	}
}
