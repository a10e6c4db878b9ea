using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;

namespace CyviNor.Tests.Api
{
	[Collection("AccountService")]
	public class ApiClientTests
	{
		/// <summary>
		/// Subscribes before the call so an answer raised during the await is caught, and fails
		/// when the call returns without raising one. Handlers stay subscribed, so on a reused
		/// client earlier ones still run, but each only sets its own captured variable.
		/// </summary>
		private static async Task<T> Answer<T>(Action<EventHandler<T>> subscribe, Func<Task> call) where T : EventArgs
		{
			T answer = null;
			subscribe((sender, e) => answer = e);
			await call();
			Assert.NotNull(answer);
			return answer;
		}

		private static Task<LoginResponseEventArgs> Login(ApiClient client, string username, string password) =>
			Answer<LoginResponseEventArgs>(h => client.LoginResponse += h, () => client.Login(new Dictionary<string, object>
			{
				{ ApiConstants.ARGUMENT_USERNAME, username }, { ApiConstants.ARGUMENT_PASSWORD, password }, { ApiConstants.ARGUMENT_KEY, "key" }
			}));

		private static Task<ServerListResponseEventArgs> FetchServerList(ApiClient client, string accessToken) =>
			Answer<ServerListResponseEventArgs>(h => client.ServerListResponse += h,
				() => client.FetchServerList(new Dictionary<string, object> { { "accessToken", accessToken } }));

		private static Task<AccessTokenRefreshedEventArgs> Refresh(ApiClient client, User user) =>
			Answer<AccessTokenRefreshedEventArgs>(h => client.AccessTokenRefreshedResponse += h, () => client.RefreshAccessToken(new Dictionary<string, object>
			{
				{ ApiConstants.ARGUMENT_REFRESH_TOKEN, user.RefreshToken }, { ApiConstants.ARGUMENT_ACCESS_TOKEN, user.AccessToken }
			}));

		[Fact]
		public async Task Login_AnswersTheAccountWithTokens_OrRefusesWrongCredentials()
		{
			var client = new ApiClient(ApiProviderType.CyviNorVpn);

			var login = await Login(client, "demo", "demo-password");
			Assert.Null(login.Exception);
			Assert.Equal("demo@cyvinor.example", login.User.Email);
			Assert.False(string.IsNullOrEmpty(login.User.AccessToken) || string.IsNullOrEmpty(login.User.RefreshToken));
			Assert.True(login.User.AccessTokenExpirationDate > DateTime.UtcNow);
			Assert.Equal(2, login.User.AccountType);
			Assert.Equal(new DateTime(2099, 12, 31), login.User.AccountExpirationDate.Date);

			Assert.IsType<ApiAuthenticationException>((await Login(client, "demo", "wrong")).Exception);
		}

		[Fact]
		public async Task RefreshAccessToken_IssuesNewTokens_AndAnswersNoContentForATokenNoLongerKnown()
		{
			var client = new ApiClient(ApiProviderType.CyviNorVpn);
			var user = (await Login(client, "trial", "trial-password")).User;

			var refreshed = await Refresh(client, user);
			Assert.Null(refreshed.Exception);
			Assert.NotEqual(user.AccessToken, refreshed.AccessToken);
			// The trial account answers type 1 from its accounts.json entry.
			Assert.Equal(1, refreshed.AccountType);

			Assert.IsType<ApiNoContentException>((await Refresh(client, user)).Exception);
		}

		[Fact]
		public async Task FetchServerList_AnswersTheCountryTree()
		{
			var client = new ApiClient(ApiProviderType.CyviNorVpn);
			var user = (await Login(client, "demo", "demo-password")).User;

			var list = await FetchServerList(client, user.AccessToken);
			Assert.Null(list.Exception);
			var frankfurt = list.Countries.Single(x => x.CountryCode == "DE").Cities.Single(x => x.Prefix == "de-fra");
			var server = frankfurt.Servers.First();
			var scrambled = server.ServerConfigurations.Single(x => x.ScrambleEnabled);
			Assert.Equal("DE", frankfurt.CountryCountryCode);
			// The client links each server back to the very city object that lists it, and each
			// configuration back to its server.
			Assert.Same(frankfurt, server.City);
			Assert.Equal(("de-fra-01", "127.0.0.11", 35, true), (server.Name, server.IPAddress, server.Capacity, server.IsOnline));
			Assert.Equal((VpnConnectionType.OpenVpn, VpnProtocolType.UDP, (ushort?)3074, OpenVpnCipher.Aes256, "cyvinor"),
				(scrambled.ConnectionType, scrambled.Protocol, scrambled.Port, scrambled.Cipher, scrambled.ScrambleWord));
			Assert.Same(server, scrambled.Server);
			// The flat lists match the totals over the tree, so no server or configuration is
			// dropped or doubled between the two.
			Assert.Equal(list.Servers.Count, list.Cities.Sum(x => x.Servers.Count));
			Assert.Equal(list.ServerConfigurations.Count, list.Servers.Sum(x => x.ServerConfigurations.Count));
			// Compared in UTC so the result does not depend on the machine's time zone.
			Assert.Equal(new DateTime(2030, 6, 1, 2, 0, 0), list.Servers.Single(x => x.Name == "de-ber-01").ScheduledMaintenanceDate.ToUniversalTime());
		}

		[Fact]
		public async Task UnreadableAnswer_GivesApiInvalidResponseException()
		{
			// Login still works because accounts.json is untouched. api/servers returns this HTML
			// with status 200. serverlist.json parses servers.json, so that request fails with 500
			// and no body.
			var broken = AccountServiceFixture.Start("<html>maintenance</html>");
			// Kept so the finally block can restore the fixture's URL for the rest of the
			// collection.
			var baseUrl = ApiSettings.CyviNorVpnApiBaseUrl;
			try
			{
				ApiSettings.CyviNorVpnApiBaseUrl = ApiSettings.LorleLioApiBaseUrl = broken.BaseUrl;
				var client = new ApiClient(ApiProviderType.CyviNorVpn);
				var user = (await Login(client, "demo", "demo-password")).User;

				Assert.IsType<ApiInvalidResponseException>((await FetchServerList(client, user.AccessToken)).Exception);
				Assert.IsType<ApiInvalidResponseException>((await FetchServerList(new ApiClient(ApiProviderType.LorleLio), null)).Exception);

				// LorleLio reads no answer (nothing listening) as an unreadable one.
				ApiSettings.LorleLioApiBaseUrl = "http://127.0.0.1:" + AccountServiceFixture.FreePort() + "/";
				Assert.IsType<ApiInvalidResponseException>((await Login(new ApiClient(ApiProviderType.LorleLio), "demo", "demo-password")).Exception);
			}
			finally
			{
				ApiSettings.CyviNorVpnApiBaseUrl = ApiSettings.LorleLioApiBaseUrl = baseUrl;
				broken.Stop();
			}
		}

		[Fact]
		public async Task LorleLio_LoginAndServerList()
		{
			var client = new ApiClient(ApiProviderType.LorleLio);

			Assert.Equal("demo", (await Login(client, "demo", "demo-password")).User.Username);
			Assert.IsType<ApiAuthenticationException>((await Login(client, "demo", "wrong")).Exception);

			var germany = (await FetchServerList(client, null)).Countries.Single(x => x.CountryCode == "DE");
			Assert.Equal("Germany", germany.Name);
			Assert.Equal("127.0.0.11", germany.Cities.Single(x => x.Name == "Frankfurt").Servers.Single(x => x.Name == "de-fra-01").IPAddress);
		}
	}
}
