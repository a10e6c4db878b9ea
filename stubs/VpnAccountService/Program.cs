// Stand-in for the CyviNor VPN account service (and the LorleLio endpoints): see AccountService.cs.
using System;
using System.Threading;

namespace VpnAccountService
{
	public static class Program
	{
		/// <summary>
		/// Main - usage: VpnAccountService.exe PORT [DATA_FOLDER]; answers on http://127.0.0.1:PORT/ until the process is ended.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length < 1 || !int.TryParse(args[0], out var port))
			{
				Console.Error.WriteLine("usage: VpnAccountService PORT [DATA_FOLDER]");
				return 2;
			}

			var service = new AccountService(port, args.Length > 1 ? args[1] : AccountService.DefaultDataFolder);
			service.Start();
			Console.WriteLine("VPN account service on " + service.BaseUrl + " (data: " + service.DataFolder + ")");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
