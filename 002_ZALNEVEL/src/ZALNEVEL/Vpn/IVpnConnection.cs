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

		Task Connect();

		void Disconnect();
	}
}
