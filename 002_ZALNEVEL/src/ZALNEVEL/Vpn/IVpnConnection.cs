#region Using Directives

using System;
using System.Threading.Tasks;

#endregion

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// IVpnConnection - A VPN tunnel of one kind (OpenVPN, RAS) that VpnClient drives.
	/// </summary>
	public interface IVpnConnection : IDisposable
	{
		event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;

		event EventHandler<BandwidthStatisticsEventArgs> BandwidthStatisticsChanged;

		bool Connected { get; }

		VpnConnectionStatus Status { get; }

		ulong TotalBytesTransmitted { get; }

		ulong TotalBytesReceived { get; }

		VpnConnectionType ConnectionType { get; }

		VpnProtocolType Protocol { get; }

		Task Connect();

		void Disconnect();
	}
}
