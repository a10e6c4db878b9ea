using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CyviNor.Client;
using CyviNor.Client.Services;
using CyviNor.Tests.Api;
using CyviNor.Tests.ViewModels;
using CyviNor.Tests.Zalnevel;
using FriendlyFilterPlatform;
using Xunit;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class BlockerServiceTests
	{
		private readonly ISettingsProviderService _settings;
		private readonly IBlockerService _blocker;

		// The filter engine of the client's WFP provider, as the system would show it.
		private static readonly FFPManager Engine = new FFPManager("CyviNor", "CyviNor Client", "40b8caed-d42d-484a-a54b-6c2e264cf98c");

		public BlockerServiceTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_settings = JoinedServices.Get<ISettingsProviderService>();
			_blocker = JoinedServices.Get<IBlockerService>();
		}

		/// <summary>
		/// SingleOrDefault gives null when the filter is absent and throws when two filters share
		/// the name, so a duplicate also fails the test.
		/// </summary>
		private static FFPFilter Filter(string name) =>
			Engine.CurrentFilters.SingleOrDefault(x => x.Name == "CyviNor Client (Apr 23 '18) - " + name);

		private static int LanFilters() => Engine.CurrentFilters.Count(x => x.Name.Contains("Allow LAN Interface Outbound"));

		[Fact]
		public void TheKillSwitchSetting_BlocksAllTrafficButTheClients_AndTurningItOffLiftsTheBlock()
		{
			try
			{
				// Set through the settings service rather than the blocker, so this also checks
				// that the setting reaches the registered blocker.
				_settings.KillSwitch = true;

				Assert.True(_blocker.KillSwitchEnabled);
				Assert.Equal(FilterAction.Deny, Filter("Deny All Other IPv4 Traffic").Action);
				Assert.Equal(FilterAction.Deny, Filter("Deny All Other IPv6 Traffic").Action);
				Assert.Equal(FilterAction.Allow, Filter("Allow Loopback IPv4 Traffic").Action);
				Assert.Equal(FilterAction.Allow, Filter("Allow CyviNor Connection Traffic").Action);
			}
			finally
			{
				// In finally, so a failed assertion does not leave deny-all filters on the machine
				// for later tests.
				_settings.KillSwitch = false;
			}

			Assert.False(_blocker.KillSwitchEnabled);
			Assert.Null(Filter("Deny All Other IPv4 Traffic"));
			Assert.Null(Filter("Allow CyviNor Connection Traffic"));
		}

		[Fact]
		public void UnderTheKillSwitch_ConnectingAllowsTheServersAddress()
		{
			var vpn = new RecordingVpnService();
			// Not kept in a variable: the test reaches this blocker only through the vpn, settings
			// and user services it was given.
			new FFPBlockerService(vpn, _settings, JoinedServices.Get<UserProviderService>());
			var server = TestData.Country().Cities[0].Servers[1];
			try
			{
				_settings.KillSwitch = true;
				vpn.SetStatus(VpnConnectionStatus.InitiatingVpn, server);

				Assert.Equal(FilterAction.Allow, Filter("VPN Connection - 127.0.0.2").Action);
				// The all-ones mask limits the allow rule to that one address.
				Assert.Equal("ipv4-destination 127.0.0.2/255.255.255.255", Filter("VPN Connection - 127.0.0.2").Conditions.Single());
			}
			finally
			{
				_settings.KillSwitch = false;
			}
		}

		[Fact]
		public void UnderTheKillSwitch_ConnectingAppliesIPv6LeakPrevention_AndDisconnectingLiftsIt()
		{
			var vpn = new RecordingVpnService();
			new FFPBlockerService(vpn, _settings, JoinedServices.Get<UserProviderService>());
			try
			{
				_settings.KillSwitch = true;
				_settings.PreventIPv6Traffic = true;
				vpn.SetStatus(VpnConnectionStatus.Connected, TestData.Country().Cities[0].Servers[1]);
				Assert.Equal(FilterAction.Deny, Filter("Block All IPv6 Traffic").Action);

				vpn.SetStatus(VpnConnectionStatus.Disconnected);
				Assert.Null(Filter("Block All IPv6 Traffic"));
			}
			finally
			{
				_settings.PreventIPv6Traffic = false;
				_settings.KillSwitch = false;
			}
		}

		[Fact]
		public void AfterALogout_TheKillSwitchBlocksAgain_WhenTheNextConnectionStarts()
		{
			var vpn = new RecordingVpnService();
			var users = new UserProviderService();
			new FFPBlockerService(vpn, _settings, users);
			try
			{
				_settings.KillSwitch = true;
				// A user is set first so that Logout has something to log out. Logout lifts the
				// block until the next connection starts.
				users.User = new User { Username = "demo" };
				users.Logout();
				Assert.Null(Filter("Deny All Other IPv4 Traffic"));

				vpn.SetStatus(VpnConnectionStatus.InitiatingVpn, TestData.Country().Cities[0].Servers[1]);
				Assert.Equal(FilterAction.Deny, Filter("Deny All Other IPv4 Traffic").Action);
			}
			finally
			{
				_settings.KillSwitch = false;
			}
		}

		[Fact]
		public void UnderTheKillSwitch_LanTrafficIsAllowed_UntilBlockLanTrafficIsSet()
		{
			// One LAN allow filter is expected per IPv4 or IPv6 unicast address on an up,
			// non-loopback, non-tunnel interface. For example, one adapter with an IPv4 and a
			// link-local IPv6 address gives 2.
			var lanAddresses = NetworkInterface.GetAllNetworkInterfaces()
				.Where(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
				.SelectMany(x => x.GetIPProperties().UnicastAddresses)
				.Count(x => x.Address.AddressFamily == AddressFamily.InterNetwork || x.Address.AddressFamily == AddressFamily.InterNetworkV6);
			try
			{
				_settings.KillSwitch = true;
				_settings.BlockLanTraffic = false;
				Assert.Equal(lanAddresses, LanFilters());

				_settings.BlockLanTraffic = true;
				Assert.Equal(0, LanFilters());
			}
			finally
			{
				_settings.KillSwitch = false;
			}

			// Turning the kill switch off is expected to clear BlockLanTraffic as well.
			Assert.False(_settings.BlockLanTraffic);
		}

		[Fact]
		public void IPv6LeakPrevention_BlocksIPv6_ButTheClientsHelper()
		{
			// Set on the blocker directly, with the kill switch off.
			_blocker.IPv6LeakPreventionEnabled = true;
			Assert.Equal(FilterAction.Deny, Filter("Block All IPv6 Traffic").Action);
			Assert.Equal(FilterAction.Allow, Filter("Allow CyviNor IPv6 Traffic").Action);

			_blocker.IPv6LeakPreventionEnabled = false;
			Assert.Null(Filter("Block All IPv6 Traffic"));
			Assert.Null(Filter("Allow CyviNor IPv6 Traffic"));
		}

		[Fact]
		public void DnsLeakPrevention_WithoutTheTapAdapter_FailsAndBlocksNoDns()
		{
			// Assumes the test machine has no TAP adapter. The failed setter must leave no port-53
			// filter behind.
			Assert.Throws<TapDeviceNotFoundException>(() => _blocker.DNSLeakPreventionEnabled = true);
			Assert.Null(Filter("Deny DNS Port 53 (IPv4)"));
		}
	}
}
