/*
 * Drives the connect button and the text showing where the user is now and where they will
 * connect. The button's look and enabled state follow VpnConnectionStatusChangeEvent. On Idle,
 * Disconnected or Connected it is restyled from IsVpnConnected and the computed properties are
 * re-announced; on any other status it is disabled and the IP and location show the locating
 * label. The selected location and server text come from ServerProviderService while disconnected
 * and from the connected server otherwise, and are re-announced when the provider's selection
 * changes. The current IP and location come from INetworkInfoService change notifications, and a
 * refresh is requested at the end of construction.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Command;
using CyviNor.Client.Command;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Utilities;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.ViewModel.Element
{
    /// <summary>
    /// The ConnectAnywhereViewModel contains all logic for the connect button and the description of the
    /// selected and current location.  VpnViewModelBase and all methods defined therein
    /// are also available to this class.
    /// </summary>
    public class ConnectAnywhereViewModel : VpnViewModelBase
    {
        #region Private Properties

        string _buttonLabel;
        Brush _buttonBackground;
        Brush _buttonForeground;
        Style _buttonStyle;
        bool _isConnectButtonEnabled;
        string _currentLocation;
        string _currentIp;
        /// <summary>
        /// Supplies the city, country and server selection shown while disconnected; the
        /// constructor subscribes to its PropertyChanged.
        /// </summary>
        readonly ServerProviderService _serverProviderService;

        #endregion

        #region Public Properties
        public ICommand ConnectCommand { get; set; }

        public ICommand ReconnectCommand { get; set; }

        public string ButtonLabel
        {
            get { return _buttonLabel; }
            set
            {
                _buttonLabel = value;
                RaisePropertyChanged(nameof(ButtonLabel));
            }
        }

        public Brush ButtonBackground
        {
            get { return _buttonBackground; }
            set
            {
                _buttonBackground = value;
                RaisePropertyChanged(nameof(ButtonBackground));
            }
        }

        public Brush ButtonForeground
        {
            get { return _buttonForeground; }
            set
            {
                _buttonForeground = value;
                RaisePropertyChanged(nameof(ButtonForeground));
            }
        }

        public Style ButtonStyle
        {
            get { return _buttonStyle; }
            set
            {
                _buttonStyle = value;
                RaisePropertyChanged(nameof(ButtonStyle));
            }
        }

        /// <summary>
        /// The setter skips equal values, so assigning the same text raises no notification.
        /// </summary>
        public string CurrentLocation
        {
            get
            {
                return _currentLocation;
            }
            set
            {
                if (_currentLocation == value) return;
                _currentLocation = value;
                RaisePropertyChanged(nameof(CurrentLocation));
            }
        }

        public string CurrentIp
        {
            get
            {
                return _currentIp;
            }
            set
            {
                if (_currentIp == value) return;
                _currentIp = value;
                RaisePropertyChanged(nameof(CurrentIp));
            }
        }

        public bool IsConnectButtonEnabled
        {
            get
            {
                return _isConnectButtonEnabled;
            }
            set
            {
                if (_isConnectButtonEnabled == value) return;
                _isConnectButtonEnabled = value;
                RaisePropertyChanged(nameof(IsConnectButtonEnabled));
            }
        }

        /// <summary>
        /// Has no backing field: each read picks DisconnectCommand when connected and
        /// ConnectBackedCommand otherwise from the service locator. The status handler raises its
        /// change so bindings read it again.
        /// </summary>
        public ICommand CurrentConnectCommand
        {
            get
            {
                return IsVpnConnected ?
                    ServiceLocator.Current.GetInstance<DisconnectCommand>() :
                    ServiceLocator.Current.GetInstance<ConnectBackedCommand>() as ICommand;
            }
        }

        public string ConnectLabel
        {
            get
            {
                if (!IsVpnConnected)
                {
                    return Strings.CONNECTANYWHERE_CONNECT_TO;
                }
                return Strings.CONNECTANYWHERE_CONNECTED_TO;
            }
        }

        /// <summary>
        /// While connected, the text is built from the connected server's city and country.
        /// Otherwise it is built from the provider's selection, with the best-city label when no
        /// city is chosen.
        /// </summary>
        public string SelectedLocation
        {
            get
            {
                if (IsVpnConnected)
                {
                    return $"{BoundVpnService?.ConnectedServer.City.Name}, {BoundVpnService?.ConnectedServer.City.Country.Name}";
                }

                var stringBuilder = new StringBuilder();
                if (_serverProviderService.SelectedCity == null)
                {
                    stringBuilder.Append(Strings.LABEL_BEST_CITY);
                }
                else
                {
                    stringBuilder.Append(_serverProviderService.SelectedCity.Name);
                }
                // The comma is always appended; with a null country only ", " is added after the
                // city text.
                stringBuilder.AppendFormat(", {0}", _serverProviderService.SelectedCountry?.Name);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// The connected form wraps the IP in parentheses. The disconnected form shows the selected
        /// server's IP without them, or the best-server label when no server is selected.
        /// </summary>
        public string SelectedServerAddress
        {
            get
            {
                if (IsVpnConnected)
                {
                    return $"({BoundVpnService?.ConnectedServer.IPAddress})";
                }

                if (_serverProviderService.SelectedServer != null)
                {
                    return _serverProviderService.SelectedServer.IPAddress;
                }
                return Strings.LABEL_BEST_SERVER;
            }
        }
        #endregion

        public ConnectAnywhereViewModel(INetworkInfoService networkInfoService, IVpnService vpnService, ServerProviderService serverProviderService)
            : base(vpnService)
        {
            //Intilaize Properties
            ButtonLabel = Strings.OFF;
            ButtonBackground = Brushes.Transparent;
            ButtonForeground = (SolidColorBrush)Application.Current.Resources["AccentLightDarkBlue"];
            ButtonStyle = (Style)Application.Current.Resources["ButtonLightBlueHovered"];
            IsConnectButtonEnabled = true;

            // Because the setters skip equal values, each assignment here changes the value and
            // raises a notification.
            CurrentIp = string.Empty;
            CurrentLocation = string.Empty;

            CurrentIp = Strings.LABEL_LOCATING;
            CurrentLocation = Strings.LABEL_LOCATING;

            _serverProviderService = serverProviderService;
            _serverProviderService.PropertyChanged += ServerProviderService_PropertyChanged;
            VpnConnectionStatusChangeEvent += ConnectAnywhereViewModel_StatusChangeEvent;
            // All handlers are attached before RefreshData is called at the end, so change
            // notifications raised by that refresh reach NetworkInfoService_PropertyChanged.
            networkInfoService.PropertyChanged += NetworkInfoService_PropertyChanged;
            ButtonForeground = (SolidColorBrush)Application.Current.Resources["AccentLightDarkBlue"];
            networkInfoService.RefreshData();
        }

        /// <summary>
        /// Settled states restyle the button from IsVpnConnected rather than from e.Status, so Idle
        /// and Disconnected share the Connected branch.
        /// </summary>
        void ConnectAnywhereViewModel_StatusChangeEvent(object sender, ConnectionStatusEventArgs e)
        {
            switch (e.Status)
            {
                case VpnConnectionStatus.Idle:
                case VpnConnectionStatus.Disconnected:
                case VpnConnectionStatus.Connected:
                    ButtonLabel = IsVpnConnected ? Strings.ON : Strings.OFF;
                    ButtonBackground = IsVpnConnected ? (SolidColorBrush)Application.Current.Resources["AccentLightDarkBlue"] : Brushes.Transparent;
                    ButtonForeground = IsVpnConnected ? (SolidColorBrush)Application.Current.Resources["WhiteColor"] : (SolidColorBrush)Application.Current.Resources["AccentLightDarkBlue"];
                    ButtonStyle = IsVpnConnected ? (Style)Application.Current.Resources["ButtonDarkBlueHovered"] : (Style)Application.Current.Resources["ButtonLightBlueHovered"];
                    IsConnectButtonEnabled = true;

                    // These properties are computed or set elsewhere, so they are re-announced
                    // here for bindings to read the new connection state.
                    RaisePropertyChanged(nameof(SelectedLocation));
                    RaisePropertyChanged(nameof(SelectedServerAddress));
                    RaisePropertyChanged(nameof(ConnectLabel));
                    RaisePropertyChanged(nameof(CurrentConnectCommand));
                    // CurrentIp and CurrentLocation are raised even when unchanged, so bindings
                    // read them again after a settled status.
                    RaisePropertyChanged(nameof(CurrentIp));
                    RaisePropertyChanged(nameof(CurrentLocation));
                    break;
                // Any in-between status disables the button and shows the locating label for the
                // IP and location. These stay until the network info service reports new values.
                default:
                    IsConnectButtonEnabled = false;
                    CurrentIp = Strings.LABEL_LOCATING;
                    CurrentLocation = Strings.LABEL_LOCATING;
                    break;
            }
        }

        /// <summary>
        /// Only the three selection properties trigger a refresh; other provider properties and
        /// senders of other types are ignored.
        /// </summary>
        void ServerProviderService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ServerProviderService)
            {
                if (e.PropertyName == nameof(ServerProviderService.SelectedServer) ||
                    e.PropertyName == nameof(ServerProviderService.SelectedCountry) ||
                    e.PropertyName == nameof(ServerProviderService.SelectedCity))
                {
                    RaisePropertyChanged(nameof(SelectedLocation));
                    RaisePropertyChanged(nameof(SelectedServerAddress));
                }
            }
        }

        void NetworkInfoService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var networkInfoService = sender as INetworkInfoService;
            // nameof(CurrentLocation) yields the string "CurrentLocation", which matches the
            // service's property of the same name.
            if (e.PropertyName == nameof(CurrentLocation))
                CurrentLocation = $"{networkInfoService?.CurrentLocation.City}, {networkInfoService?.CurrentLocation.Country}";
            if (e.PropertyName == nameof(INetworkInfoService.CurrentAddress))
                CurrentIp = networkInfoService?.CurrentAddress.ToString();
        }
    }
}
