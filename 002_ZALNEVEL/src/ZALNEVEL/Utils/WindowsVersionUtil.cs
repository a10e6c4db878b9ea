#region Using Directives

using System;
using Microsoft.Win32;

#endregion

namespace ZALNEVEL.Utils
{
	public static class WindowsVersionUtil
	{
		/// <summary>
		/// IsWindowsVista - True on Windows Vista and older (NT 6.0 and below), where only OpenVPN is offered and "block-outside-dns" is not supported.
		/// </summary>
		public static bool IsWindowsVista()
		{
			var os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && (os.Version.Major < 6 || (os.Version.Major == 6 && os.Version.Minor == 0));
		}

		/// <summary>
		/// GetOperatingSystemFullName - The product name of the operating system (e.g. "Windows 10 Pro"), else its version string.
		/// </summary>
		public static string GetOperatingSystemFullName()
		{
			try
			{
				var name = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string;
				if (!string.IsNullOrEmpty(name)) return name;
			}
			catch (Exception)
			{
			}
			return Environment.OSVersion.VersionString;
		}
	}
}
