using System;
using System.Threading.Tasks;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.ViewModel.Page;
using CyviNor.Tests.Api;
using CyviNor.Tests.Services;
using Xunit;

namespace CyviNor.Tests.ViewModels
{
	[Collection("AccountService")]
	public class AccountPageTests
	{
		private readonly UserProviderService _users;

		public AccountPageTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_users = JoinedServices.Get<UserProviderService>();
			_users.Logout();
		}

		[Fact]
		public async Task TheAccountPage_ShowsTheAccountTheServiceAnswers_AnExpiredOneAsExpired()
		{
			// The page is built before anybody logs in, so it has to follow later changes to the
			// service's User.
			var page = new AccountPageViewModel(new RecordingVpnService(), _users);

			_users.User = await ServerProviderServiceTests.LogIn();
			Assert.Equal(new[] { "demo@cyvinor.example", Strings.ACCOUNT_STATUS_ACTIVE, "Paid", new DateTime(2099, 12, 31).ToShortDateString() },
				new[] { page.Email, page.AccountStatus, page.Tier, page.RenewalDate });

			_users.Logout();
			_users.User = await ServerProviderServiceTests.LogIn("expired", "expired-password");
			// The expired account shows the expired status and tier, with its past renewal date.
			Assert.Equal(new[] { Strings.ACCOUNT_STATUS_EXPIRED, "Expired", new DateTime(2020, 1, 1).ToShortDateString() },
				new[] { page.AccountStatus, page.Tier, page.RenewalDate });
		}

		[Fact]
		public async Task LoggingOut_ForgetsTheSavedLogin_AndTheTrayShowsNobodyLoggedIn()
		{
			// The tray starts as logged in, so the false below shows that Logout changed it.
			var taskbar = new TaskbarViewModel(new RecordingVpnService(), _users, JoinedServices.Get<INetworkInfoService>()) { IsUserLoggedIn = true };
			var user = await ServerProviderServiceTests.LogIn();
			_users.User = user;
			var saved = JoinedServices.Authentication;
			(saved.Username, saved.Password, saved.AccessToken, saved.RefreshToken) = (user.Username, "demo-password", user.AccessToken, user.RefreshToken);

			_users.Logout();

			Assert.Null(_users.User);
			// new string[4] holds four nulls: all four saved fields end up null.
			Assert.Equal(new string[4], new[] { saved.Username, saved.Password, saved.AccessToken, saved.RefreshToken });
			Assert.False(taskbar.IsUserLoggedIn);
		}
	}
}
