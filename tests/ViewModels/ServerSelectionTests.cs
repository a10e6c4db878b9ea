using System.Linq;
using CyviNor.Client.Data.Entity;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.ViewModel.Page;
using CyviNor.Tests.Api;
using CyviNor.Tests.Services;
using CyviNor.Tests.Zalnevel;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;

namespace CyviNor.Tests.ViewModels
{
	[Collection("AccountService")]
	public class ServerSelectionTests
	{
		private readonly ServerProviderService _servers;
		/// <summary>
		/// TestData's Germany has Frankfurt as its first city, and the asserts below rely on its
		/// server de-fra-2 with configuration 1.
		/// </summary>
		private readonly Country _germany = TestData.Country();
		private readonly Country _france = new Country { CountryCode = "FR", Name = "France" };

		public ServerSelectionTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_servers = new ServerProviderService(JoinedServices.Get<NetworkConnectivityService>());

			// France first: Paris answers faster than Frankfurt, with one server offering PPTP and OpenVPN/UDP with AES-128.
			var paris = new City { Prefix = "fr-par", CountryCountryCode = "FR", Country = _france, Name = "Paris", PingResponseTime = 20 };
			var server = new Server { Name = "fr-par-1", IPAddress = "127.0.0.3", City = paris, Capacity = 50, IsOnline = true };
			// Configuration ids 3 and 4 are what the BestConfiguration asserts look for.
			server.ServerConfigurations.Add(new ServerConfiguration { ServerConfigurationId = 3, Server = server, ConnectionType = VpnConnectionType.PPTP });
			server.ServerConfigurations.Add(new ServerConfiguration { ServerConfigurationId = 4, Server = server, Protocol = VpnProtocolType.UDP, Cipher = OpenVpnCipher.Aes128 });
			paris.Servers.Add(server);
			_france.Cities.Add(paris);
			// At 30 ms Frankfurt is slower than Paris at 20 ms.
			_germany.Cities[0].PingResponseTime = 30;
			// France is added first, so the unfiltered list reads Paris, then Frankfurt.
			_servers.Countries.Add(_france);
			_servers.Countries.Add(_germany);
		}

		[Fact]
		public void FilterSearch_MatchesCountryCityOrServerName_WithinTheChosenCountryAndProtocol()
		{
			var filter = new FilterServerListViewModel(new RecordingVpnService(), _servers);
			string[] Found() => filter.Cities.Select(x => x.Name).ToArray();

			Assert.Equal(new[] { "Paris", "Frankfurt" }, Found());
			// The search ignores case and matches country names ("germ"), city names ("PAR") and
			// server names ("de-fra-2").
			filter.CurrentFilter = "germ";
			Assert.Equal(new[] { "Frankfurt" }, Found());
			filter.CurrentFilter = "PAR";
			Assert.Equal(new[] { "Paris" }, Found());
			filter.CurrentFilter = "de-fra-2";
			Assert.Equal(new[] { "Frankfurt" }, Found());

			// A null filter clears the text search.
			filter.CurrentFilter = null;
			filter.SelectedCountry = _germany;
			Assert.Equal(new[] { "Frankfurt" }, Found());
			filter.SelectedCountry = null;
			filter.SelectedProtocol = VpnConnectionType.PPTP;
			// Only Paris offers PPTP.
			Assert.Equal(new[] { "Paris" }, Found());
			filter.SelectedProtocol = VpnConnectionType.OpenVpn;
			filter.SelectedLatencyFilter = FilterServerListViewModel.LatencyFilterEnum.ZERO_TO_FIFTY_MS;
			// Both cities offer OpenVPN and answer within 50 ms (20 and 30).
			Assert.Equal(new[] { "Paris", "Frankfurt" }, Found());
		}

		[Fact]
		public void FilterBestConfiguration_IsTheFastestCitysLeastLoadedServer_WithAMatchingConfiguration()
		{
			var filter = new FilterServerListViewModel(new RecordingVpnService(), _servers);

			// With no filter, the fastest city is Paris, and its PPTP configuration (id 3) wins.
			Assert.Equal(3, filter.BestConfiguration.ServerConfigurationId);

			filter.SelectedProtocol = VpnConnectionType.OpenVpn;
			Assert.Equal(4, filter.BestConfiguration.ServerConfigurationId);

			filter.SelectedCipher = OpenVpnCipher.Aes256;
			// Paris offers AES-128 only, so the choice falls back to Frankfurt.
			Assert.Equal(("de-fra-2", 1), (filter.BestConfiguration.Server.Name, filter.BestConfiguration.ServerConfigurationId));

			filter.SelectedCountry = _france;
			// France has no configuration that matches, and the choice does not fall back to
			// another country: it is null.
			Assert.Null(filter.BestConfiguration);
		}

		[Fact]
		public void FilterBestConfiguration_PassesOverACityNotPingedYet()
		{
			// A city with no ping is passed over even though every other filter would allow it.
			_france.Cities[0].PingResponseTime = null;
			var filter = new FilterServerListViewModel(new RecordingVpnService(), _servers);

			Assert.Equal(("de-fra-2", 1), (filter.BestConfiguration.Server.Name, filter.BestConfiguration.ServerConfigurationId));
		}

		[Fact]
		public void QuickConnect_SelectsTheLastConnectedCountryAndCity_AsTheVpnServiceStoresThem()
		{
			var settings = JoinedServices.Get<ISettingsProviderService>();
			// The settings service is shared, so these four values are restored in finally.
			var saved = (settings.StartupType, settings.LastConnectedCountry, settings.LastConnectedCity, settings.LastConnectedServer);
			try
			{
				// VpnService stores the connected city's prefix and its country's code.
				(settings.StartupType, settings.LastConnectedCountry, settings.LastConnectedCity, settings.LastConnectedServer) =
					(StartupType.NO_CONNECT, "DE", "de-fra", null);

				new QuickConnectPageViewModel(new RecordingVpnService(), _servers, settings);

				// The stored codes must resolve to the very objects in _servers' list, not to
				// copies.
				Assert.Same(_germany, _servers.SelectedCountry);
				Assert.Same(_germany.Cities[0], _servers.SelectedCity);
			}
			finally
			{
				(settings.StartupType, settings.LastConnectedCountry, settings.LastConnectedCity, settings.LastConnectedServer) = saved;
			}
		}
	}
}
