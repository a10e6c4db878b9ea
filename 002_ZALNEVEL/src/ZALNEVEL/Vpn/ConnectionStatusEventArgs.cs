using System;

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// ConnectionStatusEventArgs - A new connection status, with the exception that caused it if any.
	/// </summary>
	public class ConnectionStatusEventArgs : EventArgs
	{
		public ConnectionStatusEventArgs(VpnConnectionStatus status) : this(status, null)
		{
		}

		public ConnectionStatusEventArgs(VpnConnectionStatus status, Exception exception)
		{
			Status = status;
			Exception = exception;
		}

		public VpnConnectionStatus Status { get; }

		public Exception Exception { get; }
	}
}
