// Stand-in for OpenVPN's openvpn.exe, written from its caller ZALNEVEL's OpenVpnHandler: it reads the configuration file
// it is given (as the only argument or after --config), asks for the username and password on stderr as OpenVPN does
// for "auth-user-pass", checks them against the VPN account stand-in's accounts file (an expired account is refused), prints "Initialization Sequence
// Completed" or "AUTH_FAILED" on stdout, and runs until it is killed. It opens no tunnel.
// The accounts file (a JSON array of objects with "Username" and "Password") is the file named by the environment
// variable CYVINOR_ACCOUNTS_FILE, else accounts.json beside this program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;

namespace OpenVpnStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var configPath = args.Length >= 2 && args[0] == "--config" ? args[1] : args.FirstOrDefault();
			if (configPath == null || !File.Exists(configPath))
			{
				Console.WriteLine($"Options error: In [CMD-LINE]:1: Error opening configuration file: {configPath}");
				return 1;
			}

			var options = File.ReadAllLines(configPath).Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#") && !x.StartsWith(";")).ToList();
			var remote = Option(options, "remote");
			if (remote == null)
			{
				Console.WriteLine("Options error: no remote host given in " + configPath);
				return 1;
			}

			var accountsPath = Environment.GetEnvironmentVariable("CYVINOR_ACCOUNTS_FILE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
			if (!File.Exists(accountsPath))
			{
				Console.WriteLine("Options error: accounts file not found: " + accountsPath);
				return 1;
			}

			var endpoint = $"[AF_INET]{remote.Replace(' ', ':')}";
			Console.WriteLine($"OpenVPN stand-in (pid {System.Diagnostics.Process.GetCurrentProcess().Id}), config {configPath}, proto {Option(options, "proto") ?? "udp"}, cipher {Option(options, "cipher") ?? "BF-CBC"}");
			Console.WriteLine($"TCP/UDP: Preserving recently used remote address: {endpoint}");

			if (options.Contains("auth-user-pass"))
			{
				Console.Error.Write("Enter Auth Username:");
				var username = Console.In.ReadLine();
				Console.Error.Write("Enter Auth Password:");
				var password = Console.In.ReadLine();

				var accounts = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(accountsPath));
				if (username == null || !accounts.Any(x => Field(x, "Username") == username && Field(x, "Password") == password && !Expired(x)))
				{
					Console.WriteLine("AUTH: Received control message: AUTH_FAILED");
					Thread.Sleep(Timeout.Infinite);
				}
			}

			Console.WriteLine($"Peer Connection Initiated with {endpoint}");
			Console.WriteLine("Initialization Sequence Completed");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		/// <summary>The value of the first line "name value", or null.</summary>
		private static string Option(List<string> options, string name)
		{
			return options.Where(x => x.StartsWith(name + " ")).Select(x => x.Substring(name.Length + 1).Trim()).FirstOrDefault();
		}

		/// <summary>An account past its expiry date gets no tunnel.</summary>
		private static bool Expired(Dictionary<string, object> account)
		{
			return DateTime.TryParse(Field(account, "AccountExpirationDate"), null, System.Globalization.DateTimeStyles.RoundtripKind, out var expiry) && expiry < DateTime.UtcNow;
		}

		private static string Field(Dictionary<string, object> account, string name)
		{
			return account.TryGetValue(name, out var value) ? value as string : null;
		}
	}
}
