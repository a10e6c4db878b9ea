/*
 * Drives the login page: the constructor wires up the commands, subscribes to the user service's
 * failed-authentication and logout events, and can start a login at once from stored credentials.
 * LoginExecute runs the login sequence: authenticate or refresh the token, load and refresh the
 * server list, ping servers, persist, then switch the root view. ShowError is the single error
 * path, used by both the command and the failed-authentication handler; it records through
 * _error_set that a message is already showing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.JotSettings;
using CyviNor.Client.Messages;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.Views;
using CyviNor.Client.Views.Standard.Elements;
using Jot;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Entity;
using Application = System.Windows.Application;
using ForgotPasswordDialog = CyviNor.Client.Views.Standard.Elements.ForgotPasswordDialog;

namespace CyviNor.Client.ViewModel.Page
{
	public class LoginPageViewModel : ViewModelBase
	{
		private Visibility _errorVisibility;
		private string _error;

		private readonly ServerProviderService _serverProviderService;
		private readonly UserProviderService _userProviderService;
		private readonly ISettingsProviderService _settingsProviderService;
		private bool _rememberMe;

		/// <summary>
		/// Counts ApiAuthenticationException failures only; it goes back to zero each time it
		/// reaches 3 and the forgot-password UI opens.
		/// </summary>
		private int _failedAuthenticationCount;

		/// <summary>
		/// Set when the forgot-password view is opened as a modal in the simple window, so the next
		/// ShowError skips DismissCurrentModal once and leaves that view open.
		/// </summary>
		private bool _smallWindow;
		/// <summary>
		/// Reset at the start of each login attempt and set by ShowError, so the catch in
		/// LoginExecute keeps a message that was already shown during the attempt.
		/// </summary>
		private bool _error_set;
		private bool _dialog_presented;

		private AuthenticationSettings _authenticationSettings;
		private TrackingConfiguration _trackingConfiguration;
		private string _username;
		private string _password;
		private bool _isLoginInProgress;
		private ICommand _loginCommand;
		private ICommand _forgotPasswordCommand;
		private ICommand _signupCommand;

		public string Username
		{
			get => _username;
			set => _username = value;
		}

		public string Password
		{
			get => _password;
			set => _password = value;
		}

		public bool RememberMe
		{
			get => _rememberMe;
			set
			{
				_rememberMe = value;
				RaisePropertyChanged(nameof(RememberMe));
			}
		}

		public string Error
		{
			get => _error;
			set
			{
				_error = value;
				RaisePropertyChanged(nameof(Error));
			}
		}

		public bool IsLoginInProgress
		{
			get => _isLoginInProgress;
			set
			{
				_isLoginInProgress = value;
				RaisePropertyChanged(nameof(IsLoginInProgress));
			}
		}

		public Visibility ErrorVisibility
		{
			get => _errorVisibility;
			set
			{
				_errorVisibility = value;
				RaisePropertyChanged(nameof(ErrorVisibility));
			}
		}

		public ICommand LoginCommand
		{
			get => _loginCommand;
			internal set => _loginCommand = value;
		}

		public ICommand ForgotPasswordCommand
		{
			get => _forgotPasswordCommand;
			internal set => _forgotPasswordCommand = value;
		}

		public ICommand SignupCommand
		{
			get => _signupCommand;
			internal set => _signupCommand = value;
		}

		public LoginPageViewModel(
			UserProviderService userProviderService,
			ServerProviderService serverProviderService,
			ISettingsProviderService settingsProviderService,
			AuthenticationSettings authenticationSettings,
			TrackingConfiguration trackingConfiguration)
		{
			_errorVisibility = Visibility.Hidden;
			_error = string.Empty;
			_username = string.Empty;
			_password = string.Empty;

			_userProviderService = userProviderService;
			_settingsProviderService = settingsProviderService;
			_userProviderService.UserFailedAuthentication += UserProviderServiceOnUserFailedAuthentication;
			_userProviderService.UserLoggedOut += UserProviderServiceOnUserLoggedOut;

			_serverProviderService = serverProviderService;

			_authenticationSettings = authenticationSettings;
			_trackingConfiguration = trackingConfiguration;

			LoginCommand = new RelayCommand<object>(LoginExecute);
			ForgotPasswordCommand = new RelayCommand(() =>
			{
				ProcessExtensions.LaunchUrl("https://account.example/reset-password");
			}, () => true);
			SignupCommand = new RelayCommand(() =>
			{
				ProcessExtensions.LaunchUrl("https://account.example/signup");
			}, () => true);

			// A user already held by the service is passed as the command parameter, which sends
			// LoginExecute down the token-refresh path. The fields are filled only when the
			// restore file exists alongside both credentials.
			if(_userProviderService.User != null)
			{
				if(_userProviderService.User.Username != null && _userProviderService.User.Password != null &&
				   File.Exists(Path.Combine(SettingsUtil.ApplicationDataDirectory, "user_restore_file")))
				{
					Username = _userProviderService.User.Username;
					Password = _userProviderService.User.Password;
					RememberMe = true;
				}

				LoginCommand.Execute(_userProviderService.User);
			}
			else if(_authenticationSettings.Username != null && _authenticationSettings.Password != null)
			{
				Username = _authenticationSettings.Username;
				Password = _authenticationSettings.Password;
				RememberMe = true;

				LoginCommand.Execute(null);
			}
		}

		private void UserProviderServiceOnUserLoggedOut(object sender, EventArgs eventArgs)
		{
			// Clearing the credentials and the in-progress flag returns the page to a blank state
			// after logout.
			Username = null;
			Password = null;
			RememberMe = false;
			IsLoginInProgress = false;
		}

		private void UserProviderServiceOnUserFailedAuthentication(object sender, ExceptionEventArgs exceptionEventArgs)
		{
			if (exceptionEventArgs.Error is ApiAuthenticationException)
			{
				_failedAuthenticationCount++;
				// Example: the third authentication failure opens the forgot-password UI and
				// resets the count to 0, so the sixth opens it again. Every failure, counted or
				// not, still reaches ShowError below.
				if (_failedAuthenticationCount >= 3)
				{
					_failedAuthenticationCount = 0;

					if (Application.Current.MainWindow is SimpleWindow)
					{
						_smallWindow = true;
						((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new Views.Standard.Elements.ModalView(new Views.Simple.Elements.ForgotPasswordUserControl()));
					}
					else
					{
						new ForgotPasswordDialog { Owner = Application.Current.MainWindow }.ShowDialog();
					}
				}
				
			}

			ShowError(exceptionEventArgs.Error.Message);
		}

		public async void LoginExecute(object commandParameter)
		{
			try
			{
				_error_set = false;
				IsLoginInProgress = true;

				// A PasswordBox parameter means the user submitted the form, so the password is
				// read from the box. Only this path checks for empty credentials; the automatic
				// logins skip the check.
				if(commandParameter is PasswordBox)
				{
					Password = ((PasswordBox) commandParameter).Password;

					if(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
					{
						ShowError(Strings.ERROR_EMPTY_USERPASS);
						return;
					}
				}

				Error = String.Empty;

				ModalPresenter.PresentProgressModal(Strings.LOGGING_IN);

				User user = null;

				// Only a User parameter reuses the service's user; all other parameters
				// authenticate with the page's Username and Password.
				if(commandParameter is User)
				{
					user = _userProviderService.User;
				}

				if(user == null)
				{
					user = await _userProviderService.Authenticate(Username, Password);
				}
				else
				{
					await _userProviderService.RefreshToken();
				}

				ModalPresenter.UpdateProgressModalStatusText(Strings.UPDATING_SERVERS);

				await _serverProviderService.ReadFromDb(user);
				// A failed API refresh doesn't stop the login, and the servers already read from
				// the database are used.
				try
				{
					await _serverProviderService.RefreshFromApi(user);
				}
				catch{}
				
				// An empty country list after both loads makes the code copy the default database
				// and read it again, then tell the user.
				if (_serverProviderService.Countries.Count == 0)
				{
					_serverProviderService.CopyDefaultDatabase(user);

					await _serverProviderService.ReadFromDb(user);

					MessageBox.Show(
						Strings.CORRUPT_SETTINGS_EXCEPTION,
						Application.Current?.MainWindow.Title,
						MessageBoxButton.OK,
						MessageBoxImage.Asterisk);
				}

				ModalPresenter.UpdateProgressModalStatusText(Strings.PINGING_SERVERS);

				Task pingTask = _serverProviderService.PingAllPops();

				// Waits at most 5 seconds for pinging. Task.WhenAny doesn't cancel the ping task,
				// so it may keep running after the login goes on.
				Task done = await Task.WhenAny(pingTask, Task.Delay(TimeSpan.FromSeconds(5)));

				if(done != pingTask)
				{
					_serverProviderService.SortCountriesByPing();
				}

				await _serverProviderService.CommitToDb(user);
				
				// The last user and the tracking configuration are written only when RememberMe is
				// set.
				if (RememberMe)
				{
					await _userProviderService.WriteLastLoggedInUser();

					_trackingConfiguration.Persist();
				}

				// Client settings are loaded only after the country list is final, because they
				// receive it.
				_settingsProviderService.LoadClientSettings(_serverProviderService.Countries.ToList());

				SimpleIoc.Default.GetInstance<TaskbarViewModel>().IsUserLoggedIn = true;

				// Switching the root view to the main container is the last step, reached only if
				// nothing above threw.
				Messenger.Default.Send(new ChangeRootViewMessage(ChangeRootViewType.MAIN_CONTAINER));
			}
			catch(Exception e)
			{
				// Errors raised after ShowError has already run in this attempt don't replace the
				// message shown first.
				if(!_error_set)
				{
					ShowError(e.Message);
				}
			}
		}

		private void ShowError(string error)
		{
			_error_set = true;
			ErrorVisibility = Visibility.Visible;
			Error = error;

			if(_smallWindow)
			{
				_smallWindow = false;
			}
			else
			{
				ModalPresenter.DismissCurrentModal();
			}

			// Shows, restores and activates the main window so the error can be seen even if the
			// window was hidden or minimized.
			if(Application.Current?.MainWindow != null)
			{
				Application.Current.MainWindow.Show();
				Application.Current.MainWindow.WindowState = WindowState.Normal;
				Application.Current.MainWindow.Activate();
			}

			IsLoginInProgress = false;
		}
	}
}
