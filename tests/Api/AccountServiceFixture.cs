using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VpnAccountService;
using Xunit;
using ZALNEVEL.Api;

namespace CyviNor.Tests.Api
{
	/// <summary>
	/// The account service stand-in on 127.0.0.1 with a copy of its data; ApiSettings point both providers at it.
	/// Tests that use ApiClient join [Collection("AccountService")] (they share ApiSettings).
	/// </summary>
	public sealed class AccountServiceFixture : IDisposable
	{
		public AccountServiceFixture()
		{
			Service = Start(null);
			// The fixture never puts these back; a test that points them elsewhere must restore
			// the values it found, since the whole collection shares them.
			ApiSettings.CyviNorVpnApiBaseUrl = ApiSettings.LorleLioApiBaseUrl = Service.BaseUrl;
		}

		public AccountService Service { get; }

		/// <summary>Starts a stand-in on a free port over a copy of its data files (servers.json replaced when given).</summary>
		public static AccountService Start(string serversJson)
		{
			// Each start gets its own folder, so api/password rewriting accounts.json never
			// touches the shipped data or another running instance.
			var folder = Path.Combine(Path.GetTempPath(), "cyvinor-account-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			foreach (var file in Directory.GetFiles(AccountService.DefaultDataFolder))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
			if (serversJson != null)
				File.WriteAllText(Path.Combine(folder, "servers.json"), serversJson);

			var service = new AccountService(FreePort(), folder);
			service.Start();
			return service;
		}

		/// <summary>A port on 127.0.0.1 that nothing listens on.</summary>
		public static int FreePort()
		{
			// Port 0 lets the system choose an unused port; the probe is stopped so the service
			// can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose() => Service.Stop();
	}

	[CollectionDefinition("AccountService")]
	public class AccountServiceCollection : ICollectionFixture<AccountServiceFixture>
	{
	}
}
