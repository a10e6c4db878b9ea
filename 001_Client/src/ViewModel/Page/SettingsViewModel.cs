using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using CyviNor.Client.Messages;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Client.Views.Standard;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Data;
using ZALNEVEL.Data.Entity;
using NLog;
using CyviNor.Client;
using ZALNEVEL.Utils;
using ZALNEVEL.Vpn;
using System.Windows;
using System.Windows.Controls;
using CyviNor.Utilities;
using CyviNor.Client.Data.Entity;

namespace CyviNor.Client.ViewModel.Page
{
	/// <summary>
	/// Settings page view model. Most properties read and write straight through to the settings
	/// service, so those changes are stored at once. Only the DNS entries are held locally until
	/// they are validated.
	/// </summary>
	public class SettingsViewModel : VpnViewModelBase
	{
		// Service instance variables

		private ISettingsProviderService _settingService;
		private UserProviderService _userProviderService;
		private ServerProviderService _serverProviderService;

		// View instance variables

		private Country _selectedCountry;

		private bool     _changeIpAddress;
		private string   _currentIp;
		private bool     _isIpVerifying;
		private List<ushort> _ports;
		private string   _primaryDns;
		private string   _secondaryDns;
		private Brush    _primaryDnsBrush;
		private Brush    _secondaryDnsBrush;
		private string   _logs;

		// Commands

		public ICommand ViewOnboardingCommand { get; internal set; }
		public ICommand VerifyIpCommand { get; internal set; }
		public ICommand UpdateThirdPartyDnsCommand { get; internal set; }
		public ICommand ChangeToSimpleModeCommand { get; internal set; }
		public ICommand OpenSupportPageCommand { get; internal set; }

		#region Constructor / Destructor

		public SettingsViewModel(IVpnService vpnService,
			UserProviderService userProviderService,
			ServerProviderService serverProviderService,
			ISettingsProviderService settingsProviderService) : base(vpnService)
		{
			_ports = new List<ushort>() { 443, 1194 };
			// Both borders start with the normal brush. They change only when an update fails or
			// succeeds.
			_primaryDnsBrush = (SolidColorBrush)Application.Current.Resources["Border1"];
			_secondaryDnsBrush = (SolidColorBrush)Application.Current.Resources["Border1"];

			_userProviderService = userProviderService;
			_serverProviderService = serverProviderService;

			// This must be assigned before ChangeIpAddress and the DNS fields below, because they
			// read from it.
			SettingService = settingsProviderService;

			ViewOnboardingCommand = new RelayCommand(OnViewOnboardingCommand);
			VerifyIpCommand = new RelayCommand(OnVerifyIpCommand);
			UpdateThirdPartyDnsCommand = new RelayCommand(OnUpdateThirdPartyDnsCommand);
			ChangeToSimpleModeCommand = new RelayCommand(OnToggleToSimpleModeCommand);
			OpenSupportPageCommand = new RelayCommand(OnOpenSupportPageCommand);

			// A zero interval means IP changing is off. Going through the setter here does not
			// change anything: true keeps the stored interval, and false rewrites the zero that is
			// already stored.
			ChangeIpAddress = _settingService.ChangeIpInterval != 0;
			// Any settings change re-raises Protocols and Ports so their bindings refresh. The
			// handler does not check which property changed.
			settingsProviderService.PropertyChanged += OnPropertyChanged;

			// These are copied into local fields so edits stay unsaved until
			// UpdateThirdPartyDnsCommand validates them.
			PrimaryDns = _settingService.PrimaryDns;
			SecondaryDns = _settingService.SecondaryDns;
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Raises notifications of changes
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged("Protocols");  //Raise updates to protocol setting
			RaisePropertyChanged("Ports");     //Raise updates to port setting
		}

		/// <summary>
		/// Handler for the view onboarding command
		/// </summary>
		private void OnViewOnboardingCommand()
		{
			// Send message to main container for processing
			Messenger.Default.Send(new ChangeOnboardingViewMessage(ChangeOnboardingViewType.START));
		}

		/// <summary>
		/// Handler for the switch to simple mode command
		/// </summary>
		private void OnToggleToSimpleModeCommand()
		{
			MainContainer.SimpleMode = true;
			SimpleIoc.Default.GetInstance<MainViewModel>()?.SwitchToSimpleCommand?.Execute(null);
		}


		/// <summary>
		/// Handler for the contact support
		/// </summary>
		private void OnOpenSupportPageCommand()
		{
			ProcessExtensions.LaunchUrl("http://helpdesk.cyvinor.com/submit-a-ticket/");
		}


		/// <summary>
		/// Handler for the update third part dns command
		/// </summary>
		private void OnUpdateThirdPartyDnsCommand()
		{
			// Each address is validated and saved on its own, so a bad primary does not stop a
			// valid secondary from being saved. IPAddress.Parse throws on null, empty or malformed
			// text. In that case the stored value stays unchanged and the border switches to the
			// error brush.
			try
			{
				System.Net.IPAddress.Parse(PrimaryDns);
				SettingService.PrimaryDns = PrimaryDns;
				PrimaryDnsBorder = (SolidColorBrush) Application.Current.Resources["Border1"];
			}
			catch (Exception e)
			{
				PrimaryDnsBorder = (SolidColorBrush) Application.Current.Resources["Error"];
			}

			try
			{
				System.Net.IPAddress.Parse(SecondaryDns);
				SettingService.SecondaryDns = SecondaryDns;
				SecondaryDnsBorder = (SolidColorBrush) Application.Current.Resources["Border1"];
			}
			catch (Exception e)
			{
				SecondaryDnsBorder = (SolidColorBrush) Application.Current.Resources["Error"];
			}
		}


		/// <summary>
		/// Re-registers the network info service and refreshes the current active IP address
		/// </summary>
		private void OnVerifyIpCommand()
		{
			// Clearing the IP and raising the busy flag first lets the view show progress until
			// the network service reports back.
			CurrentIp = null;
			IsIpVerifying = true;

			// Unregistering drops the cached instance, so the lookup below returns a fresh service
			// matching the current setting.
			SimpleIoc.Default.Unregister<INetworkInfoService>();

			if (SettingService.NetworkInfoService == NetworkInfoServiceType.CYVINOR)
				SimpleIoc.Default.Register<INetworkInfoService, NetworkInfoService>();

			var networkService = SimpleIoc.Default.GetInstance<INetworkInfoService>();
			// The handler is subscribed before RefreshData so a change raised during the refresh
			// is not missed.
			networkService.PropertyChanged += OnNetworkInfoPropertyChanged;
			networkService.RefreshData();
		}


		/// <summary>
		/// Event handler listener for the network info data changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNetworkInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var service = sender as INetworkInfoService;
			// The handler unsubscribes after the first CurrentAddress notification, so each verify
			// handles a single result.
			if (service != null && e.PropertyName == "CurrentAddress")
			{
				service.PropertyChanged -= OnNetworkInfoPropertyChanged;
				CurrentIp = service.CurrentAddress.ToString();
			}
			IsIpVerifying = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the settings service
		/// </summary>
		public ISettingsProviderService SettingService
		{
			get { return _settingService; }
			set { _settingService = value; }
		}


		/// <summary>
		/// Gets the server service
		/// </summary>
		public ServerProviderService ServerService
		{
			get { return _serverProviderService; }
		}


		/// <summary>
		/// Returns true if the blocker service is loaded
		/// </summary>
		public bool BlockerServiceLoaded
		{
			// ContainsCreated is true only once an instance has actually been created, not when
			// the type is merely registered.
			get { return SimpleIoc.Default.ContainsCreated<IBlockerService>(); }
		}


		/// <summary>
		/// Gets or sets the selected country
		/// </summary>
		public Country SelectedCountry
		{
			get { return _selectedCountry; }
			set
			{
				// A null selection is ignored, so the stored startup country is kept.
				if (value == null)
					return;

				if (_settingService != null)
					_settingService.StartupCountry = value.CountryCode;
				_selectedCountry = value;

				RaisePropertyChanged("SelectedCountry");
			}
		}


		/// <summary>
		/// Gets or sets the current ip address
		/// </summary>
		public string CurrentIp
		{
			get { return _currentIp; }
			set
			{
				_currentIp = value;
				RaisePropertyChanged("CurrentIp");
			}
		}


		/// <summary>
		/// Gets or sets whether the application is verifying the ip address
		/// </summary>
		public bool IsIpVerifying
		{
			get { return _isIpVerifying; }
			set
			{
				_isIpVerifying = value;
				RaisePropertyChanged("IsIpVerifying");
			}
		}


		/// <summary>
		/// True means the settings service holds a nonzero IP change interval. Turning it on stores
		/// 45 only when no interval is stored, so an existing interval is kept. Turning it off
		/// stores 0.
		/// </summary>
		public bool ChangeIpAddress
		{
			get { return _changeIpAddress; }
			set
			{
				if (value)
				{
					if (_settingService.ChangeIpInterval == 0)
						_settingService.ChangeIpInterval = 45;
				}
				else
				{
					_settingService.ChangeIpInterval = 0;
				}
				_changeIpAddress = value;
				RaisePropertyChanged("ChangeIpAddress");
			}
		}


		public bool Scramble
		{
			get { return _settingService.Scramble != OpenVpnConfiguration.OpenVpnScrambleMode.None; }
			set { _settingService.Scramble = value ? OpenVpnConfiguration.OpenVpnScrambleMode.Obfuscate : OpenVpnConfiguration.OpenVpnScrambleMode.None; }
		}


		/// <summary>
		/// List of protocols to search for
		/// </summary>
		public List<SettingVpnProtocolType> Protocols
		{
			get
			{
				// The list is built from the enum on every read, so new members appear
				// automatically. When IsWindowsVista() is true, PPTP and L2TP are left out.
				var protocols = Enum.GetValues(typeof(SettingVpnProtocolType)).Cast<SettingVpnProtocolType>().ToList();
				return WindowsVersionUtil.IsWindowsVista() ? protocols.Where(p => p != SettingVpnProtocolType.PPTP && p != SettingVpnProtocolType.L2TP).ToList() : protocols;
			}
		}


		/// <summary>
		/// Gets or sets the selected port
		/// </summary>
		public ushort SelectedPort
		{
			get { return _settingService.Port; }
			set { _settingService.Port = value; }
		}


		/// <summary>
		/// Gets or sets the selected protocol
		/// </summary>
		public SettingVpnProtocolType SelectedProtocol
		{
			get
			{
				// Connection type and transport are combined into one list entry. Any other
				// connection type shows as OpenVPN UDP.
				switch (_settingService.ActiveProtocol)
				{
					case VpnConnectionType.OpenVpn:
						return _settingService.ActiveProtocolType == VpnProtocolType.UDP ? SettingVpnProtocolType.OpenVpnUdp : SettingVpnProtocolType.OpenVpnTcp;
					case VpnConnectionType.PPTP:
						return SettingVpnProtocolType.PPTP;
					case VpnConnectionType.L2TP:
						return SettingVpnProtocolType.L2TP;
					default:
						return SettingVpnProtocolType.OpenVpnUdp;
				}
			}
			set
			{
				switch (value)
				{
					case SettingVpnProtocolType.OpenVpnUdp:
						_settingService.ActiveProtocol = VpnConnectionType.OpenVpn;
						_settingService.ActiveProtocolType = VpnProtocolType.UDP;
						return;
					case SettingVpnProtocolType.OpenVpnTcp:
						_settingService.ActiveProtocol = VpnConnectionType.OpenVpn;
						_settingService.ActiveProtocolType = VpnProtocolType.TCP;
						return;
					// PPTP and L2TP leave ActiveProtocolType as it was. The getter ignores it for
					// them.
					case SettingVpnProtocolType.PPTP:
						_settingService.ActiveProtocol = VpnConnectionType.PPTP;
						return;
					case SettingVpnProtocolType.L2TP:
						_settingService.ActiveProtocol = VpnConnectionType.L2TP;
						return;
					default:
						return;
				}
			}
		}


		/// <summary>
		/// Gets the list of ports to chooseE
		/// </summary>
		public List<ushort> Ports
		{
			get { return _ports; }
		}


		/// <summary>
		/// Gets or sets the primary dns
		/// </summary>
		public string PrimaryDns
		{
			get { return _primaryDns; }
			set
			{
				_primaryDns = value;
				RaisePropertyChanged("PrimaryDns");
			}
		}


		/// <summary>
		/// Gets or sets the secondary dns address
		/// </summary>
		public string SecondaryDns
		{
			get { return _secondaryDns; }
			set
			{
				_secondaryDns = value;
				RaisePropertyChanged("SecondaryDns");
			}
		}


		/// <summary>
		/// Gets or sets the primary dns brush
		/// </summary>
		public Brush PrimaryDnsBorder
		{
			get { return _primaryDnsBrush; }
			set
			{
				_primaryDnsBrush = value;
				RaisePropertyChanged("PrimaryDnsBorder");
			}
		}


		/// <summary>
		/// Gets or sets the secondary dns brush
		/// </summary>
		public Brush SecondaryDnsBorder
		{
			get { return _secondaryDnsBrush; }
			set
			{
				_secondaryDnsBrush = value;
				RaisePropertyChanged("SecondaryDnsBorder");
			}
		}


		/// <summary>
		/// Gets or sets the application logs
		/// </summary>
		public string Logs
		{
			get { return _logs; }
			set { _logs = value; }
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Useful enumeration for building an easy user selectable vpn protocol list
		/// </summary>
		public enum SettingVpnProtocolType
		{
			[Description("OpenVPN UDP")]
			OpenVpnUdp,

			[Description("OpenVPN TCP")]
			OpenVpnTcp,

			[Description("PPTP")]
			PPTP,

			[Description("L2TP")]
			L2TP
		}

		#endregion
	}
}
