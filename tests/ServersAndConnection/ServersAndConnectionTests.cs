using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Tests.Api;
using CyviNor.Tests.Services;
using CyviNor.Tests.Zalnevel;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.ServersAndConnection
{
	[Collection("AccountService")]
	public class ServersAndConnectionTests : IDisposable
	{
		private readonly string _directory = Path.Combine(Path.GetTempPath(), "zalnevel-" + Guid.NewGuid().ToString("N"));

		public ServersAndConnectionTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
		}

		public void Dispose()
		{
			if (Directory.Exists(_directory)) Directory.Delete(_directory, true);
		}

		private static Country Country(string code, params int?[] pings)
		{
			var country = new Country { CountryCode = code, Name = code };
			foreach (var ping in pings)
				country.Cities.Add(new City { Prefix = code + ping, CountryCountryCode = code, Country = country, PingResponseTime = ping });
			return country;
		}

		[Fact]
		public void SortCountriesByPing_PutsTheCountryWithTheFastestCityFirst_AndCountsPingsOf1msOrLessAsInvalid()
		{
			var servers = new ServerProviderService(JoinedServices.Get<NetworkConnectivityService>());
			servers.Countries.Add(Country("AA", 1));
			servers.Countries.Add(Country("BB", 90, 40));
			servers.Countries.Add(Country("CC", null, 25));
			servers.Countries.Add(Country("DD"));

			servers.SortCountriesByPing();

			Assert.Equal(new[] { "CC", "BB" }, servers.Countries.Take(2).Select(x => x.CountryCode));
		}

		[Fact]
		public void ConnectDialog_DoesNotWarnOfMaintenanceMoreThanSixHoursAway()
		{
			var server = TestData.Country().Cities[0].Servers[0];
			server.ScheduledMaintenanceDate = DateTime.Now.AddHours(27.5);
			var dialog = new ConnectDialogViewModel();

			dialog.SetTarget(server);

			Assert.Equal(string.Format(Strings.CONNECT_DIALOG_TEXT, "Frankfurt, Germany"), dialog.DialogMessage);
		}

		[Fact]
		public async Task OpenVpnEndingWhileConnected_IsReportedAsDisconnectedWithoutAnError()
		{
			// What VpnService's automatic reconnect (or, without it, its connection error) starts from.
			Directory.CreateDirectory(_directory);
			File.WriteAllText(Path.Combine(_directory, "accounts.json"), "[ { \"Username\": \"alice\", \"Password\": \"secret\" } ]");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "openvpn.exe"), Path.Combine(_directory, "openvpn.exe"));
			var server = TestData.Country().Cities[0].Servers[0];
			var user = new User { Username = "alice", Password = "secret" };

			using (var client = new VpnClient(new OpenVpnConfiguration(user, server, server.ServerConfigurations[0], _directory, _directory, "client.ovpn", "ca.crt")))
			{
				var connected = new TaskCompletionSource<bool>();
				var ended = new TaskCompletionSource<ConnectionStatusEventArgs>();
				client.Connected += (sender, e) => connected.TrySetResult(true);
				client.Disconnected += (sender, e) => ended.TrySetResult(e);
				client.Error += (sender, e) => ended.TrySetResult(e);
				client.Connect();
				Assert.Same(connected.Task, await Task.WhenAny(connected.Task, Task.Delay(TimeSpan.FromSeconds(30))));

				var pid = int.Parse(Regex.Match(File.ReadAllText(Path.Combine(_directory, "openvpn.log")), @"pid (\d+)").Groups[1].Value);
				Process.GetProcessById(pid).Kill();

				Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(TimeSpan.FromSeconds(30))));
				var end = await ended.Task;
				Assert.Equal(VpnConnectionStatus.Disconnected, end.Status);
				Assert.Null(end.Exception);
			}
		}
	}
}
