/*
 * Feeds the tray icon: a status label, icon, tooltip and current IP that follow the VPN state. It
 * also exposes connect and disconnect commands. VPN state changes arrive through
 * VpnConnectedEvent, which refreshes the computed StatusLabel and IconSource and rewrites the
 * tooltip. A logout clears IsUserLoggedIn, and network-info updates copy the current address into
 * CurrentIp.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using CyviNor.Client.Command;
using CyviNor.Client.Messages;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CommonServiceLocator;

namespace CyviNor.Client.ViewModel.Element {
	public class TaskbarViewModel : VpnViewModelBase {
		public string StatusLabel => string.Format( Strings.TASKBAR_STATUS, ( IsVpnConnected ) ? Strings.TASKBAR_CONNECTED : Strings.TASKBAR_DISCONNECTED );
		public string ToolTipText {
			get {
				return toolTipText;
			}
			set {
				if ( toolTipText == value ) {
					return;
				}

				toolTipText = value;
				// Each real tooltip change is also broadcast as a NotifyUserMessage before
				// bindings are told.
				Messenger.Default.Send( new NotifyUserMessage( toolTipText ) );
				RaisePropertyChanged( nameof( ToolTipText ) );
			}
		}
		public bool IsUserLoggedIn {
			get { return isUserLoggedIn; }
			set {
				if ( isUserLoggedIn == value ) {
					return;
				}

				isUserLoggedIn = value;
				RaisePropertyChanged( nameof( IsUserLoggedIn ) );
			}
		}
		/// <summary>
		/// Each read resolves the command from the service locator again.
		/// </summary>
		public ICommand DisconnectCommand => ServiceLocator.Current.GetInstance< DisconnectCommand >();
		public ICommand ConnectCommand => ServiceLocator.Current.GetInstance< ConnectBackedCommand >();
		public string CurrentIp {
			get {
				return currentIp;
			}

			set {
				if ( Equals( currentIp, value ) ) {
					return;
				}

				currentIp = value;
				RaisePropertyChanged( nameof( CurrentIp ) );
			}
		}

		public string IconSource {
			get {
				if ( IsVpnConnected ) {
					return "pack://application:,,,/CyviNor.Client;component/Resources/cyvinor-connected.ico";
				} else {
					return "pack://application:,,,/CyviNor.Client;component/Resources/cyvinor.ico";
				}
			}
		}

		public TaskbarViewModel(IVpnService vpnService, UserProviderService userProviderService, INetworkInfoService networkInfoService) : base( vpnService ) {
			// Assigned to the field directly, so no NotifyUserMessage is sent at startup.
			toolTipText = Strings.TASKBAR_TOOLTIP_DISCONNECTED;
			VpnConnectedEvent += OnVpnConnected;
			userProviderService.UserLoggedOut += OnUserLoggedOut;
			networkInfoService.PropertyChanged += OnNetworkInfoServiceUpdated;
		}

		private void OnUserLoggedOut( object sender, EventArgs eventArgs ) {
			IsUserLoggedIn = false;
		}

		private void OnNetworkInfoServiceUpdated( object sender, PropertyChangedEventArgs eventArgs ) {
			// If the sender is not an INetworkInfoService, CurrentIp becomes null.
			CurrentIp = ( sender as INetworkInfoService )?.CurrentAddress.ToString();
		}

		private void OnVpnConnected(object sender, EventArgs eventArgs ) {
			// Shows the locating label while the state is neither connected nor disconnected.
			if ( ! IsVpnConnected && !IsVpnDisconnected ) {
				CurrentIp = Strings.LABEL_LOCATING;
			}

			// StatusLabel and IconSource are computed from IsVpnConnected, so they must be raised
			// by hand here.
			RaisePropertyChanged( nameof( StatusLabel ) );
			RaisePropertyChanged( nameof( IconSource ) );

			if ( IsVpnConnected ) {
				// Renders as "City, Country". Null city or country names become empty text,
				// leaving for example ", ".
				ToolTipText = string.Format( Strings.TASKBAR_TOOLTIP_CONNECTED, string.Format( "{0}, {1}", BoundVpnService.ConnectedServer?.City?.Name, BoundVpnService.ConnectedServer?.City?.Country?.Name ) );
			} else {
				ToolTipText = Strings.TASKBAR_TOOLTIP_DISCONNECTED;
			}
		}

		private string toolTipText;
		private bool isUserLoggedIn;
		private string currentIp;
	}
}
