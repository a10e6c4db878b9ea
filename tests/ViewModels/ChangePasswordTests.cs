using System;
using System.Threading.Tasks;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Tests.Api;
using CyviNor.Tests.Services;
using GalaSoft.MvvmLight.Command;
using Xunit;

namespace CyviNor.Tests.ViewModels
{
	[Collection("AccountService")]
	public class ChangePasswordTests
	{
		private readonly UserProviderService _users;
		private readonly ChangePasswordDialogViewModel _dialog;

		public ChangePasswordTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_users = JoinedServices.Get<UserProviderService>();
			_dialog = new ChangePasswordDialogViewModel(_users);
		}

		// Signs "expired" in at the stand-in (the account no other test uses) and gives the user service its session.
		private async Task LogIn(string password)
		{
			var user = await ServerProviderServiceTests.LogIn("expired", password);
			// Logout clears whatever session an earlier step left before the new user is given to
			// the service.
			_users.Logout();
			_users.User = user;
		}

		// Runs the dialog's Change button; true when the dialog closed, false when it showed an error.
		private async Task<bool> Change(string current, string changed, string confirmed)
		{
			// Either a close or an error settles this. TrySetResult lets a later event pass
			// without throwing.
			var finished = new TaskCompletionSource<bool>();
			_dialog.CloseModalCommand = new RelayCommand(() => finished.TrySetResult(true));
			_dialog.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(_dialog.Error) && !string.IsNullOrEmpty(_dialog.Error))
					finished.TrySetResult(false);
			};
			(_dialog.CurrentPassword, _dialog.NewPassword, _dialog.ConfirmPassword) = (current, changed, confirmed);

			JoinedServices.InstallContext();
			_dialog.ChangePasswordCommand.Execute(null);
			// The test fails after 30 s rather than hanging if the dialog neither closes nor shows
			// an error.
			Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(TimeSpan.FromSeconds(30))));
			return finished.Task.Result;
		}

		[Fact]
		public async Task MatchingConfirmation_ChangesThePasswordAtTheService_AndClosesTheDialog()
		{
			await LogIn("expired-password");

			Assert.True(await Change("expired-password", "new-password", "new-password"));
			Assert.Equal("new-password", _users.User.Password);
			Assert.Null(_dialog.CurrentPassword);

			await LogIn("new-password");
			Assert.NotNull(_users.User);
			// The password is changed back so that "expired" keeps expired-password for the other
			// tests.
			Assert.True(await Change("new-password", "expired-password", "expired-password"));
		}

		[Fact]
		public async Task ConfirmationThatDoesNotMatch_IsToldToTheUser_AndNothingIsSent()
		{
			await LogIn("expired-password");

			Assert.False(await Change("expired-password", "new-password", "new-passwort"));
			Assert.Equal(Strings.CHANGE_PASSWORD_DIALOG_PASSWORDS_DO_NOT_MATCH, _dialog.Error);

			// Signing in with the old password still works, which shows the password was never
			// changed.
			await LogIn("expired-password");
			Assert.NotNull(_users.User);
		}

		[Fact]
		public async Task WrongCurrentPassword_IsRefusedByTheService_AndTheDialogStaysOpen()
		{
			await LogIn("expired-password");

			Assert.False(await Change("wrong", "new-password", "new-password"));
			Assert.Equal(ZALNEVEL.Resources.Strings.AUTHENTICATION_INVALID_CREDENTIALS, _dialog.Error);
			// A refused change leaves the session's password as it was.
			Assert.NotEqual("new-password", _users.User.Password);
		}
	}
}
