using System;
using System.IO;
using System.Linq;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;

namespace CyviNor.Tests.Zalnevel
{
	public class OpenVpnConfigurationTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own directory, and
		/// Dispose removes it.
		/// </summary>
		private readonly string _directory = Path.Combine(Path.GetTempPath(), "zalnevel-" + Guid.NewGuid().ToString("N"));
		private readonly User _user = new User { Username = "alice", Password = "secret" };

		public void Dispose()
		{
			// The directory exists only if a test wrote into it.
			if (Directory.Exists(_directory)) Directory.Delete(_directory, true);
		}

		/// <summary>
		/// Each constructor call rewrites client.ovpn. Calling Lines again after a construction
		/// reads the latest file.
		/// </summary>
		private string[] Lines() => File.ReadAllLines(Path.Combine(_directory, "client.ovpn"));

		[Fact]
		public void ServerAndConfiguration_WriteTheirConfigurationFile()
		{
			var server = TestData.Country().Cities[0].Servers[0];
			var configuration = server.ServerConfigurations[0];
			configuration.ScrambleEnabled = true;
			configuration.ScrambleWord = "w0rd";

			// The constructor writes the file. The object itself is not kept.
			new OpenVpnConfiguration(_user, server, configuration, _directory, _directory, "client.ovpn", "ca.crt");

			var lines = Lines();
			// ServerConfigurations[0] is the UDP configuration (id 1) in TestData.
			Assert.Contains("proto udp", lines);
			Assert.Contains("remote 127.0.0.1 1194", lines);
			Assert.Contains("cipher AES-256-CBC", lines);
			Assert.Contains("auth SHA256", lines);
			Assert.Contains("tls-cipher TLS-DHE-RSA-WITH-AES-256-CBC-SHA:TLS-DHE-DSS-WITH-AES-256-CBC-SHA:TLS-RSA-WITH-AES-256-CBC-SHA", lines);
			Assert.Contains("scramble obfuscate w0rd", lines);
			Assert.Contains($"ca \"{Path.Combine(_directory, "ca.crt")}\"", lines);
		}

		[Fact]
		public void City_ConnectsToTheLeastLoadedUsableServer()
		{
			var city = TestData.Country().Cities[0];

			new OpenVpnConfiguration(_user, city, VpnProtocolType.TCP, OpenVpnCipher.Aes256, _directory, _directory, "client.ovpn");
			// de-fra-2 (Capacity 10) is chosen over de-fra-1 (Capacity 40).
			Assert.Contains("remote 127.0.0.2 1194", Lines());
			Assert.Contains("proto tcp", Lines());
			Assert.DoesNotContain(Lines(), x => x.StartsWith("scramble"));

			// Hiding every configuration of de-fra-2 leaves it unusable, so the choice falls back
			// to de-fra-1.
			city.Servers.Single(x => x.Name == "de-fra-2").ServerConfigurations.ForEach(x => x.IsHidden = true);
			new OpenVpnConfiguration(_user, city, VpnProtocolType.TCP, OpenVpnCipher.Aes256, _directory, _directory, "client.ovpn");
			Assert.Contains("remote 127.0.0.1 1194", Lines());
		}

		[Fact]
		public void CityAndCountry_NameTheCaFileBesideTheConfiguration()
		{
			var country = TestData.Country();
			// The city and country constructors take no CA file name, yet the file must still name
			// ca.crt in the configuration folder.
			var ca = $"ca \"{Path.Combine(_directory, "ca.crt")}\"";

			new OpenVpnConfiguration(_user, country.Cities[0], VpnProtocolType.UDP, OpenVpnCipher.Aes256, _directory, _directory, "client.ovpn");
			Assert.Contains(ca, Lines());
			new OpenVpnConfiguration(_user, country, VpnProtocolType.UDP, OpenVpnCipher.Aes256, _directory, _directory, "client.ovpn");
			Assert.Contains(ca, Lines());
		}
	}
}
