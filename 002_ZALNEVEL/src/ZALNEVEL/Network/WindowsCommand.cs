#region Using Directives

using System.Diagnostics;

#endregion

namespace ZALNEVEL.Network
{
	/// <summary>
	/// WindowsCommand - Runs a command-line tool of Windows (netsh, tapinstall) without a window and returns its exit code.
	/// </summary>
	internal static class WindowsCommand
	{
		public static int Run(string fileName, string arguments)
		{
			var startInfo = new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false };
			using (var process = Process.Start(startInfo))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}
	}
}
