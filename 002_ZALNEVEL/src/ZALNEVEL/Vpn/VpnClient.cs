/*
 * Wraps the one IVpnConnection that fits the configuration's type and raises that connection's
 * events again with itself as sender. The constructor builds the connection and subscribes to it
 * before any call to Connect. Connect only starts the connection's task. If that task faults, the
 * fault becomes an Exception status and goes through the same dispatcher as statuses from the
 * connection, so callers see it first on ConnectionStatusChanged and then on Error.
 */
#region Using Directives

using System;
using System.Threading.Tasks;
using ZALNEVEL.Vpn.Connection.OpenVpn;
using ZALNEVEL.Vpn.Connection.Ras;

#endregion

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// VpnClient - Drives the connection that fits its configuration (OpenVPN or RAS) and reports its status:
	/// every change as ConnectionStatusChanged, and Connected, Disconnected and Error (status Exception, carrying the exception).
	/// </summary>
	public class VpnClient : IDisposable
	{
		private readonly IVpnConnection _connection;

		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
		public event EventHandler<ConnectionStatusEventArgs> Connected;
		public event EventHandler<ConnectionStatusEventArgs> Disconnected;
		public event EventHandler<ConnectionStatusEventArgs> Error;
		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthStatisticsChanged;

		public VpnClient(IVpnConfiguration configuration)
		{
			switch (configuration)
			{
				case OpenVpnConfiguration openVpnConfiguration:
					_connection = new OpenVpnConnection(openVpnConfiguration);
					break;
				case RasConfiguration rasConfiguration:
					_connection = new RasConnection(rasConfiguration);
					break;
				default:
					// A null configuration also ends up here, and the exception message is then
					// null.
					throw new NotSupportedException(configuration?.GetType().Name);
			}

			_connection.ConnectionStatusChanged += OnConnectionStatusChanged;
			_connection.BandwidthStatisticsChanged += (sender, e) => BandwidthStatisticsChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Starts connecting; the outcome is reported through the events.
		/// </summary>
		public void Connect()
		{
			// GetBaseException gives the innermost exception instead of the task's
			// AggregateException, and the fault is never rethrown to the caller.
			_connection.Connect().ContinueWith(task => OnConnectionStatusChanged(this, new ConnectionStatusEventArgs(VpnConnectionStatus.Exception, task.Exception.GetBaseException())), TaskContinuationOptions.OnlyOnFaulted);
		}

		public void Disconnect()
		{
			_connection.Disconnect();
		}

		public void Dispose()
		{
			_connection.Dispose();
		}

		private void OnConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
		{
			ConnectionStatusChanged?.Invoke(this, e);

			// Statuses other than these three, such as Connecting or Error, reach only
			// ConnectionStatusChanged.
			switch (e.Status)
			{
				case VpnConnectionStatus.Connected:
					Connected?.Invoke(this, e);
					break;
				case VpnConnectionStatus.Disconnected:
					Disconnected?.Invoke(this, e);
					break;
				case VpnConnectionStatus.Exception:
					Error?.Invoke(this, e);
					break;
			}
		}
	}
}
