/*
 * Starts the WPF client as a single instance: Main claims the single-instance slot, parses
 * command-line options into _options, builds the NLog configuration and runs the application.
 * OnStartup then clears leftover openvpn processes and old logs, restores tracked settings,
 * registers services in SimpleIoc.Default, tries to load the blocker, restores the last user,
 * shows or hides the main window and starts the update loop. OnExit disposes those services and
 * kills openvpn again. A later launch reaches SignalExternalCommandLineArgs through the
 * single-instance channel instead of starting a second app.
 */
using AppLimit.NetSparkle;
using CommandLine;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.JotSettings;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.Views;
using CyviNor.Client.Views.Updater;
using Jot;
using Jot.Storage;
using Microsoft.HockeyApp;
using Microsoft.Shell;
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using ZALNEVEL.Utils;
using MessageBox = System.Windows.MessageBox;
using Strings = CyviNor.Client.Resources.Strings;
using Window = System.Windows.Window;

namespace CyviNor.Client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Holds either a SimpleWindow or a StandardWindow, chosen in OnStartup; the code casts it
        /// to Window to show, hide and restore it, so both types must derive from Window.
        /// </summary>
        private IMainWindow _mainWindow;

        /// <summary>
        /// Stays null if constructing or starting the updater throws.
        /// </summary>
        private Sparkle _updater;

        private Logger _logger = LogManager.GetLogger("App.cs");

        /// <summary>
        /// Filled by the parser in Main before Run, so SimpleMode, HideToTaskBar and
        /// StartupArguments are already set when OnStartup reads them.
        /// </summary>
        private readonly Options _options = new Options();

        [STAThread]
        public static void Main()
        {
            // Only the first instance gets past this check; any later launch falls straight out of
            // Main.
            if (SingleInstance<App>.InitializeAsFirstInstance(ServicePointManagerUtil.SingleInstanceUniqueName))
            {
                // Created before parsing because the parser's factory lambda hands back this
                // instance's _options to fill.
                var app = new App();

                // Set command line arguments.
                Parser.Default.ParseArguments(() => app._options, Environment.GetCommandLineArgs());

                // Set log settings.
                var logConfig = new LoggingConfiguration();
                var version = Assembly.GetExecutingAssembly().GetName().Version;

                var logTarget = new FileTarget(Strings.LOG_FILE)
                {
                    FileName = @"${basedir}/" + Strings.LOG_FILE,
                    Header =
                        @"CyviNor " + string.Format(@"(v{0}.{1}.{2})", version.Major, version.Minor, version.Build) +
                        @" DebugLog ${date}: =========================================",
                    Footer =
                        @"----------------------------------------------------------------------------------"
                };
                if (app._options.StarDateLogging)
                {
                    // Must be registered before the layout string below is assigned, otherwise
                    // ${star-date} would not resolve to this renderer.
                    LayoutRenderer.Register<Log.StarDateLayoutRenderer>("star-date");
                    logTarget.Layout =
                        @"${longdate}|${pad:padding=5:inner=${level:uppercase=true}}|${star-date}|${callsite:includeNamespace=False:cleanNamesOfAsyncContinuations=True}|${message} ${exception:format=tostring}";
                }
                else
                {
                    logTarget.Layout =
                        @"${longdate}|${pad:padding=5:inner=${level:uppercase=true}}|${callsite:includeNamespace=False:cleanNamesOfAsyncContinuations=True}|${message} ${exception:format=tostring}";
                }

                // Rolls the log over daily and keeps at most two archived files besides the
                // current one.
                logTarget.ArchiveEvery = FileArchivePeriod.Day;
                logTarget.MaxArchiveFiles = 2;

                logConfig.AddTarget(logTarget);

                // Receives Debug and above from every logger whatever the trace flag says, unlike
                // the file target.
                var memoryTarget = new MemoryEventTarget();
                logConfig.AddTarget("memory", memoryTarget);
                logConfig.LoggingRules.Add(new LoggingRule("*", LogLevel.Debug, memoryTarget));

                // With a debugger or the trace option the file gets every level; otherwise only
                // Info and up, so Debug messages reach only the memory target in a normal run.
                if (Debugger.IsAttached || app._options.TraceLog)
                {
                    logConfig.AddRule(LogLevel.Trace, LogLevel.Fatal, logTarget, "*");
                }
                else
                {
                    logConfig.AddRule(LogLevel.Info, LogLevel.Fatal, logTarget, "*");
                }

                // Assigning the configuration also reconfigures loggers created earlier, such as
                // the _logger field initialised before this point.
                LogManager.Configuration = logConfig;

                // Initialize the application.
                app.InitializeComponent();
                
                // Blocks until the application shuts down; Cleanup then releases the
                // single-instance registration.
                app.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// Being async void, WPF treats startup as finished at the first await; base.OnStartup, the
        /// window and the exception handler all come later on the dispatcher.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            Execute.InitializeWithCurrentContext();

            // Kill any orphaned OpenVPN processes.
            try
            {
                // Removes processes left behind by an earlier run; any failure is ignored so
                // startup continues.
                OpenVpnProcessUtil.KillAllOpenVpnProcesses(@"openvpn");
            }
            catch (Exception)
            {
            }

            // Clear OpenVPN logs older than 48 hours.
            var openVpnLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Strings.OPENVPN_FOLDER_NAME,
                Strings.OPENVPN_LOG_FILE);
            if (File.Exists(openVpnLogPath))
            {
                var creationTime = File.GetCreationTime(openVpnLogPath);
                var age = DateTime.Now - creationTime;

                // Age is measured from creation time: a log created 50 hours ago is deleted, one
                // created 47 hours ago is kept. A failed delete is ignored.
                if (age.TotalHours >= 48)
                {
                    try
                    {
                        File.Delete(openVpnLogPath);
                        _logger.Debug("Deleted OpenVPN log due to exceeding 24 hours.");
                    }
                    catch
                    {
                    }
                }
            }

            // State Tracker
            var stateTracker = new StateTracker
            {
                StoreFactory = new JsonFileStoreFactory(SettingsUtil.ApplicationDataDirectory)
            };

            var appSettings = new ApplicationSettings();
            // Apply loads persisted values into appSettings before AuthenticationSettings is
            // registered, so the registered object already holds the stored credentials.
            TrackingConfiguration configuration = stateTracker.Configure(appSettings);
            SimpleIoc.Default.Register(() => configuration);
            configuration.Apply();
            SimpleIoc.Default.Register(() => appSettings.AuthenticationSettings);

            _logger.Trace("Registering Services...");

            /* Register our services */
            SimpleIoc.Default.Register<ServerProviderService>();
            // These registrations only record types; instances are built lazily on first
            // GetInstance.
            SimpleIoc.Default.Register<UserProviderService>();
            SimpleIoc.Default.Register<ISettingsProviderService, SettingsProviderService>();

            SimpleIoc.Default.Register<INetworkInfoService, NetworkInfoService>();
            SimpleIoc.Default.Register<NetworkConnectivityService>();
            SimpleIoc.Default.Register<IBandwidthMonitorService, BandwidthMonitorService>();
            SimpleIoc.Default.Register<IVpnService, VpnService>();

            _logger.Trace("Services Registered...");

            /* Load Assembly Used by Blocking */
            var refAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            try
            {
                // First throws if no referenced assembly has that name, which the outer catch logs
                // without registering the blocker.
                Assembly.Load(refAssemblies.First(x => x.Name == @"FriendlyFilterPlatform"));

                SimpleIoc.Default.Register<IBlockerService, FFPBlockerService>();

                try
                {
                    // Forces construction now so a failure surfaces at startup; unregistering
                    // leaves ContainsCreated false, which later triggers the warning box.
                    SimpleIoc.Default.GetInstance<IBlockerService>();
                }
                catch (Exception exc)
                {
                    _logger.Error(exc, @"Failed to load blocking, assembly not found.");
                    SimpleIoc.Default.Unregister<IBlockerService>();
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc, @"Failed to load blocking, assembly not found.");
            }

            _logger.Trace("Finished loading Blocker...");

            // Load Last Logged in User
            await SimpleIoc.Default.GetInstance<UserProviderService>().ReadLastLoggedInUser();

            // Null when no previous user was stored, which also skips the migration below.
            var user = SimpleIoc.Default.GetInstance<UserProviderService>().User;
            if (user != null)
            {
                _logger.Info($"Found User from last app instance: {user.Username}");
            }

            // Migrate database user settings to the new local settings file
            var settingsService = SimpleIoc.Default.GetInstance<ISettingsProviderService>();

            if (user != null)
            {
                try
                {
                    // A failed migration is logged without the exception and startup carries on.
                    settingsService.MigrateOldDbToSettingsFile(user);
                }
                catch (Exception)
                {
                    _logger.Error(@"Failed to migrate old database to settings file.");
                }
            }

            base.OnStartup(e);

            try
            {
                // Connect the Hockey Client SDK manager instance.
                _logger.Info(@"Loaded");
                // If configuring or sending crashes throws, the message also goes to the Windows
                // event log under the application's source name.
                HockeyClient.Current
                    .Configure("YOUR_HOCKEYAPP_APP_ID")
                    .UseCustomResourceManager(
                        new System.Resources.ResourceManager("CyviNor.Client.Resources.HockeySDKStrings",
                            Assembly.GetExecutingAssembly()));

                // Connect the Crash Manager.
                await HockeyClient.Current.SendCrashesAsync(false); // automaticallyAsk = false ~ Always send HockeyApp crashes.
            }
            catch (Exception exc)
            {
                _logger.Error(exc, @"Failed to create hockey client instance.");
                var eventLog = new EventLog {Source = "CyviNor"};
                eventLog.WriteEntry(exc.Message);
            }

            // Initialize and start the MainWindow UI
            var startPageType = PageType.LOGIN;

            if (_options.SimpleMode)
            {
                _mainWindow = new SimpleWindow(startPageType);
            }
            else
            {
                _mainWindow = new StandardWindow(startPageType);
            }

            // Hiding needs both a hide request and stored non-null username and password; a hide
            // request without saved credentials still shows the login window.
            if ((_options.HideToTaskBar || _options.StartupArguments?.Contains(SettingsConstants.ApplicationStartupModeHide) == true) && appSettings.AuthenticationSettings.Username != null &&
                appSettings.AuthenticationSettings.Password != null)
            {
                _logger.Info(@"Command line switch is set to suppress startup notification window.");
                ((Window) _mainWindow).Hide();
            }
            else
            {
                // True only if the forced GetInstance in the blocker section succeeded.
                if (!SimpleIoc.Default.ContainsCreated<IBlockerService>())
                {
                    MessageBox.Show(Strings.ERROR_BLOCKER_NOT_LOADED_STARTUP, Strings.ERROR_BLOCKER_NOT_LOADED_STARTUP_TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                ((Window) _mainWindow).Show();
            }

            // Initialize the Software Updater
            try
            {
                // The callback OnAppCastItemFound runs when an update is found;
                // Debugger.IsAttached is passed through as the third argument.
                _updater =
                    new Sparkle(Configuration.ApplicationSettings.Instance.UpdateAppCastUrl, null, Debugger.IsAttached, @"CyviNor", OnAppCastItemFound);

                _updater.StartLoop(true, true);
            }
            catch (Exception)
            {
                // ignored.
            }

            // Handle Unhandled Exceptions
            Current.DispatcherUnhandledException += (sender, args) =>
            {
                // Only these two framework exceptions are marked handled; anything else stays
                // unhandled. Exceptions raised before this handler is attached are not covered.
                if (args.Exception.Source == @"PresentationCore" && args.Exception is ArgumentOutOfRangeException)
                {
                    args.Handled = true;
                }

                if (args.Exception.Source == @"PresentationFramework" && args.Exception is NotSupportedException &&
                    args.Exception.TargetSite.Name.Contains(@"GetTextBoxEditableLines"))
                {
                    args.Handled = true;
                }
            };
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _logger.Info(@"Application shutting-down...");

            // Collapsing the tray icon first keeps it from lingering after the process ends.
            _mainWindow.GetTaskbarView().TaskbarIcon.Visibility = Visibility.Collapsed;

            ((VpnService) SimpleIoc.Default.GetInstance<IVpnService>()).Dispose();
            ((SettingsProviderService) SimpleIoc.Default.GetInstance<ISettingsProviderService>()).Dispose();
            SimpleIoc.Default.GetInstance<ServerProviderService>().Dispose();
            // Disposing VpnService and the other services comes first, then any openvpn processes
            // still running are killed.
            OpenVpnProcessUtil.KillAllOpenVpnProcesses(@"openvpn");

            base.OnExit(e);
        }

        /// <summary>
        /// Restores and activates the existing main window, and returns true whatever arguments
        /// arrive.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (Current != null)
            {
                if (Current.MainWindow != null)
                {
                    Current.MainWindow.WindowState = WindowState.Normal;
                }

                Current.MainWindow?.Activate();
            }

            return true;
        }

        private Sparkle.UpdateDialogResult OnAppCastItemFound(NetSparkleAppCastItem item)
        {
            ((Window) _mainWindow).Show();
            ((Window) _mainWindow).WindowState = WindowState.Normal;

            _logger.Debug(@"Update Avaiable! Downloading and installing update and restarting CyviNor now...");

            var updateDialog = new NetSparkleUpdateDialog(item) {Owner = Current.MainWindow};
            // Blocks until the user closes the dialog; its result is returned to the updater to
            // decide what happens next.
            updateDialog.ShowDialog();

            return updateDialog.NetSparkleUpdateResult;
        }
    }
}
