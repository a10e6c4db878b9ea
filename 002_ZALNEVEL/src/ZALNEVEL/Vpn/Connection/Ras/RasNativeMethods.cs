/*
 * Declares the rasapi32 structures and imports needed to dial, poll, measure and hang up a RAS
 * connection, plus the error and state codes compared against their results. Each struct mirrors
 * its Win32 layout in Unicode, and a caller sets its dwSize field to Marshal.SizeOf of that struct
 * before passing it by ref.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace ZALNEVEL.Vpn.Connection.Ras
{
	/// <summary>
	/// RasNativeMethods - The few functions of Windows' RAS dialer (rasapi32) that RasConnection calls.
	/// </summary>
	internal static class RasNativeMethods
	{
		public const int ERROR_INVALID_HANDLE = 6;
		public const int ERROR_AUTHENTICATION_FAILURE = 691;
		/// <summary>
		/// These state values are compared with RASCONNSTATUS.rasconnstate as filled in by
		/// RasGetConnectStatus.
		/// </summary>
		public const int RASCS_Connected = 0x2000;
		public const int RASCS_Disconnected = 0x2001;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RASDIALPARAMS
		{
			public int dwSize;
			/// <summary>
			/// ByValTStr buffers hold SizeConst characters inline, terminating null included, so a
			/// 257 buffer takes at most 256 characters and longer strings are cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string szEntryName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string szPhoneNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string szCallbackNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string szUserName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)] public string szPassword;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szDomain;
			public int dwSubEntry;
			/// <summary>
			/// This field is pointer-sized, so the struct is larger in a 64-bit process and no
			/// fixed dwSize fits both.
			/// </summary>
			public IntPtr dwCallbackId;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct RASCONNSTATUS
		{
			public int dwSize;
			public int rasconnstate;
			public int dwError;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)] public string szDeviceType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string szDeviceName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)] public string szPhoneNumber;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RAS_STATS
		{
			public int dwSize;
			/// <summary>
			/// These counters are 32-bit and wrap to zero after 4,294,967,295.
			/// </summary>
			public uint dwBytesXmited;
			public uint dwBytesRcved;
			public uint dwFramesXmited;
			public uint dwFramesRcved;
			public uint dwCrcErr;
			public uint dwTimeoutErr;
			public uint dwAlignmentErr;
			public uint dwHardwareOverrunErr;
			public uint dwFramingErr;
			public uint dwBufferOverrunErr;
			public uint dwCompressionRatioIn;
			public uint dwCompressionRatioOut;
			public uint dwBps;
			public uint dwConnectDuration;
		}

		/// <summary>
		/// Returns 0 on success or a RAS error code such as ERROR_AUTHENTICATION_FAILURE, and with
		/// a zero notifier the call blocks until dialing ends.
		/// </summary>
		[DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
		public static extern int RasDial(IntPtr lpRasDialExtensions, string lpszPhonebook, ref RASDIALPARAMS lpRasDialParams, int dwNotifierType, IntPtr lpvNotifier, out IntPtr lphRasConn);

		[DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
		public static extern int RasHangUp(IntPtr hrasconn);

		[DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
		public static extern int RasGetConnectStatus(IntPtr hrasconn, ref RASCONNSTATUS lprasconnstatus);

		[DllImport("rasapi32.dll")]
		public static extern int RasGetConnectionStatistics(IntPtr hRasConn, ref RAS_STATS lpStatistics);

		/// <summary>
		/// cBufSize is the StringBuilder's capacity in characters, which the message text must fit.
		/// </summary>
		[DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
		public static extern int RasGetErrorString(int uErrorValue, StringBuilder lpszErrorString, int cBufSize);
	}
}
