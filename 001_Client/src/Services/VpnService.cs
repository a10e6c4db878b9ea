/*
 * Manages the lifecycle of a single VPN connection and narrows a user's selection of country, city
 * or server down to one server configuration. The public Connect overloads walk from selection to
 * city to server to configuration, and may stop at a maintenance or high-load dialog or raise
 * VpnInitiateError. The final Connect builds an OpenVPN or RAS configuration and then chains
 * several steps: it disconnects any current client, creates a new VpnClient on the UI thread,
 * blocks on a pool thread in ConnectClient until the client reports Connected or Error, and
 * finishes back on the UI thread. ConnectionStatus is the shared state: its setter records the
 * last server and raises VpnStatusChanged, and OnPropertyChanged starts or stops the IP-change and
 * server-refresh timers from it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Annotations;
using CyviNor.Client.Base;
using CyviNor.Client.Messages;
using CyviNor.Client.Properties;
using CyviNor.Client.Resources;
using CyviNor.Client.Utils;
using CyviNor.Client.Utils.Modal;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.Views;
using NLog;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Utils;
using ZALNEVEL.Vpn;
using Execute = CyviNor.Client.Utils.Execute;

namespace CyviNor.Client.Services {
	/// <summary>
	/// Property notifications come from NotifyPropertyBase; the service also listens to its own
	/// PropertyChanged to drive its timers.
	/// </summary>
	public class VpnService : NotifyPropertyBase, IVpnService {
		#region Fields

		/// <summary>
		/// Holds the protocol that was requested and may be null. Automatic reconnects and IP
		/// changes pass it back into Connect, where a null value falls back to the settings again.
		/// </summary>
		private VpnProtocolType? _connectionVpnProtocol;
		private VpnConnectionType? _connectionVpnType;
		private VpnConnectionStatus _connectionStatus;
		private DateTime _connectionStartTime;
		private Exception _lastConnectionException;

		/// <summary>
		/// Only written through the Client setter, which disposes the old instance when it is
		/// cleared.
		/// </summary>
		private VpnClient _client;

		private readonly ServerProviderService _serverProviderService;
		private readonly UserProviderService   _userProviderService;
		private readonly ISettingsProviderService _settingsProviderService;
		private readonly NetworkConnectivityService _networkConnectivityService;

		/// <summary>
		/// Created anew on each transition to Connected and stopped when the status becomes
		/// Disconnected or Exception.
		/// </summary>
		private DispatcherTimer changeIpTimer;
		/// <summary>
		/// Created once on the first Connected status and stopped only in Dispose.
		/// </summary>
		private DispatcherTimer updateServersTimer;

		private Server _connectedServer;
		private Logger _log;

		private bool _firstLaunch;
		/// <summary>
		/// While this task is unfinished, further Connect(ServerConfiguration) calls return at
		/// once.
		/// </summary>
		private Task _connectTask;
		/// <summary>
		/// Lets overlapping disconnect requests share one task instead of starting a second one.
		/// </summary>
		private Task _disconnectTask;

		#endregion

		#region Events

		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthChanged;

		public event EventHandler<ConnectionStatusEventArgs> VpnStatusChanged;

		public event EventHandler<EventArgs> VpnConnected;

		public event EventHandler<EventArgs> VpnDisconnected;

		public event EventHandler<ExceptionEventArgs> VpnConnectionError;

		public event EventHandler<ExceptionEventArgs> VpnInitiateError;

		#endregion

		#region Constructors

		/// <summary>
		/// The DataRefreshed subscription is undone in Dispose; the PropertyChanged subscription
		/// feeds OnPropertyChanged.
		/// </summary>
		public VpnService(ServerProviderService serverProviderService, UserProviderService userProviderService, ISettingsProviderService settingsProviderService, NetworkConnectivityService networkConnectivityService) {
			_log = LogManager.GetLogger("VpnService");
			_networkConnectivityService = networkConnectivityService;
			_serverProviderService = serverProviderService;
			_userProviderService   = userProviderService;
			_serverProviderService.DataRefreshed += ServerProviderService_OnDataRefreshed;
            _settingsProviderService = settingsProviderService;

			PropertyChanged += OnPropertyChanged;
		}

		/// <summary>
		/// While connected, swaps the server for the freshly loaded instance with the same name,
		/// keeping the old object if none matches. It writes the field, so no ConnectedServer
		/// notification fires. It then warns about load or upcoming maintenance.
		/// </summary>
		private void ServerProviderService_OnDataRefreshed(object sender, EventArgs args) {
			if (ConnectionStatus == VpnConnectionStatus.Connected) {
				_connectedServer = _serverProviderService.Countries.SelectMany(x => x.Cities).SelectMany(x => x.Servers).FirstOrDefault(a => a.Name == _connectedServer.Name) ?? _connectedServer;
				// Load above 85 wins, and maintenance is not reported in the same refresh.
				if (ConnectedServer?.Capacity > 85) {
					Messenger.Default.Send(new NotifyUserMessage(Strings.POPUP_HIGH_LOAD));
				} else if ((ConnectedServer?.ScheduledMaintenanceDate != DateTime.MinValue) && (ConnectedServer?.ScheduledMaintenanceDate != null) && (ConnectedServer.ScheduledMaintenanceDate > DateTime.Now)) {
					TimeSpan timeBeforeMaint = ConnectedServer.ScheduledMaintenanceDate - DateTime.Now;
					// Maintenance 45 minutes away gives TotalHours 0.75 and shows Minutes=45;
					// 3h20m away gives 3.33, which is at most 6, and shows Hours=3; 7 hours away
					// shows nothing.
					if (timeBeforeMaint.TotalHours <= 1) {
						Messenger.Default.Send(new NotifyUserMessage(string.Format(Strings.POPUP_MAINT_MIN, timeBeforeMaint.Minutes)));
					} else if (timeBeforeMaint.TotalHours <= 6) {
						Messenger.Default.Send(new NotifyUserMessage(string.Format(Strings.POPUP_MAINT, timeBeforeMaint.Hours)));
					}
				}
			}
		}

		#endregion

		#region Properties

		public VpnProtocolType? ConnectionVpnProtocol {
			get { return this._connectionVpnProtocol; }
			set {
				// Unchanged values raise no notification; the same holds for ConnectionVpnType.
				if (this._connectionVpnProtocol == value) {
					return;
				}

				this._connectionVpnProtocol = value;
				this.RaisePropertyChanged("ConnectionVpnProtocol");
			}
		}

		public VpnConnectionType? ConnectionVpnType {
			get { return this._connectionVpnType; }
			set {
				if (this._connectionVpnType == value) {
					return;
				}

				this._connectionVpnType = value;
				this.RaisePropertyChanged("ConnectionVpnType");
			}
		}

		/// <summary>
		/// No equality check here, so each assignment logs, notifies and fires VpnStatusChanged
		/// even when the value is the same.
		/// </summary>
		public VpnConnectionStatus ConnectionStatus {
			get {
				return this._connectionStatus;
			}
			set {
				this._log.Info("Vpn State Was {0}, Set To {1}", this._connectionStatus, value);
				// Connected needs ConnectedServer with its City and Country set; Connect assigns
				// ConnectedServer before the status reaches Connected.
				if (value == VpnConnectionStatus.Connected) {
					_settingsProviderService.LastConnectedServer = ConnectedServer.Name;
					_settingsProviderService.LastConnectedCity = ConnectedServer.City.Prefix;
					_settingsProviderService.LastConnectedCountry = ConnectedServer.City.Country.CountryCode;
				}

				this._connectionStatus = value;
				this.RaisePropertyChangedOnUiThread("ConnectionStatus");

				if (!AppDomain.CurrentDomain.IsFinalizingForUnload()) {
					// Dispatcher.Invoke is synchronous, so a pool thread setting the status
					// (ConnectClient sets Connecting) waits here until the UI handlers have run.
					Application.Current?.Dispatcher?.Invoke(() => {
						VpnStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(value));
					});
				} else {
					// The dispatcher will never return in this case.
					// To get around the rare occasion of the app waiting on this, called InvokeAsync (causing the lambda not to be evaluated)
					Application.Current?.Dispatcher?.InvokeAsync(() => { VpnStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(value)); });
				}
			}
		}

		public Server ConnectedServer {
			get { return this._connectedServer; }
			set {
				this._connectedServer = value;
				this.RaisePropertyChanged("ConnectedServer");
			}
		}

		public DateTime ConnectionStartTime {
			get { return this._connectionStartTime; }
			set {
				this._connectionStartTime = value;
				this.RaisePropertyChanged("ConnectionStartTime");
			}
		}

		public Exception LastConnectionException {
			get { return this._lastConnectionException; }
			set {
				this._lastConnectionException = value;
				this.RaisePropertyChanged("LastConnectionException");
			}
		}

		public VpnClient Client {
			get { return _client; }
			private set {
				// Assigning the same instance is ignored. Assigning null disposes the current
				// client, while assigning a new client over an old one does not dispose the old
				// one.
				if (_client?.Equals(value) == true) {
					_log.Trace("Already Disposing");
					return;
				}
				// Disconnect is already called
				if (value == null) {
					_client?.Dispose();
					_log.Trace("Disposing client");
				}
				_client = value;
				RaisePropertyChangedOnUiThread(nameof(Client));
			}
		}

		#endregion

		#region Connect

		/// <summary>
		/// Uses the connection type and protocol stored in settings.
		/// </summary>
		public void Connect() {
			Connect(_settingsProviderService.ActiveProtocol, _settingsProviderService.ActiveProtocolType);
		}

		/// <summary>
		/// Picks the most specific selection: server first, then city, then country, then the first
		/// country in the list.
		/// </summary>
		public void Connect(VpnConnectionType ConnectionType, VpnProtocolType ProtocolType) {
			if (_serverProviderService.SelectedServer != null) {
				Connect(_serverProviderService.SelectedServer, ConnectionType, ProtocolType);
				return;
			}
			if (_serverProviderService.SelectedCity != null) {
				Connect(_serverProviderService.SelectedCity, ConnectionType, ProtocolType);
				return;
			}
			if (_serverProviderService.SelectedCountry != null) {
				Connect(_serverProviderService.SelectedCountry, ConnectionType, ProtocolType);
				return;
			}

			_log.Error("No server, city or country selected, falling back to the first country");
			if (_serverProviderService.Countries.Count > 0) {
				Connect(_serverProviderService.Countries.First(), ConnectionType, ProtocolType);
				return;
			}
			_log.Warn("No countries available to connect to");
		}

		/// <summary>
		/// Unhidden city with the lowest ping; cities without a ping sort last through
		/// int.MaxValue. If no city qualifies, the failure goes out as VpnInitiateError instead of
		/// an exception.
		/// </summary>
		public void Connect([NotNull] Country Country, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) {
			City bestCity = Country.Cities.Where(x => !x.IsHidden).OrderBy(x => x.PingResponseTime ?? int.MaxValue).FirstOrDefault();
			if (bestCity == null) {
				VpnInitiateError?.Invoke(this, new ExceptionEventArgs(new BestCityNotFoundException(Country, "No available city found for the selected country")));
				return;
			}
			Connect(bestCity, ConnectionType, ProtocolType);
		}

		public void Connect([NotNull] City City, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) {
			// A missing type or protocol is filled from settings.
			if (!ConnectionType.HasValue) {
				ConnectionType = _settingsProviderService.ActiveProtocol;
			}
			if (!ProtocolType.HasValue) {
				ProtocolType = _settingsProviderService.ActiveProtocolType;
			}

			// If any server in this city has no configurations loaded, the city is swapped for the
			// provider's city with the same name. First throws if no such city exists.
			if (City.Servers.Any(x => x.ServerConfigurations.Count == 0)) {
				City = _serverProviderService.Countries.SelectMany(x => x.Cities).First(x => x.Name == City.Name);
			}

			// A server qualifies if it is not hidden and has a configuration of the wanted type
			// below 100 capacity. For OpenVPN, that configuration must also match the protocol and
			// have its scramble flag equal to "scramble mode is not None". The four least loaded
			// qualifying servers are kept and one is picked at random: capacities 10,20,30,40,50
			// leave 10–40, each chosen by the random Guid order.
			Server bestServer = City.Servers
				.Where(x => x.ServerConfigurations.Any(sc => sc.ConnectionType == ConnectionType
					&& !(sc.Capacity >= 100)
					&& (ConnectionType != VpnConnectionType.OpenVpn || (sc.Protocol == ProtocolType && sc.ScrambleEnabled == (_settingsProviderService.Scramble != OpenVpnConfiguration.OpenVpnScrambleMode.None))))
					&& !x.IsHidden)
				.OrderBy(x => x.Capacity)
				.Take(4)
				.OrderBy(x => Guid.NewGuid())
				.FirstOrDefault();

			if (bestServer == null) {
				VpnInitiateError?.Invoke(this, new ExceptionEventArgs(new BestServerNotFoundException(City, "No available server found for the selected city")));
				return;
			}

			// At 85 or more the connect dialog is given this server and takes over; nothing
			// connects here.
			if (bestServer.Capacity >= 85) {
				_log.Warn("Server {0} is under high load ({1}%)", bestServer, bestServer.Capacity);
				SimpleIoc.Default.GetInstance<ConnectDialogViewModel>().SetTarget(bestServer);
				((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(ModalPresenter.GetConnectDialog());
				return;
			}

			Connect(bestServer, ConnectionType, ProtocolType);
		}

		public void Connect([NotNull] Server Server, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType) {
			// Stores the values as passed, including null, before they are defaulted below.
			ConnectionVpnProtocol = ProtocolType;
			ConnectionVpnType = ConnectionType;
			if (!ConnectionType.HasValue) {
				ConnectionType = _settingsProviderService.ActiveProtocol;
			}
			if (!ProtocolType.HasValue) {
				ProtocolType = _settingsProviderService.ActiveProtocolType;
			}

			// Takes the first configuration with the same type, protocol and scramble rules as the
			// city filter, but without the capacity limit.
			ServerConfiguration configuration = Server.ServerConfigurations.FirstOrDefault(x => x.ConnectionType == ConnectionType
				&& (ConnectionType != VpnConnectionType.OpenVpn || (x.Protocol == ProtocolType && x.ScrambleEnabled == (_settingsProviderService.Scramble != OpenVpnConfiguration.OpenVpnScrambleMode.None))));
			if (configuration == null) {
				VpnInitiateError?.Invoke(this, new ExceptionEventArgs(new ServerConfigurationNotFoundException(Server, "No matching configuration found for the selected server")));
				return;
			}

			TimeSpan? timeBeforeMaint = null;
			// A past date or DateTime.MinValue leaves this null, and the lifted comparison below
			// then yields false.
			if (Server.ScheduledMaintenanceDate != DateTime.MinValue && Server.ScheduledMaintenanceDate > DateTime.Now) {
				timeBeforeMaint = Server.ScheduledMaintenanceDate - DateTime.Now;
			}

			// Maintenance within 6 hours hands the configuration to the connect dialog and
			// returns.
			if (timeBeforeMaint?.TotalHours <= 6) {
				_log.Warn("Server {0} has scheduled maintenance", configuration.Server.Name);
				SimpleIoc.Default.GetInstance<ConnectDialogViewModel>().SetTarget(configuration);
				((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(ModalPresenter.GetConnectDialog());
				return;
			}

			Connect(configuration);
		}

		public void Connect([NotNull] ServerConfiguration configuration) {
			// Stops overlapping connect attempts.
			if (_connectTask?.IsCompleted == false) {
				return;
			}

			OpenVpnProcessUtil.KillAllOpenVpnProcesses("openvpn");
			IVpnConfiguration vpnConfiguration = null;
			try {
				if (configuration.ConnectionType == VpnConnectionType.OpenVpn) {
					if (NetworkInterfaceExtensions.GetSupportedTapDevice(NetworkInterface.GetAllNetworkInterfaces()) == null) {
						_log.Warn("No supported TAP device found");
						throw new TapDeviceNotFoundException(null);
					}

					// A missing port is written into the configuration object: 3074 when
					// scrambling is on, otherwise the port from settings.
					if (!configuration.Port.HasValue) {
						if (configuration.ScrambleEnabled) {
							configuration.Port = 3074;
						} else {
							configuration.Port = _settingsProviderService.Port;
						}
					}

					OpenVpnConfiguration openVpnConfiguration = new OpenVpnConfiguration(_userProviderService.User, configuration.Server, configuration,
						Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenVPN"),
						Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenVPN"),
						"client.ovpn", "ca.crt") {
						OpenVpnFileName = "openvpn.exe"
					};
					openVpnConfiguration.TapInterface = NetworkInterfaceExtensions.GetSupportedTapDevice(NetworkInterface.GetAllNetworkInterfaces());
					vpnConfiguration = openVpnConfiguration;
				} else if (configuration.ConnectionType == VpnConnectionType.PPTP || configuration.ConnectionType == VpnConnectionType.L2TP || configuration.ConnectionType == VpnConnectionType.SSTP) {
					vpnConfiguration = new RasConfiguration(_userProviderService.User, configuration.Server, configuration, "VPN", "VPN Connection", configuration.ConnectionType);
				}
			} catch (Exception e) {
				VpnInitiateError?.Invoke(this, new ExceptionEventArgs(e));
				return;
			}

			// The continuations below capture the current synchronization context, so this method
			// must run on the UI thread. When it is called elsewhere it reposts itself, which
			// repeats the process kill and the configuration build.
			if (!Execute.IsOnUiThread) {
				_log.Trace("Connect called off the UI thread, posting to the UI thread");
				Execute.PostToUIThread(() => Connect(configuration));
				return;
			}

			// ContinueWith without options runs the next step even when the disconnect faulted;
			// ConnectClient then checks the task of this first continuation.
			_connectTask = DisconnectConnection()
				.ContinueWith(task => {
					_log.Info("Connecting to {0} using {1} over {2}", configuration.Server.Name, configuration.Protocol, configuration.ConnectionType);
					// Status and ConnectedServer are set on the UI thread before the client
					// exists, so the Connected branch of the status setter can rely on
					// ConnectedServer.
					ConnectionStatus = VpnConnectionStatus.InitiatingVpn;
					ConnectedServer = configuration.Server;
					ConnectionVpnProtocol = configuration.Protocol;
					ConnectionVpnType = configuration.ConnectionType;
					Client = new VpnClient(vpnConfiguration);
					Client.ConnectionStatusChanged += OnClientConnectionStatusChanged;
				}, TaskScheduler.FromCurrentSynchronizationContext())
				.ContinueWith(ConnectClient, TaskScheduler.Default)
				.ContinueWith(clientTask => {
					// Any exception thrown in ConnectClient surfaces here. The client is cleared
					// and disposed and the status returns to Disconnected.
					if (clientTask.IsFaulted) {
						_log.Error(clientTask.Exception?.GetBaseException(), "Failed to connect to the VPN");
						Client = null;
						ConnectionStatus = VpnConnectionStatus.Disconnected;

						if (clientTask.Exception?.InnerExceptions.FirstOrDefault() == null) {
							VpnConnectionError?.Invoke(this, new ExceptionEventArgs(new VpnUnknownExceptionException(Strings.UNKNOWN_VPN_ERROR)));
							return;
						}

						// A timeout retries the same configuration when automatic reconnect is
						// enabled; other errors go to VpnConnectionError.
						if (clientTask.Exception.GetBaseException() is VpnTimeoutException && _settingsProviderService.AutomaticReconnectOnClientDisconnect) {
							Execute.PostToUIThread(() => Connect(configuration));
							return;
						}

						VpnConnectionError?.Invoke(this, new ExceptionEventArgs(clientTask.Exception.InnerExceptions.First()));
						return;
					}

					ConnectionStatus = VpnConnectionStatus.Connected;
					// Disconnected and Error are subscribed only after success, so failures during
					// the attempt do not reach the reconnect handler.
					Client.Disconnected += OnClientOnVpnStatusChanged;
					Client.Error += OnClientOnVpnStatusChanged;
					Client.BandwidthStatisticsChanged += OnClientOnBandwidthChanged;
					OnClientOnVpnConnected(this, null);
					VpnConnected?.Invoke(this, EventArgs.Empty);
				}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Runs on a pool thread and blocks it, and rethrows any failure of the previous step.
		/// </summary>
		private void ConnectClient(Task task) {
			if (task.IsFaulted) {
				throw task.Exception.InnerException;
			}

			Exception connectionError = null;
			ManualResetEventSlim connectionEvent = new ManualResetEventSlim();
			EventHandler<ConnectionStatusEventArgs> handler = (sender, args) => {
				if (args.Exception != null) {
					connectionError = args.Exception;
				}
				connectionEvent.Set();
			};

			// Subscribing before Client.Connect is posted means an event raised during Connect is
			// not missed.
			Client.Error += handler;
			Client.Connected += handler;
			ConnectionStatus = VpnConnectionStatus.Connecting;
			// Waits up to 5 s for the post and then up to 60 s for the event, so a silent client
			// fails after at most about 65 s with VpnTimeoutException.
			Execute.PostToUIThreadAsync(Client.Connect).Wait(TimeSpan.FromSeconds(5));
			if (!connectionEvent.Wait(TimeSpan.FromSeconds(60))) {
				connectionError = new VpnTimeoutException(ZALNEVEL.Resources.Strings.RAS_CONNECTION_TIMEOUT);
			}
			// The handlers are removed on both success and failure so later events do not touch
			// this attempt's locals.
			Client.Error -= handler;
			Client.Connected -= handler;

			if (connectionError != null) {
				throw connectionError;
			}

			// Holds the pool thread 2.5 s longer before the final step marks the status Connected.
			Task.Delay(TimeSpan.FromSeconds(2.5)).Wait();
		}

		#endregion

		#region Disconnect

		public void Disconnect() {
			// Does not wait for the returned task.
			DisconnectConnection();
		}

		public Task DisconnectConnection() {
			// Any status other than Faulted, RanToCompletion or Canceled counts as in progress,
			// and that same task is returned.
			if (_disconnectTask != null
				&& _disconnectTask.Status != TaskStatus.Faulted
				&& _disconnectTask.Status != TaskStatus.RanToCompletion
				&& _disconnectTask.Status != TaskStatus.Canceled) {
				_log.Warn("Disconnect already in progress");
				return _disconnectTask;
			}

			// Without a client, or when already Disconnected or in Exception, a completed task is
			// returned and no events fire.
			if (ConnectionStatus != VpnConnectionStatus.Disconnected && ConnectionStatus != VpnConnectionStatus.Exception && Client != null) {
				ConnectionStatus = VpnConnectionStatus.Disconnecting;
				// The continuation is scheduled on the caller's synchronization context, so
				// OnClientDisconnected runs on the UI thread when this is called from there.
				_disconnectTask = Task.Run(() => DisconnectClientAsync()).ContinueWith(OnClientDisconnected, TaskScheduler.FromCurrentSynchronizationContext());
				return _disconnectTask;
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Waits up to 10 s for Disconnected, retries once with 5 s more, and then disposes the
		/// client. It pauses 2 s before the disconnect is treated as finished.
		/// </summary>
		private async Task DisconnectClientAsync() {
			if (Client == null) {
				return;
			}

			_log.Info("Disconnecting VPN client");
			ManualResetEventSlim disconnectEvent = new ManualResetEventSlim();
			Client.Disconnected += (sender, args) => disconnectEvent.Set();
			Client.Disconnect();
			if (!disconnectEvent.Wait(TimeSpan.FromSeconds(10))) {
				_log.Warn("VPN client did not disconnect in time, retrying");
				Client.Disconnect();
				if (!disconnectEvent.Wait(TimeSpan.FromSeconds(5))) {
					Client.Dispose();
				}
			}

			_log.Debug("VPN client disconnected");
			await Task.Delay(TimeSpan.FromSeconds(2));
		}

		/// <summary>
		/// Runs even if the disconnect task faulted: it clears and disposes the client, sets
		/// Disconnected and raises VpnDisconnected.
		/// </summary>
		private void OnClientDisconnected(Task task) {
			_log.Info("VPN disconnected");
			Client = null;
			ConnectionStatus = VpnConnectionStatus.Disconnected;
			VpnDisconnected?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// Reconnects through the city and not the server, so the random pick among the four least
		/// loaded servers can give a different server. ConnectedServer still holds the old server
		/// at this point.
		/// </summary>
		private async Task ChangeIpAsync() {
			_log.Info("Change IP time elapsed, reconnecting to VPN");
			await DisconnectConnection();
			Client = null;
			await Task.Delay(500);
			Connect(ConnectedServer.City, ConnectionVpnType, ConnectionVpnProtocol);
		}

		/// <summary>
		/// Runs after every ConnectionStatus assignment, because that setter always notifies.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs) {
			// Handle Automatic Ip Address change
			if (propertyChangedEventArgs.PropertyName == "ConnectionStatus") {
				if (this.ConnectionStatus == VpnConnectionStatus.Disconnected || this.ConnectionStatus == VpnConnectionStatus.Exception) {
					this.changeIpTimer?.Stop();
					this.changeIpTimer = null;
				} else if (this.ConnectionStatus == VpnConnectionStatus.Connected) {
					// A ChangeIpInterval of 0 or less turns off automatic IP changes; the value is
					// in minutes.
					if (this._settingsProviderService.ChangeIpInterval > 0) {
						this.changeIpTimer = new DispatcherTimer() {
							Interval = TimeSpan.FromMinutes(this._settingsProviderService.ChangeIpInterval),
							IsEnabled = true,
						};

						this.changeIpTimer.Tick += async (s, e) => {
							await ChangeIpAsync();
						};
						this.changeIpTimer.Start();
					}

					//Update server infos at interval
					if (this.updateServersTimer == null) {
						// Refreshes server data every 20 minutes; OnDataRefreshed handles the
						// refreshed data.
						this.updateServersTimer           =  new DispatcherTimer() {Interval = TimeSpan.FromMinutes(20)};
						this.updateServersTimer.Tick      += async (s, e) => { await RefreshServerInfo(); };
						this.updateServersTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// A failed token refresh is swallowed, so the server list is still requested with the
		/// current user.
		/// </summary>
		private async Task RefreshServerInfo() {
			if (_userProviderService?.User == null) {
				return;
			}
			try {
				await _userProviderService.RefreshToken();
			} catch { }
			_serverProviderService.RefreshFromApi(_userProviderService.User);
		}

		/// <summary>
		/// Only logs client status changes made during an attempt.
		/// </summary>
		private void OnClientConnectionStatusChanged(object sender, ConnectionStatusEventArgs connectionStatusEventArgs) {
			if (connectionStatusEventArgs.Exception != null) {
				this._log.Error("Vpn client status changed to {0} with error {1}", connectionStatusEventArgs.Status, connectionStatusEventArgs.Exception);
				return;
			}
			this._log.Info("Vpn client status changed to {0}", connectionStatusEventArgs.Status);
		}

		/// <summary>
		/// Handles Disconnected and Error events from a connected client on the UI thread.
		/// </summary>
		private void OnClientOnVpnStatusChanged(object sender, ConnectionStatusEventArgs connectionStatusEventArgs) {
			if (connectionStatusEventArgs.Exception != null) {
				this._log.Error(connectionStatusEventArgs.Exception, "Vpn Status Change Error");
			}
			Execute.PostToUIThread(() => {
				// A clean event outside Connected is ignored, for example during a requested
				// disconnect where the status is Disconnecting.
				if (connectionStatusEventArgs.Exception == null && ConnectionStatus != VpnConnectionStatus.Connected) { return; }
				LastConnectionException = connectionStatusEventArgs.Exception ?? new VpnUnknownExceptionException(Strings.UNKNOWN_VPN_ERROR);
				if (this._settingsProviderService.AutomaticReconnectOnClientDisconnect) {
					ConnectionStatus = VpnConnectionStatus.Disconnected;
					// Hiding the failed server keeps it out of this pick and out of later city and
					// country selection.
					ConnectedServer.IsHidden = true;
					// Falls back to the whole country when every server in the city is hidden.
					// Connect(Server) skips the capacity filter that the city path applies.
					Server bestServer       = ConnectedServer.City.Servers.Where(x => !x.IsHidden).OrderBy(x => x.PingResponseTime ?? int.MaxValue).FirstOrDefault();
					if (bestServer != null) {
						Connect(bestServer, ConnectionVpnType, ConnectionVpnProtocol);
						_serverProviderService.SelectedServer = bestServer;
					} else {
						Connect(ConnectedServer.City.Country, ConnectionVpnType, ConnectionVpnProtocol);
						_serverProviderService.SelectedCity   = null;
						_serverProviderService.SelectedServer = null;
					}
				} else {
					VpnConnectionError?.Invoke(this, new ExceptionEventArgs(LastConnectionException));
					ConnectionStatus = VpnConnectionStatus.Disconnected;
				}
			});
		}

		/// <summary>
		/// Forwarded on whichever thread the client raises it.
		/// </summary>
		private void OnClientOnBandwidthChanged(object sender, BandwidthStatisticsEventArgs bandwidthStatisticsEventArgs) {
			this.BandwidthChanged?.Invoke(this, bandwidthStatisticsEventArgs);
		}

		private void OnClientOnVpnConnected(object sender, ConnectionStatusEventArgs connectionStatusEventArgs) {
			// Stamps the same start time on the server and its city.
			this.ConnectionStartTime = DateTime.Now;
			if (ConnectedServer != null) {
				ConnectedServer.LastConnectedDate       = ConnectionStartTime;
				ConnectedServer.City.LastConnectedDate  = ConnectionStartTime;
			}

            
        }

        /// <summary>
        /// Clears subscribers, detaches from the provider and stops both timers. It asks the client
        /// to disconnect without waiting for it.
        /// </summary>
        public void Dispose() {
			// clear delegates
			VpnInitiateError = null;
			VpnDisconnected = null;
			VpnConnected = null;
			VpnConnectionError = null;
			VpnStatusChanged = null;
			_serverProviderService.DataRefreshed -= ServerProviderService_OnDataRefreshed;
			changeIpTimer?.Stop();
			updateServersTimer?.Stop();

			this._client?.Disconnect();
		}
	}
}
