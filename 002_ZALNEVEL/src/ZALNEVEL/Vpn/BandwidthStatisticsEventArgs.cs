using System;

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// BandwidthStatisticsEventArgs - Total bytes sent and received over the tunnel.
	/// </summary>
	public class BandwidthStatisticsEventArgs : EventArgs
	{
		public BandwidthStatisticsEventArgs(ulong bytesTransmitted, ulong bytesReceived)
		{
			BytesTransmitted = bytesTransmitted;
			BytesReceived = bytesReceived;
		}

		public ulong BytesTransmitted { get; }

		public ulong BytesReceived { get; }
	}
}
