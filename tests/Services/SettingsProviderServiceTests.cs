using System.IO;
using System.Net;
using CyviNor.Client.Data.Context;
using CyviNor.Client.Data.Entity;
using CyviNor.Client.Services;
using CyviNor.Client.Utils;
using CyviNor.Tests.Api;
using CyviNor.Tests.Zalnevel;
using Xunit;
using ZALNEVEL;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Data.Entity;
using static ZALNEVEL.Vpn.OpenVpnConfiguration;
using LegacyClientSettings = CyviNor.Client.Data.Entity.Settings;
using LegacyVpnSettings = ZALNEVEL.Data.Entity.Settings;
using UserSettings = CyviNor.Client.Properties.Settings;

namespace CyviNor.Tests.Services
{
	[Collection("AccountService")]
	public class SettingsProviderServiceTests
	{
		private readonly ISettingsProviderService _settings;

		public SettingsProviderServiceTests(AccountServiceFixture standIn)
		{
			JoinedServices.Join(standIn.Service.BaseUrl);
			_settings = JoinedServices.Get<ISettingsProviderService>();
		}

		[Fact]
		public void ChangedSettings_AreSavedToTheSettingsFile()
		{
			try
			{
				_settings.Port = 443;
				_settings.StartupType = StartupType.FASTEST_IN_COUNTRY;
				_settings.PrimaryDns = "10.0.0.53";
				_settings.Scramble = OpenVpnScrambleMode.Obfuscate;

				// Reload rereads the stored settings, so these asserts check what reached the
				// file, not the values still in memory.
				UserSettings.Default.Reload();

				Assert.Equal(443, UserSettings.Default.Port);
				Assert.Equal(StartupType.FASTEST_IN_COUNTRY, UserSettings.Default.StartupType);
				Assert.Equal("10.0.0.53", UserSettings.Default.PrimaryDns);
				Assert.True(UserSettings.Default.Scramble);
			}
			finally
			{
				// The settings are shared across the collection, so they go back to their defaults
				// for the tests that follow.
				UserSettings.Default.Reset();
			}
		}

		[Fact]
		public void CustomDnsAddresses_ReachTheVpnFramework_OnlyThoseThatParse()
		{
			var saved = (_settings.PrimaryDns, _settings.SecondaryDns);
			try
			{
				// The DNS type stays as it is: ThirdPartyDns would have a VPN connecting meanwhile (VpnClientTests) set this machine's DNS.
				_settings.PrimaryDns = "127.0.0.53";
				// An address that does not parse is left out of the custom DNS list rather than
				// failing it.
				_settings.SecondaryDns = "not an address";

				Assert.Equal(_settings.PreferredDnsServerType, VpnFrameworkConfiguration.Settings.PreferredDnsServerType);
				Assert.Equal(new[] { IPAddress.Parse("127.0.0.53") }, VpnFrameworkConfiguration.Settings.GetCustomDnsAddressList());
			}
			finally
			{
				(_settings.PrimaryDns, _settings.SecondaryDns) = saved;
			}
		}

		[SqliteFact]
		public void TheOldSettingsDatabases_AreMigratedOnce_IntoTheSettingsFile()
		{
			const string username = "migrated";
			// The user's folder has to exist before the SQLite databases can be created in it.
			Directory.CreateDirectory(Path.Combine(SettingsUtil.ApplicationDataDirectory, username));
			// The client's old settings live in their own file, separate from the VPN framework's
			// database opened below.
			using (var db = new ClientSettingsContext(SettingsUtil.GetUserSettingsConnectionString(username, SettingsConstants.IpvSettingsFile)))
			{
				// The old database keeps Scramble as an int, and migration turns it into the bool
				// true.
				db.Settings.Add(new LegacyClientSettings { StartupType = StartupType.LAST_CONNECTED, QuitType = QuitType.HIDE, LastConnectedCity = "de-fra", Port = 443, Scramble = (int)OpenVpnScrambleMode.Obfuscate });
				db.SaveChanges();
			}
			using (var db = new VpnContext(SettingsUtil.GetUserSettingsConnectionString(username)))
			{
				db.Settings.Add(new LegacyVpnSettings { KillSwitch = true, PrimaryDns = "10.0.0.53" });
				db.SaveChanges();
			}

			try
			{
				// Clearing the flag makes the migration run. Afterwards the flag must read true
				// (last value asserted), which is what keeps it from running twice.
				UserSettings.Default.TransitionedDbSettings = false;
				_settings.MigrateOldDbToSettingsFile(new User { Username = username });

				var settings = UserSettings.Default;
				// Port comes back as a ushort, the settings file's type for it.
				Assert.Equal(new object[] { StartupType.LAST_CONNECTED, QuitType.HIDE, "de-fra", (ushort)443, true, true, "10.0.0.53", true },
					new object[] { settings.StartupType, settings.QuitType, settings.LastConnectedCity, settings.Port, settings.Scramble, settings.KillSwitch, settings.PrimaryDns, settings.TransitionedDbSettings });
			}
			finally
			{
				UserSettings.Default.Reset();
			}
		}
	}
}
