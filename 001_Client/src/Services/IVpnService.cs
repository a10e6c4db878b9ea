using System;
using System.ComponentModel;
using System.Threading.Tasks;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.Services
{
    public interface IVpnService : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, unlike ConnectionStatus and ConnectionStartTime, so callers must handle a
        /// missing value.
        /// </summary>
        VpnProtocolType? ConnectionVpnProtocol { get; }

        VpnConnectionType? ConnectionVpnType { get; }

        VpnConnectionStatus ConnectionStatus { get; }

        Server ConnectedServer { get; }

        DateTime ConnectionStartTime { get; }

        Exception LastConnectionException { get; }

        [Obsolete("Direct client access is only to be used in worst case scenarios. Please avoid usage where possible.")]
        VpnClient Client { get; }

        void Connect();

        /// <summary>
        /// This overload takes non-nullable values, so it always names both a type and a protocol.
        /// The overloads below accept null for either.
        /// </summary>
        void Connect(VpnConnectionType ConnectionType, VpnProtocolType ProtocolType);

        void Connect(Server Server, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType);

        void Connect(ServerConfiguration Configuration);

        void Connect(City City, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType);

        void Connect(Country Country, VpnConnectionType? ConnectionType, VpnProtocolType? ProtocolType);

        /// <summary>
        /// Returns void, while DisconnectConnection returns a Task that callers can await.
        /// </summary>
        void Disconnect();

        Task DisconnectConnection();

        event EventHandler<BandwidthStatisticsEventArgs> BandwidthChanged;

        event EventHandler<ConnectionStatusEventArgs> VpnStatusChanged;

        event EventHandler<EventArgs> VpnConnected;

        event EventHandler<EventArgs> VpnDisconnected;

        event EventHandler<ExceptionEventArgs> VpnConnectionError;

        event EventHandler<ExceptionEventArgs> VpnInitiateError;
    }
}
