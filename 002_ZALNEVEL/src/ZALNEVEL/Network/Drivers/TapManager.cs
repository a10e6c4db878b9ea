#region Using Directives

using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

#endregion

namespace ZALNEVEL.Network.Drivers
{
	/// <summary>
	/// TapManager - Installs and removes the TAP network driver with the tapinstall tool that ships beside its .inf file,
	/// and gives the installed adapter its name.
	/// </summary>
	public class TapManager
	{
		private const string TAP_INSTALL_FILE_NAME = "tapinstall.exe";
		private const string TAP_DESCRIPTION = "TAP-Windows Adapter V9";

		private readonly string _DriverDirectory;
		private readonly string _InfFileName;
		private readonly string _HardwareId;
		private readonly string _AdapterName;

		public TapManager(string driverDirectory, string infFileName, string hardwareId, string adapterName)
		{
			_DriverDirectory = driverDirectory;
			_InfFileName = infFileName;
			_HardwareId = hardwareId;
			_AdapterName = adapterName;
		}

		/// <returns>True when the driver was installed and an adapter of it exists.</returns>
		public bool Install()
		{
			if (TapInstall($"install \"{Path.Combine(_DriverDirectory, _InfFileName)}\" {_HardwareId}") != 0) return false;

			var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Description.StartsWith(TAP_DESCRIPTION));
			if (adapter == null) return false;

			if (adapter.Name != _AdapterName)
			{
				WindowsCommand.Run("netsh", $"interface set interface name=\"{adapter.Name}\" newname=\"{_AdapterName}\"");
			}
			return true;
		}

		public void Uninstall()
		{
			TapInstall($"remove {_HardwareId}");
		}

		/// <returns>The tool's exit code; -1 when it cannot be started (e.g. the driver folder lacks it).</returns>
		private int TapInstall(string arguments)
		{
			try
			{
				return WindowsCommand.Run(Path.Combine(_DriverDirectory, TAP_INSTALL_FILE_NAME), arguments);
			}
			catch (Win32Exception)
			{
				return -1;
			}
		}
	}
}
