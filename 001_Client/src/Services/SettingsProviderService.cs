/*
 * Keeps the client's user settings in fields, mirrors them into the application settings file, and
 * pushes the VPN-related subset to the VPN framework. Each property setter updates its field,
 * writes the matching Settings.Default entry and raises PropertyChanged. The class listens to its
 * own PropertyChanged, so every raised change saves the whole file and reloads
 * VpnFrameworkConfiguration. Launch-at-logon is kept in a Windows scheduled task named after the
 * executing assembly. Username must be set, through the server data-loaded handler, before
 * LoadClientSettings runs; MigrateOldDbToSettingsFile copies values from per-user database files
 * into the settings file when its flag is unset.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Base;
using CyviNor.Client.Data.Context;
using CyviNor.Client.Data.Entity;
using CyviNor.Client.Properties;
using CyviNor.Client.Utils;
using CyviNor.Client.ViewModel.Page;
using Microsoft.Win32.TaskScheduler;
using ZALNEVEL;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Network.Dns;
using ZALNEVEL.Vpn;
using User = ZALNEVEL.Data.Entity.User;
using Country = ZALNEVEL.Data.Entity.Country;
using Settings = CyviNor.Client.Properties.Settings;
using Task = System.Threading.Tasks.Task;

#endregion

namespace CyviNor.Client.Services
{
    public class SettingsProviderService : NotifyPropertyBase, ISettingsProviderService
    {
        #region Fields

        /// <summary>
        /// Initialisers here are the values in effect until LoadClientSettings copies stored values
        /// in. The two launch fields can also be set directly by CheckWindowsStartupTask on a
        /// background thread.
        /// </summary>
        private bool _launchOnStartup;
        private bool _hideOnStartup;
        private StartupType _startupType;
        private string _startupCountry = string.Empty;
        private QuitType _quitType = QuitType.ASK;
        private bool _checkForUpdates = true;
        private bool _automaticallyInstallUpdates;
        private bool _enableBetaBranch;
        private int _changeIpInterval;
        private bool _showOnboarding = true;
        private bool _rememberMe;
        /// <summary>
        /// Held as a mode here but stored in the settings file only as a bool, so only None versus
        /// not-None survives a save and reload.
        /// </summary>
        private OpenVpnConfiguration.OpenVpnScrambleMode _scramble;
        private VpnConnectionType _activeProtocol = VpnConnectionType.OpenVpn;
        private VpnProtocolType _activeProtocolType = VpnProtocolType.UDP;
        private NetworkInfoServiceType _networkInfoService;
        private ushort _port = 1194;
        private string _username;
        private bool _automaticReconnectOnClientDisconnect;
        private bool _killSwitch;
        private bool _blockLanTraffic;
        private DnsServerType _preferredDnsServerType = DnsServerType.CyviNorDns;
        private string _primaryDns = "203.0.113.10";
        private string _secondaryDns = "203.0.113.11";
        private bool _preventDnsLeaks = true;
        private bool _preventIpv6Traffic = true;
        private bool _preventSystemSplitTunneling;
        private string _lastConnectedCountry = string.Empty;
        private string _lastConnectedCity = string.Empty;
        private string _lastConnectedServer = string.Empty;
        /// <summary>
        /// Kept so the data-loaded handler can read the current user. It does not change after
        /// construction.
        /// </summary>
        private readonly UserProviderService _userProviderService;

        #endregion


        #region Constructor

        /// <summary>
        /// The startup-task check is started before the event subscriptions and runs on the thread
        /// pool. It can finish before or after LoadClientSettings assigns LaunchOnStartup.
        /// </summary>
        public SettingsProviderService(ServerProviderService serverProviderService, UserProviderService userProviderService)
        {
            // Setup PropertyChanged handler
            PropertyChanged += OnOwnPropertyChanged;

            // Check windows task for startup settings on another thread
            Task.Factory.StartNew(CheckWindowsStartupTask);

            _userProviderService = userProviderService;
            userProviderService.UserLoggedOut += UserOnUserLoggedOut;
            serverProviderService.DataLoaded += ServerProviderServiceOnDataLoaded;
        }

        private void UserOnUserLoggedOut(object sender, EventArgs eventArgs)
        {
        }
        /// <summary>
        /// Sets Username, the precondition LoadClientSettings checks. A null User yields a null
        /// Username, and a later LoadClientSettings call then throws. Username's setter raises no
        /// change, so this neither saves nor reloads the framework.
        /// </summary>
        private void ServerProviderServiceOnDataLoaded(object sender, EventArgs eventArgs)
        {
            // Update the user field from the user provider.
            Username = _userProviderService.User?.Username;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs for every RaisePropertyChanged in this class, including those made while
        /// LoadClientSettings assigns each property. Each call saves the entire settings file and
        /// passes a fresh snapshot of the nine VPN fields to the framework.
        /// </summary>
        private void OnOwnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Whenever changing property settings, save to file
            Settings.Default.Save();

            // Update the client framework configuration
            VpnFrameworkConfiguration.Load(CreateDbitemFromThis());
        }

        #endregion

        #region Misc Functions
        
        /// <summary>
        /// Copies every stored value through the public setters, so each assignment also writes
        /// Settings.Default back, saves, and reloads the VPN framework. It then selects the startup
        /// country in the settings view model.
        /// </summary>
        public void LoadClientSettings(List<Country> countries)
        {
            // Username is only filled by the server data-loaded handler, so calling this earlier
            // fails here before any setting is touched.
            if (_username == null)
            {
                throw new NullReferenceException("cannot migrate unparented SettingsProvider");
            }

            // Get settings from file
            var settings = Settings.Default;

            // Load settings into local copies
            LaunchOnStartup = settings.LaunchOnStartup;
            // LaunchOnStartup was just assigned through its setter. That setter returns early when
            // the value matches the field, so a task already found by CheckWindowsStartupTask is
            // not registered again.
            StartupType = settings.StartupType;
            StartupCountry = settings.StartupCountry;
            QuitType = settings.QuitType;
            CheckForUpdates = settings.CheckForUpdates;
            AutomaticallyInstallUpdates = settings.AutomaticallyInstallUpdates;
            EnableBetaBranch = settings.EnableBetaBranch;
            ChangeIpInterval = settings.ChangeIpInterval;
            ShowOnboarding = settings.ShowOnboarding;
            RememberMe = settings.RememberMe;
            LastConnectedCountry = settings.LastConnectedCountry;
            LastConnectedCity = settings.LastConnectedCity;
            LastConnectedServer = settings.LastConnectedServer;
            ActiveProtocol = settings.ActiveProtocol;
            ActiveProtocolType = settings.ActiveProtocolType;
            Scramble = settings.Scramble ? OpenVpnConfiguration.OpenVpnScrambleMode.Obfuscate : OpenVpnConfiguration.OpenVpnScrambleMode.None;
            Port = settings.Port;
            NetworkInfoService = settings.NetworkInfoService;
            // KillSwitch is assigned before BlockLanTraffic. If the stored kill switch is false,
            // its setter writes false into Settings.Default.BlockLanTraffic, so the read below
            // also yields false. Example: stored KillSwitch false and BlockLanTraffic true end up
            // both false.
            KillSwitch = settings.KillSwitch;
            AutomaticReconnectOnClientDisconnect = settings.AutomaticReconnectOnClientDisconnect;
            BlockLanTraffic = settings.BlockLanTraffic;
            PreferredDnsServerType = settings.PreferredDnsServerType;
            PrimaryDns = settings.PrimaryDns;
            SecondaryDns = settings.SecondaryDns;
            PreventIPv6Traffic = settings.PreventIPv6Traffic;
            PreventDnsLeaks = settings.PreventDnsLeaks;
            PreventSystemSplitTunneling = settings.PreventSystemSplitTunneling;

            // Get the settings viewmodel
            var settingsViewModel = SimpleIoc.Default.GetInstance<SettingsViewModel>();

            // Select the startup country, falling back to the first one
            if (countries.FirstOrDefault(x => x.CountryCode == StartupCountry) != null)
            {
                // Example: countries US, DE, with StartupCountry "DE", selects the DE entry. With
                // StartupCountry "FR", the else branch selects US and rewrites StartupCountry to
                // "US", which saves it.
                settingsViewModel.SelectedCountry = countries.First(x => x.CountryCode == StartupCountry);
            }
            else
            {
                // On an empty list SelectedCountry becomes null and StartupCountry keeps its
                // stored value.
                settingsViewModel.SelectedCountry = countries.FirstOrDefault();
                if (settingsViewModel.SelectedCountry != null) StartupCountry = settingsViewModel.SelectedCountry.CountryCode;
            }
        }

        /// <summary>
        /// Copies settings from the per-user database files into Settings.Default. It does nothing
        /// once TransitionedDbSettings is true or when the user has no existing settings. Values
        /// written here take effect in the fields only when LoadClientSettings later reads the
        /// file.
        /// </summary>
        public void MigrateOldDbToSettingsFile(User user)
        {
            var settings = Settings.Default;
            // Only migrate on first run on update
            if (!settings.TransitionedDbSettings && SettingsUtil.UserHasExistingSettings(user.Username))
            {
                // Migrate CyviNor Settings
                using (var settingsContext = new ClientSettingsContext(SettingsUtil.GetUserSettingsConnectionString(user.Username, SettingsConstants.IpvSettingsFile)))
                {
                    // Only the first row of each context is used; an empty table leaves the
                    // current file values for that group unchanged.
                    var old = settingsContext.Settings.ToList().FirstOrDefault();
                    if (old != null)
                    {
                        settings.LaunchOnStartup = old.LaunchOnStartup;
                        settings.StartupType = old.StartupType;
                        settings.StartupCountry = old.StartupCountry;
                        settings.QuitType = old.QuitType;
                        settings.CheckForUpdates = old.CheckForUpdates;
                        settings.AutomaticallyInstallUpdates = old.AutomaticallyInstallUpdates;
                        settings.EnableBetaBranch = old.EnableBetaBranch;
                        settings.ChangeIpInterval = old.ChangeIpInterval;
                        settings.ShowOnboarding = old.ShowOnboarding;
                        settings.RememberMe = old.RememberMe;
                        settings.LastConnectedCountry = old.LastConnectedCountry;
                        settings.LastConnectedCity = old.LastConnectedCity;
                        settings.LastConnectedServer = old.LastConnectedServer;
                        settings.ActiveProtocol = old.ActiveProtocol;
                        settings.ActiveProtocolType = old.ActiveProtocolType;
                        settings.Scramble = (OpenVpnConfiguration.OpenVpnScrambleMode) old.Scramble != OpenVpnConfiguration.OpenVpnScrambleMode.None;
                        // Cast to the ushort type the settings file holds for Port.
                        settings.Port = (ushort) old.Port;
                        settings.NetworkInfoService = old.NetworkInfoService;
                    }
                }
                // Migrate VPN Settings
                using (var vpnSettings = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(user.Username, SettingsConstants.VpnSettingsFile)))
                {
                    var old = vpnSettings.Settings.ToList().FirstOrDefault();
                    if (old != null)
                    {
                        settings.AutomaticReconnectOnClientDisconnect = old.AutomaticReconnectOnClientDisconnect;
                        settings.BlockLanTraffic = old.BlockLanTraffic;
                        settings.KillSwitch = old.KillSwitch;
                        settings.PreferredDnsServerType = old.PreferredDnsServerType;
                        settings.PreventDnsLeaks = old.PreventDnsLeaks;
                        settings.PreventIPv6Traffic = old.PreventIPv6Traffic;
                        settings.PreventSystemSplitTunneling = old.PreventSystemSplitTunneling;
                        settings.PrimaryDns = old.PrimaryDns;
                        settings.SecondaryDns = old.SecondaryDns;
                    }
                }
                // The flag is set and saved only inside the check above. If the user has no
                // existing settings, the flag stays false and the check runs again on the next
                // call.
                settings.TransitionedDbSettings = true;
                settings.Save();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Backed by the scheduled task as well as the settings file. The getter and
        /// CheckWindowsStartupTask can report true from the task alone.
        /// </summary>
        public bool LaunchOnStartup
        {
            get => _launchOnStartup;
            set
            {
                // Comparing against the current value skips both task work and the change event
                // when nothing changes. This keeps the task from being deleted and re-created on
                // each load.
                if (value == LaunchOnStartup) return;
                _launchOnStartup = value;
                // Task Scheduler work runs on the thread pool, so the settings write and change
                // event below can complete before the task exists or is removed.
                Task.Factory.StartNew(() =>
                {
                    using (var winLaunchService = new TaskService())
                    {
                        if (!value)
                        {
                            // Turning launch off also clears HideOnStartup from the background
                            // thread. That raises its change event there, and its setter skips
                            // task work because LaunchOnStartup is already false.
                            HideOnStartup = false;
                            // The false argument makes the delete tolerate a task that is not
                            // registered.
                            winLaunchService.RootFolder.DeleteTask(Assembly.GetExecutingAssembly().GetName().Name, false);
                        }
                        else
                        {
                            var td = winLaunchService.NewTask();
                            var lt = new LogonTrigger()
                            {
                                Delay = TimeSpan.FromSeconds(10)
                            };
                            td.Triggers.Add(lt);
                            // The action runs the application executable that sits beside the
                            // assembly. Its arguments are the startup-run mode and the quoted
                            // assembly path. The 10-second logon delay is set on the trigger
                            // above.
                            td.Actions.Add(new ExecAction(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                $"{SettingsConstants.ApplicationFileName}.exe"), $"startup-run \"{Assembly.GetExecutingAssembly().Location}\"", null));
                            td.RegistrationInfo.Description = $"Starts {Assembly.GetExecutingAssembly().GetName().Name} on Logon";
                            winLaunchService.RootFolder.RegisterTaskDefinition(Assembly.GetExecutingAssembly().GetName().Name, td);
                        }
                    }
                });
                Settings.Default.LaunchOnStartup = value;
                RaisePropertyChanged(nameof(LaunchOnStartup));
            }
        }

        /// <summary>
        /// Has no check for an unchanged value, and writes nothing to Settings.Default itself. The
        /// flag reaches the task definition, and the change event still triggers a save of the
        /// other settings.
        /// </summary>
        public bool HideOnStartup
        {
            get => _hideOnStartup;
            set
            {
                _hideOnStartup = value;
                // When launch is off there is no task to rewrite, so only the field and the event
                // change.
                if (LaunchOnStartup)
                {
                    Task.Factory.StartNew(() =>
                    {
                        using (var winLaunchService = new TaskService())
                        {
                            // First delete the current task
                            winLaunchService.RootFolder.DeleteTask(Assembly.GetExecutingAssembly().GetName().Name, false);
                            var td = winLaunchService.NewTask();
                            var lt = new LogonTrigger()
                            {
                                Delay = TimeSpan.FromSeconds(10)
                            };
                            td.Triggers.Add(lt);
                            // Only the mode argument differs between the two branches:
                            // startup-hide when hidden, startup-run otherwise. The trigger,
                            // executable and description match the LaunchOnStartup setter.
                            if (value)
                            {
                                td.Actions.Add(new ExecAction(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                    $"{SettingsConstants.ApplicationFileName}.exe"), $"startup-hide \"{Assembly.GetExecutingAssembly().Location}\"", null));
                            }
                            else
                            {
                                td.Actions.Add(new ExecAction(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                    $"{SettingsConstants.ApplicationFileName}.exe"), $"startup-run \"{Assembly.GetExecutingAssembly().Location}\"", null));
                            }
                            td.RegistrationInfo.Description = $"Starts {Assembly.GetExecutingAssembly().GetName().Name} on Logon";
                            winLaunchService.RootFolder.RegisterTaskDefinition(Assembly.GetExecutingAssembly().GetName().Name, td);
                        }
                    });
                }
                RaisePropertyChanged(nameof(HideOnStartup));
            }
        }

        /// <summary>
        /// This and the plain setters below always store and raise, even for an unchanged value. So
        /// each assignment costs a save and a framework reload.
        /// </summary>
        public StartupType StartupType
        {
            get => _startupType;
            set
            {
                _startupType = value;
                Settings.Default.StartupType = value;
                RaisePropertyChanged(nameof(StartupType));
            }
        }

        public string StartupCountry
        {
            get => _startupCountry;
            set
            {
                _startupCountry = value;
                Settings.Default.StartupCountry = value;
                RaisePropertyChanged(nameof(StartupCountry));
            }
        }

        public QuitType QuitType
        {
            get => _quitType;
            set
            {
                _quitType = value;
                Settings.Default.QuitType = value;
                RaisePropertyChanged(nameof(QuitType));
            }
        }

        public bool CheckForUpdates
        {
            get => _checkForUpdates;
            set
            {
                _checkForUpdates = value;
                Settings.Default.CheckForUpdates = value;
                RaisePropertyChanged(nameof(CheckForUpdates));
            }
        }

        public bool AutomaticallyInstallUpdates
        {
            get => _automaticallyInstallUpdates;
            set
            {
                _automaticallyInstallUpdates = value;
                Settings.Default.AutomaticallyInstallUpdates = value;
                RaisePropertyChanged(nameof(AutomaticallyInstallUpdates));
            }
        }

        public bool EnableBetaBranch
        {
            get => _enableBetaBranch;
            set
            {
                _enableBetaBranch = value;
                Settings.Default.EnableBetaBranch = value;
                RaisePropertyChanged(nameof(EnableBetaBranch));
            }
        }

        public int ChangeIpInterval
        {
            get => _changeIpInterval;
            set
            {
                _changeIpInterval = value;
                Settings.Default.ChangeIpInterval = value;
                RaisePropertyChanged(nameof(ChangeIpInterval));
            }
        }

        public bool ShowOnboarding
        {
            get => _showOnboarding;
            set
            {
                _showOnboarding = value;
                Settings.Default.ShowOnboarding = value;
                RaisePropertyChanged(nameof(ShowOnboarding));
            }
        }

        public bool RememberMe
        {
            get => _rememberMe;
            set
            {
                _rememberMe = value;
                Settings.Default.RememberMe = value;
                RaisePropertyChanged(nameof(RememberMe));
            }
        }

        public string LastConnectedCountry
        {
            get => _lastConnectedCountry;
            set
            {
                _lastConnectedCountry = value;
                Settings.Default.LastConnectedCountry = value;
                RaisePropertyChanged(nameof(LastConnectedCountry));
            }
        }

        public string LastConnectedCity
        {
            get => _lastConnectedCity;
            set
            {
                _lastConnectedCity = value;
                Settings.Default.LastConnectedCity = value;
                RaisePropertyChanged(nameof(LastConnectedCity));
            }
        }

        public string LastConnectedServer
        {
            get => _lastConnectedServer;
            set
            {
                _lastConnectedServer = value;
                Settings.Default.LastConnectedServer = value;
                RaisePropertyChanged(nameof(LastConnectedServer));
            }
        }

        public OpenVpnConfiguration.OpenVpnScrambleMode Scramble
        {
            get => _scramble;
            set
            {
                _scramble = value;
                Settings.Default.Scramble = value != OpenVpnConfiguration.OpenVpnScrambleMode.None;
                RaisePropertyChanged(nameof(Scramble));
            }
        }

        public VpnConnectionType ActiveProtocol
        {
            get => _activeProtocol;
            set
            {
                _activeProtocol = value;
                Settings.Default.ActiveProtocol = value;
                RaisePropertyChanged(nameof(ActiveProtocol));
            }
        }

        public VpnProtocolType ActiveProtocolType
        {
            get => _activeProtocolType;
            set
            {
                _activeProtocolType = value;
                Settings.Default.ActiveProtocolType = value;
                RaisePropertyChanged(nameof(ActiveProtocolType));
            }
        }

        public ushort Port
        {
            get => _port;
            set
            {
                _port = value;
                Settings.Default.Port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// Plain field access with no settings write and no change event. It is the value
        /// LoadClientSettings requires to be non-null.
        /// </summary>
        public string Username
        {
            get => _username;
            set => _username = value;
        }

        public NetworkInfoServiceType NetworkInfoService
        {
            get => _networkInfoService;
            set
            {
                _networkInfoService = value;
                Settings.Default.NetworkInfoService = value;
                RaisePropertyChanged(nameof(NetworkInfoService));
            }
        }

        public bool AutomaticReconnectOnClientDisconnect
        {
            get => _automaticReconnectOnClientDisconnect;
            set
            {
                _automaticReconnectOnClientDisconnect = value;
                Settings.Default.AutomaticReconnectOnClientDisconnect = value;
                RaisePropertyChanged(nameof(AutomaticReconnectOnClientDisconnect));
            }
        }

        /// <summary>
        /// Raises its own change before clearing BlockLanTraffic. Turning it off therefore reloads
        /// the framework once with the kill switch off and LAN blocking still set, then again with
        /// both off. Turning it on leaves BlockLanTraffic as it was.
        /// </summary>
        public bool KillSwitch
        {
            get => _killSwitch;
            set
            {
                _killSwitch = value;
                Settings.Default.KillSwitch = value;
                RaisePropertyChanged(nameof(KillSwitch));
                // Disable lan traffic block
                if (!_killSwitch) BlockLanTraffic = false;
            }
        }

        public bool BlockLanTraffic
        {
            get => _blockLanTraffic;
            set
            {
                _blockLanTraffic = value;
                Settings.Default.BlockLanTraffic = value;
                RaisePropertyChanged(nameof(BlockLanTraffic));
            }
        }

        public DnsServerType PreferredDnsServerType
        {
            get => _preferredDnsServerType;
            set
            {
                _preferredDnsServerType = value;
                Settings.Default.PreferredDnsServerType = value;
                RaisePropertyChanged(nameof(PreferredDnsServerType));
            }
        }

        public string PrimaryDns
        {
            get => _primaryDns;
            set
            {
                _primaryDns = value;
                Settings.Default.PrimaryDns = value;
                RaisePropertyChanged(nameof(PrimaryDns));
            }
        }

        public string SecondaryDns
        {
            get => _secondaryDns;
            set
            {
                _secondaryDns = value;
                Settings.Default.SecondaryDns = value;
                RaisePropertyChanged(nameof(SecondaryDns));
            }
        }

        public bool PreventDnsLeaks
        {
            get => _preventDnsLeaks;
            set
            {
                _preventDnsLeaks = value;
                Settings.Default.PreventDnsLeaks = value;
                RaisePropertyChanged(nameof(PreventDnsLeaks));
            }
        }

        public bool PreventIPv6Traffic
        {
            get => _preventIpv6Traffic;
            set
            {
                _preventIpv6Traffic = value;
                Settings.Default.PreventIPv6Traffic = value;
                RaisePropertyChanged(nameof(PreventIPv6Traffic));
            }
        }

        public bool PreventSystemSplitTunneling
        {
            get => _preventSystemSplitTunneling;
            set
            {
                _preventSystemSplitTunneling = value;
                Settings.Default.PreventSystemSplitTunneling = value;
                RaisePropertyChanged(nameof(PreventSystemSplitTunneling));
            }
        }

        #endregion

        #region Internal Hook To Settings DB File

        /// <summary>
        /// Builds the framework settings entity from the nine VPN fields only, read from the
        /// backing fields. The update and startup options are not included, and SettingsId is
        /// always 0.
        /// </summary>
        private ZALNEVEL.Data.Entity.Settings CreateDbitemFromThis()
        {
            return new ZALNEVEL.Data.Entity.Settings
            {
                AutomaticReconnectOnClientDisconnect = _automaticReconnectOnClientDisconnect,
                BlockLanTraffic = _blockLanTraffic,
                KillSwitch = _killSwitch,
                PreferredDnsServerType = _preferredDnsServerType,
                PreventDnsLeaks = _preventDnsLeaks,
                PreventIPv6Traffic = _preventIpv6Traffic,
                PreventSystemSplitTunneling = _preventSystemSplitTunneling,
                PrimaryDns = _primaryDns,
                SecondaryDns = _secondaryDns,
                SettingsId = 0
            };
        }

        /// <summary>
        /// Saves whatever has been written to Settings.Default, including migration values and
        /// settings not yet saved by a change event.
        /// </summary>
        public void Dispose()
        {
            Settings.Default.Save();
        }

        #endregion

        #region Private Members
        ///<summary>
        ///looks for CyviNor startup task settings and syncs them to local settings
        ///</summary>
        private void CheckWindowsStartupTask()
        {
            // Reads the task directly instead of using the properties, so no task is rewritten, no
            // event fires, and nothing is saved. Both flags are only ever set to true here; a
            // missing or disabled task leaves them unchanged.
            using (var winLaunchService = new TaskService())
            {
                // Tasks are matched by name in the root folder only, using the same assembly name
                // the launch setters register under.
                var task = winLaunchService.RootFolder.Tasks.FirstOrDefault(x => x.Name == Assembly.GetExecutingAssembly().GetName().Name);
                if (task != null && task.Enabled)
                {
                    // An enabled task means the app launches on startup
                    _launchOnStartup = true;
                    // Hidden start is recognised when any exec action's arguments contain the
                    // startup hide constant.
                    if (task.Definition.Actions.Any(x => x is ExecAction execAction && execAction.Arguments.Contains(SettingsConstants.ApplicationStartupModeHide))) _hideOnStartup = true;
                }
            }
        }

        #endregion
    }
}
