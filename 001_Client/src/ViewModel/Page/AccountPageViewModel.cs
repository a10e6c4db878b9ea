/*
 * Presents the logged-in user's account details on the account page and runs its portal,
 * password-change and logout commands. The read-only properties are recomputed on every read from
 * the user held by the user provider service. When that service reports a login, all five are
 * re-announced so bindings fetch fresh values. Logout goes through a warning step that shows a
 * dialog only when the login page's remember-me flag is set. It then ends the session, switches
 * the root view to login and disconnects the VPN if needed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.Views;
using CyviNor.Client.Views.Standard.Elements;
using CommonServiceLocator;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using CyviNor.Client.Messages;
using CyviNor.Client.Command;

namespace CyviNor.Client.ViewModel.Page
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Referenced through MVVM binding engine in Resources.xaml")]
    public class AccountPageViewModel : VpnViewModelBase
    {
        #region Enums

        /// <summary>
        /// The numeric values 0 to 4, in declaration order, are compared with the user's integer
        /// AccountType: Expired is 3 and Unknown is 4.
        /// </summary>
        public enum AccountTier
        {
            Free = 0,
            Trial,
            Paid,
            Expired,
            Unknown
        }

        #endregion

        #region Properties

        public ICommand GoToPortalCommand { get; internal set; }
        public ICommand ChangePasswordCommand { get; internal set; }
        public ICommand LogoutCommand { get; internal set; }
        public ICommand LogoutWarningCommand { get; internal set; }
        public ICommand CloseModal { get; internal set; }

        public string Email
        {
            get
            {
                // With no user loaded, the binding shows an empty string instead of reading
                // properties from a null user.
                if (_userProviderService.User == null)
                {
                    return string.Empty;
                }

                // Username is shown as the fallback when Email is null or empty.
                return string.IsNullOrEmpty(_userProviderService.User.Email)
                    ? _userProviderService.User.Username
                    : _userProviderService.User.Email;
            }
        }

        public string Password
        {
            get
            {
                // Every non-space character becomes a bullet, so the length is kept: "ab c" shows
                // as "•• •", and a null password shows six bullets.
                var regex = new Regex(@"[^ ]");
                return regex.Replace(_userProviderService.User.Password ?? "______", "•");
            }
        }

        public string AccountStatus
        {
            // Only Expired and Unknown get their own text; any other AccountType, including Free,
            // Trial and Paid, is reported as active.
            get
            {
                // ReSharper disable once PossibleInvalidOperationException
                if (_userProviderService.User.AccountType == (int)AccountTier.Expired)
                {
                    return Client.Resources.Strings.ACCOUNT_STATUS_EXPIRED;
                }

                // ReSharper disable once PossibleInvalidOperationException
                if (_userProviderService.User.AccountType == (int)AccountTier.Unknown)
                {
                    return Client.Resources.Strings.ACCOUNT_STATUS_UNKNOWN;
                }

                // ReSharper disable once PossibleInvalidOperationException
                return Client.Resources.Strings.ACCOUNT_STATUS_ACTIVE;
            }
        }

        public string Tier
        {
            get
            {
                // ReSharper disable once PossibleInvalidOperationException
                var tier = (AccountTier)_userProviderService.User.AccountType;
                // Gives the enum name of the numeric type, e.g. 2 gives "Paid"; a number outside 0
                // to 4 has no name and prints as its digits.
                return tier.ToString();
            }
        }

        public string RenewalDate
        {
            // DateTime.MinValue counts as no known expiration and shows the unknown-status text;
            // other dates use the current culture's short date format.
            get
            {
                // ReSharper disable once PossibleInvalidOperationException
                if (_userProviderService.User.AccountExpirationDate == DateTime.MinValue)
                {
                    return Client.Resources.Strings.ACCOUNT_STATUS_UNKNOWN;
                }

                return _userProviderService.User.AccountExpirationDate.ToShortDateString();
            }
        }

        #endregion

        #region "Member variables"

        private readonly UserProviderService _userProviderService;
        private readonly IVpnService _vpnService;

        #endregion

        #region Constructor

        public AccountPageViewModel(IVpnService vpnService, UserProviderService userProviderService) : base(vpnService)
        {
            _userProviderService = userProviderService;
            // Because the properties are computed rather than stored, this subscription is what
            // makes the page update after a later login.
            _userProviderService.UserLoggedIn += UserProviderService_UserLoggedIn;
            _vpnService = vpnService;

            GoToPortalCommand = new RelayCommand(() => ProcessExtensions.LaunchUrl("https://account.vpnportal.example/"));
            // Opens the change-password dialog as a modal on the main window; if there is no
            // application or main window, nothing happens.
            ChangePasswordCommand = new RelayCommand(() => ((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ChangePasswordDialog())));
            CloseModal = new RelayCommand(CloseModalExecute);
            LogoutWarningCommand = new RelayCommand(LogoutWarningExecute);
            LogoutCommand = new RelayCommand(LogoutExecute);
        }

        #endregion

        #region "Command execute methods"

        private void UserProviderService_UserLoggedIn(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Email));
            RaisePropertyChanged(nameof(Password));
            RaisePropertyChanged(nameof(AccountStatus));
            RaisePropertyChanged(nameof(Tier));
            RaisePropertyChanged(nameof(RenewalDate));
        }
        
        private void LogoutWarningExecute()
        {
            // RememberMe is read from the LoginPageViewModel instance in the IoC container, so it
            // reflects the choice made at login.
            var rememberMe = SimpleIoc.Default.GetInstance<LoginPageViewModel>().RememberMe;
            var mainWindow = (IMainWindow)Application.Current?.MainWindow;

            if (rememberMe)
            {
                mainWindow?.DisplayModalView(mainWindow.GetModalView(mainWindow.GetLogoutWarningDialogView()));
            }
            else
            {
                LogoutExecute();
            }
        }

        /// <summary>
        /// A main window that does not implement IMainWindow makes this cast throw
        /// InvalidCastException; a missing application or window is simply skipped.
        /// </summary>
        public void CloseModalExecute()
        {
            ((IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
        }

        private void LogoutExecute()
        {
            // Any open modal, such as the logout warning, is dismissed before the session ends and
            // the root view changes.
            CloseModalExecute();

            // The cast requires the registered ISettingsProviderService to be a
            // SettingsProviderService; it is disposed right after the user is logged out.
            _userProviderService.Logout();
            ((SettingsProviderService)SimpleIoc.Default.GetInstance<ISettingsProviderService>()).Dispose();

            MessengerInstance.Send(new ChangeRootViewMessage(ChangeRootViewType.LOGIN_CONTAINER));

            // Any status other than Disconnected, not only Connected, triggers the disconnect
            // command, which runs after the login view has been requested.
            if (_vpnService.ConnectionStatus != ZALNEVEL.Vpn.VpnConnectionStatus.Disconnected)
            {
                ServiceLocator.Current.GetInstance<DisconnectCommand>().Execute(this);
            }
        }
        #endregion
    }
}
