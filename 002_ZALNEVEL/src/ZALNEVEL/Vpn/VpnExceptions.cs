/*
 * Defines exception types for VPN failures, all derived from VpnException so that one handler can
 * catch them all. The subclasses add no members and differ only by type, which is what tells the
 * failures apart. Only VpnException, VpnAuthenticationException and OpenVpnCantExecuteException
 * can carry an inner exception, and the last one always needs one.
 */
using System;

namespace ZALNEVEL.Vpn
{
	public class VpnException : Exception
	{
		public VpnException(string message) : base(message) { }

		public VpnException(string message, Exception innerException) : base(message, innerException) { }
	}

	public class VpnAuthenticationException : VpnException
	{
		public VpnAuthenticationException(string message) : base(message) { }

		public VpnAuthenticationException(string message, Exception innerException) : base(message, innerException) { }
	}

	public class VpnTimeoutException : VpnException
	{
		public VpnTimeoutException(string message) : base(message) { }
	}

	public class VpnUnknownExceptionException : VpnException
	{
		public VpnUnknownExceptionException(string message) : base(message) { }
	}

	public class OpenVpnNotFoundException : VpnException
	{
		public OpenVpnNotFoundException(string message) : base(message) { }
	}

	public class OpenVpnCantExecuteException : VpnException
	{
		public OpenVpnCantExecuteException(string message, Exception innerException) : base(message, innerException) { }
	}

	public class OpenVpnReconnectStringReceivedException : VpnException
	{
		public OpenVpnReconnectStringReceivedException(string message) : base(message) { }
	}
}
