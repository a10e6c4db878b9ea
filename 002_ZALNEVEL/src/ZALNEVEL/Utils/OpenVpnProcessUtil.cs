#region Using Directives

using System;
using System.Diagnostics;

#endregion

namespace ZALNEVEL.Utils
{
	public static class OpenVpnProcessUtil
	{
		/// <summary>
		/// KillAllOpenVpnProcesses - Ends every running process of the given name (e.g. "openvpn") left over from an earlier connection.
		/// </summary>
		public static void KillAllOpenVpnProcesses(string processName)
		{
			foreach (var process in Process.GetProcessesByName(processName))
			{
				try
				{
					process.Kill();
					process.WaitForExit(5000);
				}
				catch (Exception)
				{
				}
				finally
				{
					process.Dispose();
				}
			}
		}
	}
}
