/*
 * Wraps an OpenVpnHandler, which runs the OpenVPN client, and exposes it through IVpnConnection.
 * Status changes from the handler pass through the Status setter, which drops repeats and raises
 * ConnectionStatusChanged with the handler's last exception. Bandwidth events from the handler are
 * cached as totals and then forwarded. Connect starts the client, and Disconnect stops, disposes
 * and drops the handler, so one instance can connect only once.
 */
using System;
using System.Threading.Tasks;
using ZALNEVEL.Network.Dns;

namespace ZALNEVEL.Vpn.Connection.OpenVpn
{
	internal class OpenVpnConnection : IVpnConnection
	{
		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthStatisticsChanged;

		/// <summary>
		/// On Connected, if settings are present, prefer third-party DNS and list at least one
		/// address, those addresses go on the active internet interface before subscribers run, so
		/// subscribers see the DNS change already made.
		/// </summary>
		protected virtual void OnConnectionStatusChanged(ConnectionStatusEventArgs e)	{
			if (e.Status == VpnConnectionStatus.Connected)
			{
				if (VpnFrameworkConfiguration.Settings?.PreferredDnsServerType == DnsServerType.ThirdPartyDns)
				{
					var dnsAddresses = VpnFrameworkConfiguration.Settings.GetCustomDnsAddressList();
					if (dnsAddresses.Count > 0)
					{
						DnsNetworkInterfaceExtensions.ActiveInternetInterface.SetDns(dnsAddresses.ToArray());
					}
				}
			}

			ConnectionStatusChanged?.Invoke(this, e);
		}

		protected virtual void OnBandwidthStatisticsChanged(BandwidthStatisticsEventArgs e)
		{
			// The values are assigned, not added, because the handler reports the TAP interface's
			// running IPv4 counters.
			_bytesTransmitted = e.BytesTransmitted;
			_bytesReceived = e.BytesReceived;

			BandwidthStatisticsChanged?.Invoke(this, e);
		}

		private OpenVpnHandler _OpenVpnHandler;
		private OpenVpnConfiguration _VpnConfiguration;

		/// <summary>
		/// Creates a new OpenVpnConnection with the respective configuration
		/// </summary>
		/// <param name="VpnConfiguration"></param>
		public OpenVpnConnection(OpenVpnConfiguration VpnConfiguration)
		{
			_VpnConnectionStatus = VpnConnectionStatus.Disconnected;
			_VpnConfiguration = VpnConfiguration;
			_OpenVpnHandler = new OpenVpnHandler(_VpnConfiguration.ConfigurationDirectory, _VpnConfiguration.ConfigurationFileName, _VpnConfiguration.OpenVpnDirectory, _VpnConfiguration.OpenVpnLogFileName, new TimeSpan(5L),  _VpnConfiguration.Credentials, _VpnConfiguration.TapInterface, _VpnConfiguration.BandwidthUpdateRate);
			_OpenVpnHandler.OpenVpnStatusChanged += _OpenVpnHandler_OpenVpnStatusChanged;
			// Subscribing here creates the handler's polling timer before any connect, and the
			// timer starts once the status reaches Connected.
			_OpenVpnHandler.BandwidthStatisticsChanged += _OpenVpnHandler_BandwidthStatisticsChanged;
		}

		private VpnConnectionStatus _VpnConnectionStatus;
		private ulong _bytesTransmitted = 0ul;
		private ulong _bytesReceived = 0ul;

		/// <summary>
		/// Indicates if this connection is established
		/// </summary>
		public bool Connected
		{
			get
			{
				return _VpnConnectionStatus == VpnConnectionStatus.Connected;
			}
		}

		/// <summary>
		/// Indicates the current status of this connection
		/// </summary>
		public VpnConnectionStatus Status
		{
			protected set
			{
				// Repeats are dropped, so two Connected reports in a row give one event and one
				// DNS change.
				if (_VpnConnectionStatus == value) return;

				_VpnConnectionStatus = value;

				// The null-conditional is needed because Disconnect nulls the handler; the
				// attached exception may be null.
				OnConnectionStatusChanged(new ConnectionStatusEventArgs(value, _OpenVpnHandler?.Exception));
			}
			get
			{
				return _VpnConnectionStatus;
			}
		}

		public ulong TotalBytesTransmitted
		{
			get
			{
				return _bytesTransmitted;
			}
		}

		public ulong TotalBytesReceived
		{
			get
			{
				return _bytesReceived;
			}
		}

		/// <summary>
		/// The type of this connection
		/// </summary>
		public VpnConnectionType ConnectionType
		{
			get
			{
				return VpnConnectionType.OpenVpn;
			}
		}

		/// <summary>
		/// Protocol of this connection
		/// </summary>
		public VpnProtocolType Protocol
		{
			get
			{
				return _VpnConfiguration.Protocol;
			}
		}

		/// <summary>
		/// Initiates the connection to the Vpn
		/// </summary>
		/// <returns></returns>
		public Task Connect()
		{
			// After Disconnect the handler is null, so Connect returns a faulted task instead of
			// throwing.
			if (_VpnConfiguration == null || _OpenVpnHandler == null) return Task.FromException(new NullReferenceException());
			
			return _OpenVpnHandler.StartOpenVpnClient(_VpnConfiguration.OpenVpnFileName);
		}

		/// <summary>
		/// Disconnects from the Vpn
		/// </summary>
		public void Disconnect()
		{
			// A second call does nothing.
			if (_OpenVpnHandler == null) return;

			_OpenVpnHandler.StopOpenVpnClient();
			_OpenVpnHandler.Dispose();

			_OpenVpnHandler = null;
		}

		/// <summary>
		/// This can run on the process output reader thread or on the start task's thread.
		/// </summary>
		private void _OpenVpnHandler_OpenVpnStatusChanged(object sender, ConnectionStatusEventArgs e)
		{
			Status = e.Status;
		}

		private void _OpenVpnHandler_BandwidthStatisticsChanged(object sender, BandwidthStatisticsEventArgs e)
		{
			OnBandwidthStatisticsChanged(e);
		}

		public void Dispose()
		{
			// Unlike Disconnect, this disposes the handler without calling StopOpenVpnClient or
			// clearing the reference.
			_OpenVpnHandler?.Dispose();
		}
	}
}
