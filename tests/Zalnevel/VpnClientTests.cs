using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.Zalnevel
{
	/// <summary>VpnClient over OpenVPN, with the openvpn stand-in (stubs/openvpn) in an OpenVPN folder of its own.</summary>
	public class VpnClientTests : IDisposable
	{
		/// <summary>
		/// Every wait for an event is bounded, so if the process hangs the test fails with
		/// TimeoutException instead of never finishing.
		/// </summary>
		private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
		private readonly string _directory = Path.Combine(Path.GetTempPath(), "zalnevel-" + Guid.NewGuid().ToString("N"));

		public VpnClientTests()
		{
			Directory.CreateDirectory(_directory);
			// alice/secret is the account the copied openvpn.exe is expected to accept. The
			// "wrong" password is rejected.
			File.WriteAllText(Path.Combine(_directory, "accounts.json"), "[ { \"Username\": \"alice\", \"Password\": \"secret\" } ]");
		}

		public void Dispose()
		{
			Directory.Delete(_directory, true);
		}

		private VpnClient Client(string password, bool withOpenVpn = true)
		{
			// withOpenVpn false leaves no openvpn.exe in the folder, which should produce
			// OpenVpnNotFoundException.
			if (withOpenVpn) File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openvpn.exe"), Path.Combine(_directory, "openvpn.exe"));
			var server = TestData.Country().Cities[0].Servers[0];
			var user = new User { Username = "alice", Password = password };
			return new VpnClient(new OpenVpnConfiguration(user, server, server.ServerConfigurations[0], _directory, _directory, "client.ovpn", "ca.crt"));
		}

		/// <summary>
		/// Call this before Connect so that a quickly raised event is not missed. TrySetResult
		/// keeps only the first event and ignores later ones.
		/// </summary>
		private static Task<ConnectionStatusEventArgs> Next(Action<EventHandler<ConnectionStatusEventArgs>> subscribe)
		{
			var result = new TaskCompletionSource<ConnectionStatusEventArgs>();
			subscribe((sender, e) => result.TrySetResult(e));
			return result.Task;
		}

		private static async Task<ConnectionStatusEventArgs> Within(Task<ConnectionStatusEventArgs> task)
		{
			if (await Task.WhenAny(task, Task.Delay(Timeout)) != task) throw new TimeoutException();
			return await task;
		}

		/// <summary>
		/// Takes the first "pid N" from openvpn.log in the test folder. int.Parse throws if no such
		/// line was written.
		/// </summary>
		private int OpenVpnPid() => int.Parse(Regex.Match(File.ReadAllText(Path.Combine(_directory, "openvpn.log")), @"pid (\d+)").Groups[1].Value);

		private static bool Running(int pid)
		{
			// GetProcessById throws ArgumentException when no process has that id, so this counts
			// as not running.
			try { return !Process.GetProcessById(pid).HasExited; }
			catch (ArgumentException) { return false; }
		}

		[Fact]
		public async Task Connect_ReachesConnected_AndDisconnectEndsTheProcess()
		{
			using (var client = Client("secret"))
			{
				var connected = Next(h => client.Connected += h);
				client.Connect();
				Assert.Null((await Within(connected)).Exception);
				var pid = OpenVpnPid();
				Assert.True(Running(pid));

				var disconnected = Next(h => client.Disconnected += h);
				client.Disconnect();
				await Within(disconnected);
				Assert.False(Running(pid));
			}
		}

		[Fact]
		public async Task OpenVpnEndingWhileConnected_IsReportedAsDisconnectedWithoutAnError()
		{
			// What VpnService's automatic reconnect (or, without it, its connection error) starts from.
			using (var client = Client("secret"))
			{
				var connected = Next(h => client.Connected += h);
				// One task covers both events, so whichever comes first is what gets checked.
				var ended = Next(h => { client.Disconnected += h; client.Error += h; });
				client.Connect();
				await Within(connected);

				// Killing the process from outside makes OpenVPN end while the client still counts
				// itself connected.
				Process.GetProcessById(OpenVpnPid()).Kill();

				var end = await Within(ended);
				Assert.Equal(VpnConnectionStatus.Disconnected, end.Status);
				Assert.Null(end.Exception);
			}
		}

		[Fact]
		public async Task WrongPassword_GivesAuthenticationErrorThroughError()
		{
			using (var client = Client("wrong"))
			{
				var error = Next(h => client.Error += h);
				client.Connect();
				Assert.IsType<VpnAuthenticationException>((await Within(error)).Exception);
			}
		}

		[Fact]
		public async Task MissingOpenVpn_GivesOpenVpnNotFoundThroughError()
		{
			using (var client = Client("secret", withOpenVpn: false))
			{
				var error = Next(h => client.Error += h);
				client.Connect();
				Assert.IsType<OpenVpnNotFoundException>((await Within(error)).Exception);
			}
		}
	}
}
