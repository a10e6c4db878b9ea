#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZALNEVEL.Resources;
using static ZALNEVEL.Vpn.Connection.Ras.RasNativeMethods;
using Timer = System.Timers.Timer;

#endregion

namespace ZALNEVEL.Vpn.Connection.Ras
{
	/// <summary>
	/// RasConnection - A PPTP, L2TP or SSTP tunnel dialed by Windows' RAS dialer from an entry of a phone-book file of its own.
	/// </summary>
	internal class RasConnection : IVpnConnection
	{
		public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
		public event EventHandler<BandwidthStatisticsEventArgs> BandwidthStatisticsChanged;

		private readonly RasConfiguration _Configuration;
		/// <summary>
		/// Elapsed fires every 1000 ms on a thread-pool thread, so Poll can run at the same time as
		/// Connect or Disconnect.
		/// </summary>
		private readonly Timer _PollingTimer = new Timer(1000);
		private IntPtr _Handle;
		private VpnConnectionStatus _Status = VpnConnectionStatus.Disconnected;

		public RasConnection(RasConfiguration configuration)
		{
			_Configuration = configuration;
			_PollingTimer.Elapsed += (sender, e) => Poll();
		}

		public Task Connect()
		{
			return Task.Run(() =>
			{
				SetStatus(VpnConnectionStatus.Connecting, null);

				var dialParams = new RASDIALPARAMS
				{
					dwSize = Marshal.SizeOf(typeof(RASDIALPARAMS)),
					szEntryName = _Configuration.EntryName,
					szUserName = _Configuration.Credentials.UserName,
					szPassword = _Configuration.Credentials.Password
				};
				// With no notifier, RasDial blocks until the dial succeeds or fails. The phone
				// book is rewritten before every dial, and its bracketed entry name must match
				// szEntryName.
				var error = RasDial(IntPtr.Zero, WritePhoneBook(), ref dialParams, 0, IntPtr.Zero, out var handle);
				if (error != 0)
				{
					// A failed dial can still leave a handle behind, and that handle has to be
					// hung up.
					if (handle != IntPtr.Zero) RasHangUp(handle);
					SetStatus(VpnConnectionStatus.Exception, error == ERROR_AUTHENTICATION_FAILURE ? new VpnAuthenticationException(Strings.AUTHENTICATION_INVALID_CREDENTIALS) : new VpnException(ErrorString(error)));
					return;
				}

				_Handle = handle;
				// A Disconnect during the dial found no handle and only set Disconnected, so the
				// new connection is hung up here instead of being reported as Connected.
				if (_Status != VpnConnectionStatus.Connecting)
				{
					Disconnect();
					return;
				}
				SetStatus(VpnConnectionStatus.Connected, null);
				_PollingTimer.Start();
			});
		}

		public void Disconnect()
		{
			var handle = _Handle;
			if (handle == IntPtr.Zero)
			{
				// A dial still in progress is hung up by Connect once RasDial returns.
				if (_Status == VpnConnectionStatus.Connecting) SetStatus(VpnConnectionStatus.Disconnected, null);
				return;
			}

			_PollingTimer.Stop();
			RasHangUp(handle);
			var status = new RASCONNSTATUS { dwSize = Marshal.SizeOf(typeof(RASCONNSTATUS)) };
			// Waits at most 100 × 50 ms = 5 s for RAS to release the handle, and stops early once
			// it reports ERROR_INVALID_HANDLE.
			for (var i = 0; i < 100 && RasGetConnectStatus(handle, ref status) != ERROR_INVALID_HANDLE; i++)
			{
				Thread.Sleep(50);
			}
			_Handle = IntPtr.Zero;
			SetStatus(VpnConnectionStatus.Disconnected, null);
		}

		public void Dispose()
		{
			_PollingTimer.Dispose();
		}

		/// <summary>
		/// Writes the entry (server, tunnel type) to the phone-book file and returns the file's path.
		/// </summary>
		private string WritePhoneBook()
		{
			var strategy = _Configuration.ConnectionType == VpnConnectionType.PPTP ? 1 : _Configuration.ConnectionType == VpnConnectionType.L2TP ? 3 : 5;
			var path = Path.Combine(Path.GetTempPath(), _Configuration.PhoneBookName + ".pbk");
			// The device is named after the enum value, e.g. "WAN Miniport (L2TP)".
			File.WriteAllText(path, $"[{_Configuration.EntryName}]\r\nEncoding=1\r\nType=2\r\nMEDIA=rastapi\r\nDEVICE=vpn\r\nDevice=WAN Miniport ({_Configuration.ConnectionType})\r\nVpnStrategy={strategy}\r\nPhoneNumber={_Configuration.ServerAddress}\r\n");
			return path;
		}

		/// <summary>
		/// Reports the bandwidth, and Disconnected once Windows has dropped the connection.
		/// </summary>
		private void Poll()
		{
			// The handle is read once, so a Disconnect that zeroes _Handle meanwhile does not
			// change the handle used below.
			var handle = _Handle;
			var status = new RASCONNSTATUS { dwSize = Marshal.SizeOf(typeof(RASCONNSTATUS)) };
			if (handle == IntPtr.Zero) return;
			// A failure to read the status counts as a dropped connection too.
			if (RasGetConnectStatus(handle, ref status) != 0 || status.rasconnstate == RASCS_Disconnected)
			{
				_PollingTimer.Stop();
				_Handle = IntPtr.Zero;
				SetStatus(VpnConnectionStatus.Disconnected, null);
				return;
			}

			var statistics = new RAS_STATS { dwSize = Marshal.SizeOf(typeof(RAS_STATS)) };
			if (RasGetConnectionStatistics(handle, ref statistics) == 0)
			{
				BandwidthStatisticsChanged?.Invoke(this, new BandwidthStatisticsEventArgs(statistics.dwBytesXmited, statistics.dwBytesRcved));
			}
		}

		private void SetStatus(VpnConnectionStatus status, Exception exception)
		{
			// A state equal to the current one raises no event.
			if (_Status == status) return;

			_Status = status;
			ConnectionStatusChanged?.Invoke(this, new ConnectionStatusEventArgs(status, exception));
		}

		private static string ErrorString(int error)
		{
			var text = new StringBuilder(512);
			return RasGetErrorString(error, text, text.Capacity) == 0 ? text.ToString() : "RAS error " + error;
		}
	}
}
