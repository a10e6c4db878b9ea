using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyviNor.Client;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Tests.Api;
using CyviNor.Tests.Zalnevel;
using Xunit;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Data.Entity;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class UserProviderServiceTests
	{
		private readonly UserProviderService _users;

		public UserProviderServiceTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_users = JoinedServices.Get<UserProviderService>();
			// The user service is shared, so each test starts with nobody logged in.
			_users.Logout();
		}

		// The login page's order: authenticate, then load the user's server database (made from the template when missing).
		private async Task<User> LogIn()
		{
			var user = await _users.Authenticate("demo", "demo-password");
			JoinedServices.InstallContext();
			await JoinedServices.Get<ServerProviderService>().ReadFromDb(user);
			JoinedServices.InstallContext();
			return user;
		}

		[SqliteFact]
		public async Task Login_GivesTheUserWithTokens_AndWritesTheLastLoggedInUser()
		{
			var user = await LogIn();

			Assert.Same(user, _users.User);
			Assert.Equal("demo-password", user.Password);
			Assert.False(string.IsNullOrEmpty(user.AccessToken) || string.IsNullOrEmpty(user.RefreshToken));

			await _users.WriteLastLoggedInUser();
			// Persist has to run first so the tokens are on disk when the file is read below.
			JoinedServices.Tracking.Persist();
			var saved = JoinedServices.Authentication;
			Assert.Equal(new[] { "demo", "demo-password", user.AccessToken, user.RefreshToken },
				new[] { saved.Username, saved.Password, saved.AccessToken, saved.RefreshToken });
			Assert.Contains(user.RefreshToken, File.ReadAllText(Path.Combine(SettingsUtil.ApplicationDataDirectory, "ApplicationSettings.json")));
			// The access token is also stored in the user's own database, which holds exactly one
			// user.
			using (var db = new VpnContext(SettingsUtil.GetUserSettingsConnectionString("demo")))
				Assert.Equal(user.AccessToken, db.Users.Single().AccessToken);
		}

		[Fact]
		public async Task WrongCredentials_RaiseUserFailedAuthentication_AndLogNobodyIn()
		{
			Exception failure = null;
			EventHandler<ExceptionEventArgs> failed = (sender, e) => failure = e.Error;
			_users.UserFailedAuthentication += failed;
			try
			{
				await Assert.ThrowsAsync<ApiAuthenticationException>(() => _users.Authenticate("demo", "wrong"));
			}
			finally
			{
				// The service outlives this test, so the handler is removed even when the assert
				// fails.
				_users.UserFailedAuthentication -= failed;
			}

			Assert.IsType<ApiAuthenticationException>(failure);
			Assert.Null(_users.User);
		}

		[SqliteFact]
		public async Task WhenTheServiceAnswersNothing_TheLoginIsLetThrough_AsWritten()
		{
			var standInUrl = ApiSettings.CyviNorVpnApiBaseUrl;
			// Nothing listens on a free port. The service is built while the URL points there, and
			// the URL is restored straight away for the other tests.
			ApiSettings.CyviNorVpnApiBaseUrl = "http://127.0.0.1:" + AccountServiceFixture.FreePort() + "/";
			var users = new UserProviderService();
			ApiSettings.CyviNorVpnApiBaseUrl = standInUrl;

			var user = await users.Authenticate("someone", "any-password");

			// With no answer, the user comes back with the credentials as typed, AccountType 4 and
			// no access token.
			Assert.Equal(new object[] { "someone", "any-password", 4, null }, new object[] { user.Username, user.Password, user.AccountType, user.AccessToken });
		}

		[DesktopFact]
		public async Task RefreshToken_TakesNewTokens_AndWritesThem()
		{
			var user = await LogIn();
			var oldAccessToken = user.AccessToken;

			await _users.RefreshToken();

			Assert.NotEqual(oldAccessToken, user.AccessToken);
			// The handler writes asynchronously, so the saved token is read after a pause.
			await Task.Delay(500); // the refreshed user is written by the UserRefreshTokenUpdated handler
			Assert.Equal(user.AccessToken, JoinedServices.Authentication.AccessToken);
		}
	}
}
