/*
 * Keeps track of the signed-in user for the client: it logs in through an ApiClient, refreshes
 * tokens, changes the password, and saves or restores the last logged-in user. Each ApiClient call
 * reports its result through an event, so the methods subscribe a local handler, call the API,
 * wait up to 30 seconds for the event, then unsubscribe. Assigning the User property is what
 * raises UserLoggedIn or UserLoggedOut, and the constructor wires logout to clearing
 * AuthenticationSettings and token refresh to WriteLastLoggedInUser. Authenticate,
 * ReadLastLoggedInUser and RefreshToken finish on TaskScheduler.FromCurrentSynchronizationContext,
 * so they must be called from a thread that has a synchronization context, such as the UI thread,
 * or that call throws.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.JotSettings;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using Newtonsoft.Json;
using NLog;
using ZALNEVEL.Api;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Utils;

namespace CyviNor.Client.Services
{
    /// <summary>
    /// Holds one current user shared by all methods; the events below are the way other parts of
    /// the client learn about login, logout and token refresh results.
    /// </summary>
    public class UserProviderService
    {
        #region classfields
        /// <summary>
        /// One client serves login, refresh and password change; each method adds its own response
        /// handler only for the length of its call.
        /// </summary>
        private ApiClient _apiClient;
        
        /// <summary>
        /// Backing field for User; null means nobody is signed in.
        /// </summary>
        private User _user;

        private Logger _log;

        /// <summary>
        /// Resolved from SimpleIoc in the constructor, so AuthenticationSettings must be registered
        /// before this service is created.
        /// </summary>
        private AuthenticationSettings _authSettings;
        #endregion

        #region events
        /// <summary>
        /// Raised with the inner exception of a failed Authenticate task, before the failure is
        /// rethrown to the caller.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> UserFailedAuthentication;
        public event EventHandler UserLoggedIn;
        public event EventHandler UserLoggedOut;
        /// <summary>
        /// The constructor subscribes OnUserRefreshTokenUpdated here, so every raise also starts a
        /// save of the current user.
        /// </summary>
        public event EventHandler UserRefreshTokenUpdated;
        public event EventHandler UserRefreshTokenUpdateFailed;
        #endregion

        #region properties
        /// <summary>
        /// Events fire only on a change between null and non-null; replacing one user with another
        /// raises nothing.
        /// </summary>
        public User User
        {
            get => _user;
            // Example: null to user A logs and raises UserLoggedIn; A to B raises nothing; B to
            // null raises UserLoggedOut.
            set
            {
                var isUserLoggedIn    = false;
                var isUserLoggedOut = false;

                if (_user == null && value != null)
                {
                    isUserLoggedIn = true;
                }

                if (value == null && _user != null)
                {
                    isUserLoggedOut = true;
                }
                    
                // The field is stored before the events are raised, so handlers already read the
                // new value through User.
                _user = value;

                if (isUserLoggedIn)
                {
                    _log.Info(Strings.logMsgUserLoggedIn);

                    UserLoggedIn?.Invoke(this, EventArgs.Empty);
                }
                else if (isUserLoggedOut)
                {
                    UserLoggedOut?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region ctor
        /// <summary>
        /// The service subscribes its own handlers before outside code can, so on logout the
        /// settings are cleared before other UserLoggedOut subscribers run.
        /// </summary>
        public UserProviderService()
        {
            _apiClient                    =  new ApiClient(ApiProviderType.CyviNorVpn);
            _log                          =  LogManager.GetLogger(Strings.logUserProviderServiceName);
            UserRefreshTokenUpdated       += OnUserRefreshTokenUpdated;
            UserLoggedOut                 += OnUserLoggedOut;
            _authSettings                 =  SimpleIoc.Default.GetInstance<AuthenticationSettings>();
        }
        #endregion

        #region eventhandlers
        /// <summary>
        /// Runs when User goes from a user to null and wipes all stored credentials, so the next
        /// start has nothing to restore from settings.
        /// </summary>
        private void OnUserLoggedOut(object sender, EventArgs e)
        {
            _log.Info(Strings.logMsgUserLoggedOut);
            // Clear authentication data from settings
            _authSettings.Username     = null;
            _authSettings.Password     = null;
            _authSettings.RefreshToken = null;
            _authSettings.AccessToken  = null;
        }

        /// <summary>
        /// async void, so the code raising UserRefreshTokenUpdated goes on without waiting; the
        /// save runs on the thread pool.
        /// </summary>
        private async void OnUserRefreshTokenUpdated(object sender, EventArgs e)
        {
            _log.Debug(Strings.logUpdatingLastLoggedInUser);
            await WriteLastLoggedInUser();
        }
        #endregion

        #region methods
        /// <summary>
        /// Logs in with the given credentials and returns the user from the API. On success the
        /// user is stored in the default VpnContext and assigned to User; on failure
        /// UserFailedAuthentication is raised and the returned task faults.
        /// </summary>
        public Task<User> Authenticate(string username, string password)
        {
            _log.Info(Strings.logMsgAttemptingToAuthenticate, username);

            return Task.Run(async () =>
                            {                                
                                LoginResponseEventArgs responseArgs = null;
                                // Turns the LoginResponse event into something the background task
                                // can block on; the local handler records the arguments and sets
                                // it.
                                var responseEventSlim                     = new ManualResetEventSlim();
                                void HandleLoginResponse(object sender, LoginResponseEventArgs args)
                                {
                                    responseArgs = args;
                                    responseEventSlim.Set();
                                }
                                // The handler is added before Login is called so that a response
                                // raised during the call is not missed.
                                _apiClient.LoginResponse                  += HandleLoginResponse;
                                try
                                {            
                                    await _apiClient.Login(GetCredentials(username, password));
                                    // Blocks this pool thread for at most 30 seconds; the result
                                    // of Wait is not checked, so a timeout leaves responseArgs
                                    // null and is handled below.
                                    responseEventSlim.Wait(TimeSpan.FromSeconds(30));
                                    _apiClient.LoginResponse -= HandleLoginResponse;
                                }
                                catch (Exception)
                                {
                                    // The handler is removed on both the normal and the throwing
                                    // path, so no handler outlives its call.
                                    _apiClient.LoginResponse -= HandleLoginResponse;
                                    throw;
                                }

                                if (responseArgs == null)
                                {
                                    _log.Warn(Strings.logMsgUnexpectedlyNullArgs);
                                    throw new ApiInvalidResponseException(Strings.EXCEPTION_API_NULL_RESPONSE);
                                }
                                                                
                                if (responseArgs.Exception != null)
                                {
                                    // Exact type comparison: subclasses of these three exceptions
                                    // do not match and are rethrown.
                                    if (responseArgs.Exception.GetType() == typeof(ApiNoContentException) ||
                                        responseArgs.Exception.GetType() == typeof(ApiInvalidResponseException) ||
                                        responseArgs.Exception.GetType() == typeof(ApiTimeoutException))
                                    {
                                        _log.Warn(Strings.logMsgAuthenticationFailedAllowingLogin);

                                        // For these three errors the login is treated as
                                        // successful with a locally built user that holds the
                                        // typed username and password but no tokens.
                                        responseArgs = new LoginResponseEventArgs { User = new User { Username = username, Password = password, AccountType = 4}};
                                    }
                                    else
                                    {
                                        throw responseArgs.Exception;
                                    }
                                }

                                return responseArgs.User;
                            }).ContinueWith(task =>
                                            {
                                                // Runs on the caller's synchronization context. A
                                                // fault raises UserFailedAuthentication, then
                                                // rethrows the base exception, or a generic error
                                                // when there is no inner exception.
                                                if (task.IsFaulted)
                                                {
                                                    var msg = task.Exception?.GetBaseException().Message;
                                                    _log.Warn(msg, Strings.logUserProviderServiceName);
                                                    UserFailedAuthentication?.Invoke(this, new ExceptionEventArgs(task.Exception?.InnerException));


                                                    if (task.Exception?.InnerException != null)
                                                    {
                                                        throw task.Exception?.GetBaseException();
                                                    }

                                                    throw new Exception(Strings.UNKNOWN_VPN_ERROR);
                                                }

                                                // The typed password is put on the returned user
                                                // before it is saved and assigned.
                                                task.Result.Password = password;

                                                // The users set is cleared before the new user is
                                                // added, and both changes are written by one
                                                // SaveChanges call.
                                                using (var ctx = new VpnContext())
                                                {
                                                    ctx.Users.Clear();
                                                    ctx.Users.Add(task.Result);
                                                    ctx.SaveChanges();
                                                }

                                                // Assigned after the save; UserLoggedIn fires only
                                                // if no user was set before, so logging in again
                                                // while signed in raises no event.
                                                this.User = task.Result;

                                                return User;
                                            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Setting User to null raises UserLoggedOut, which clears the saved credentials.
        /// </summary>
        public void Logout()
        {
            if (this.User != null)
                this.User = null;
        }

        /// <summary>
        /// Restores the last user from the application data directory. It returns the user only
        /// when the file, its three values and the per-user settings database all check out;
        /// otherwise it returns null, or the user already set.
        /// </summary>
        public Task<User> ReadLastLoggedInUser()
        {
            return Task.Run(() =>
                            {
                                var lastLoggedInFilePath = Path.Combine(SettingsUtil.ApplicationDataDirectory,
                                                                        Strings.LAST_LOGGED_IN_USER_NEW_FILE_NAME);


                                if (File.Exists(lastLoggedInFilePath))
                                {
                                    using (var reader = new StreamReader(lastLoggedInFilePath))
                                    {
                                        // Expected layout is username, access token and refresh
                                        // token on the first three lines; extra lines are ignored.
                                        // Example: "alice\nA1\nR1" splits into three parts.
                                        var fileContents                  = reader.ReadToEnd().Split('\n');
                                        if (fileContents.Length < 3)
                                        {
                                            _log.Warn(Strings.logMsgLastLoggedInUserFileCorrupted);
                                            return null;
                                        }

                                        var user = new User
                                        {
                                            Username     = fileContents[0],
                                            AccessToken  = fileContents[1],
                                            RefreshToken = fileContents[2]
                                        };

                                        if (string.IsNullOrEmpty(user.Username) ||
                                            string.IsNullOrEmpty(user.RefreshToken) ||
                                            string.IsNullOrEmpty(user.AccessToken))
                                        {
                                            _log.Warn(Strings.logMsgLastLoggedInUserFileCredentialsUnexpectedlyEmpty);
                                            return null;
                                        }

                                        // Without the per-user settings file, the saved tokens are
                                        // not used.
                                        if (!File.Exists(SettingsUtil.GetUserSettingsFilePath(user.Username)))
                                        {
                                            return null;
                                        }

                                        try
                                        {
                                            using (var ctx = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(user.Username)))
                                                user.Password = ctx.Users.FirstOrDefault(u => u.Username == user.Username)?.Password;

                                            return user;
                                        }
                                        catch
                                        {
                                            // Any failure opening or querying the per-user
                                            // database deletes its file and tells the user the
                                            // settings were corrupt, then falls through to return
                                            // null.
                                            File.Delete(SettingsUtil.GetUserSettingsFilePath(user.Username));
                                            MessageBox.Show(Strings.CORRUPT_SETTINGS_EXCEPTION, Strings.BRAND_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        }
                                        
                                        return null;
                                    }
                                }
                                else
                                {
                                    // Migration path: the older JSON file only seeds the username
                                    // and password in AuthenticationSettings and is then deleted.
                                    // No user is returned, so a later login must use those values.
                                    var legacyLastLoggedUserFilePath = Path.Combine(SettingsUtil.ApplicationDataDirectory,
                                                                                    Strings.LAST_LOGGED_IN_USER_FILE_NAME);

                                    if (File.Exists(legacyLastLoggedUserFilePath))
                                    {
                                        try
                                        {
                                            // Expects a JSON array whose first element holds the
                                            // section object with the username and password keys.
                                            // Any error in reading or indexing is swallowed and
                                            // the file is kept.
                                            dynamic data                         = JsonConvert.DeserializeObject<object>(File.ReadAllText(legacyLastLoggedUserFilePath));
                                            _authSettings.Username               = data[0][Strings.LAST_LOGGED_IN_USER_SECTION_KEY][Strings.LAST_LOGGED_IN_USER_USERNAME_KEY];
                                            _authSettings.Password               = data[0][Strings.LAST_LOGGED_IN_USER_SECTION_KEY][Strings.LAST_LOGGED_IN_USER_PASSWORD_KEY];

                                            File.Delete(legacyLastLoggedUserFilePath);
                                        }
                                        catch
                                        {
                                            // ignored
                                        }
                                    }
                                    return null;
                                }
                            }).ContinueWith(task =>
                                            {
                                                // A null result leaves any existing User in place,
                                                // and the current User is returned either way.
                                                if (task.Result != null)
                                                    this.User = task.Result;
                                                
                                                return this.User;
                                            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// With no access token, this falls back to a full Authenticate using the stored username
        /// and password. Otherwise it exchanges the refresh and access tokens for new ones and
        /// copies them onto the current user.
        /// </summary>
        public Task RefreshToken()
        {
            if (string.IsNullOrEmpty(this.User.AccessToken))
            {
                return Authenticate(this.User.Username, this.User.Password);
            }

            return Task.Run(async () =>
                            {
                                if (this.User == null)
                                {
                                    throw new ArgumentNullException();
                                }
                                AccessTokenRefreshedEventArgs responseArgs = null;
                                // Same event-to-wait bridge as in Authenticate, here for
                                // AccessTokenRefreshedResponse.
                                var responseEventSlim                     = new ManualResetEventSlim();
                                void HandleAccessTokenRefreshed(object sender, AccessTokenRefreshedEventArgs args)
                                {
                                    responseArgs = args;
                                    responseEventSlim.Set();
                                }
                                _apiClient.AccessTokenRefreshedResponse   += HandleAccessTokenRefreshed;
                                try
                                {            
                                    await _apiClient.RefreshAccessToken(GetRefreshCredentials(this.User.RefreshToken, this.User.AccessToken));
                                    // A timeout leaves responseArgs null and ends in
                                    // ApiInvalidResponseException below.
                                    responseEventSlim.Wait(TimeSpan.FromSeconds(30));
                                    _apiClient.AccessTokenRefreshedResponse -= HandleAccessTokenRefreshed;
                                }
                                catch (Exception)
                                {
                                    _apiClient.AccessTokenRefreshedResponse -= HandleAccessTokenRefreshed;
                                    throw;
                                }

                                
                                if (responseArgs == null)
                                {
                                    throw new ApiInvalidResponseException(Strings.EXCEPTION_API_NULL_RESPONSE);
                                }

                                if (responseArgs.Exception != null)
                                {
                                    throw responseArgs.Exception;
                                }

                                return responseArgs;
                            }).ContinueWith(task =>
                                            {
                                                // UserRefreshTokenUpdateFailed is raised before any
                                                // rethrow. ApiNoContentException is rethrown with a
                                                // message chosen by whether the main window is a
                                                // SimpleWindow; other errors are rethrown as in
                                                // Authenticate.
                                                if (task.IsFaulted)
                                                {
                                                    UserRefreshTokenUpdateFailed?.Invoke(this, new ExceptionEventArgs(task.Exception?.InnerException));

                                                    if (task.Exception?.InnerException?.GetType() == typeof(ApiNoContentException))
                                                    {
                                                        
                                                        if (Application.Current?.MainWindow is SimpleWindow)
                                                            throw new ApiNoContentException(Strings.AUTH_FAILED_SIMPLE, task.Exception.InnerException);

                                                        throw new ApiNoContentException(Strings.LOGIN_SAVED_CREDENTIALS_INVALID, task.Exception.InnerException);
                                                    }

                                                    if (task.Exception?.InnerException != null)
                                                    {
                                                        throw task.Exception?.GetBaseException();
                                                    }

                                                    throw new Exception(Strings.UNKNOWN_VPN_ERROR);
                                                }

                                                // The existing User object is updated in place, so
                                                // its setter never runs; that is why UserLoggedIn is
                                                // raised by hand below.
                                                this.User.AccessTokenExpirationDate = task.Result.AccessTokenExpirationDate;
                                                this.User.AccountExpirationDate = task.Result.AccountExpirationDate;
                                                this.User.AccessToken = task.Result.AccessToken;
                                                this.User.RefreshToken = task.Result.RefreshToken;
                                                this.User.AccountType = task.Result.AccountType;
                                                
                                                UserLoggedIn?.Invoke(this, EventArgs.Empty);
                                                // Raised last, after the new tokens are on User,
                                                // because its handler saves the user.
                                                UserRefreshTokenUpdated?.Invoke(this, EventArgs.Empty);
                                            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sends the current access token with both passwords and waits up to 30 seconds for
        /// ChangePasswordResponse. Unlike the other calls it awaits a TaskCompletionSource instead
        /// of blocking a thread; TrySetResult keeps only the first response if the event fires more
        /// than once.
        /// </summary>
        public async Task ChangePassword(string currentPassword, string newPassword)
        {
            var response = new TaskCompletionSource<ChangePasswordResponseEventArgs>();
            void HandleChangePasswordResponse(object sender, ChangePasswordResponseEventArgs args) => response.TrySetResult(args);

            _apiClient.ChangePasswordResponse += HandleChangePasswordResponse;
            try
            {
                await _apiClient.ChangePassword(new Dictionary<string, object>
                                                {
                                                    { ApiConstants.ARGUMENT_ACCESS_TOKEN, this.User.AccessToken },
                                                    { ApiConstants.ARGUMENT_PASSWORD, currentPassword },
                                                    { ApiConstants.ARGUMENT_NEW_PASSWORD, newPassword }
                                                });
                await Task.WhenAny(response.Task, Task.Delay(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                // The handler is removed whether the call succeeds, throws or times out.
                _apiClient.ChangePasswordResponse -= HandleChangePasswordResponse;
            }

            // If the delay won the race, the source is still incomplete and this gives null, which
            // is reported as an invalid response.
            var responseArgs = response.Task.IsCompleted ? response.Task.Result : null;
            if (responseArgs == null)
            {
                throw new ApiInvalidResponseException(Strings.EXCEPTION_API_NULL_RESPONSE);
            }

            if (responseArgs.Exception != null)
            {
                throw responseArgs.Exception;
            }

            // A password is written to settings only when one was stored there, so changing it
            // does not start saving a password that was not saved before.
            this.User.Password = newPassword;
            if (_authSettings.Password != null)
                _authSettings.Password = newPassword;
        }

        /// <summary>
        /// Saves the current User into AuthenticationSettings and into that user's own settings
        /// database. It deletes the three-line file that ReadLastLoggedInUser reads first and does
        /// not write it again. It throws ArgumentNullException when no user is set.
        /// </summary>
        public Task WriteLastLoggedInUser()
        {
            return Task.Run(() =>
                            {
                                if (this.User == null)
                                {
                                    throw new ArgumentNullException();
                                }

                                // Creates the application data directory on first use so the file
                                // check and database path below can resolve.
                                if (!Directory.Exists(SettingsUtil.ApplicationDataDirectory))
                                {
                                    Directory.CreateDirectory(SettingsUtil.ApplicationDataDirectory);
                                }

                                var lastLoggedInUserFilePath = Path.Combine(SettingsUtil.ApplicationDataDirectory,
                                                                            Strings.LAST_LOGGED_IN_USER_NEW_FILE_NAME);
                                if (File.Exists(lastLoggedInUserFilePath))
                                {
                                    File.Delete(lastLoggedInUserFilePath);
                                }

                                _authSettings.Username                    = this.User.Username;
                                _authSettings.AccessToken                 = this.User.AccessToken;
                                _authSettings.RefreshToken                = this.User.RefreshToken;
                                _authSettings.AccessExpiry                = this.User.AccessTokenExpirationDate;
                                // A null password leaves the stored one as it is instead of
                                // erasing it.
                                if (this.User.Password != null)
                                    _authSettings.Password                = this.User.Password;
                                
                                // The per-user database is cleared and given only this user, as in
                                // Authenticate's save.
                                using (var ctx = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(this.User.Username)))
                                {
                                    ctx.Users.Clear();
                                    ctx.Users.Add(this.User);
                                    ctx.SaveChanges();
                                }
                            });
        }

        /// <summary>
        /// Builds the login arguments: credentials, the API key, a client version formatted from
        /// the executing assembly's version, and an OS string built from the full Windows name and
        /// Environment.OSVersion.
        /// </summary>
        private Dictionary<string, object> GetCredentials(string username, string password)
        {
            return new Dictionary<string, object>
                   {
                       { ApiConstants.ARGUMENT_USERNAME, username },
                       { ApiConstants.ARGUMENT_PASSWORD, password },
                       { ApiConstants.ARGUMENT_KEY, Strings.VPN_API_KEY },
                       {
                           ApiConstants.ARGUMENT_CLIENT_VERSION, 
                           string.Format(Strings.CLIENT_VERSION_STRING_FORMAT, Assembly.GetExecutingAssembly().GetName().Version)
                       },
                       {
                           ApiConstants.ARGUMENT_CLIENT_OS, 
                           string.Format(Strings.CLIENT_OS_STRING_FORMAT,
                                         WindowsVersionUtil.GetOperatingSystemFullName(), Environment.OSVersion)
                       }
                   };
        }

        /// <summary>
        /// Both tokens are sent together; the refresh call in RefreshToken passes the current
        /// user's values.
        /// </summary>
        private Dictionary<string, object> GetRefreshCredentials(string refreshToken, string accessToken)
        {
            return new Dictionary<string, object>
                   {
                       { ApiConstants.ARGUMENT_REFRESH_TOKEN, refreshToken },
                       { ApiConstants.ARGUMENT_ACCESS_TOKEN, accessToken }
                   };
        }
        #endregion
    }
}
