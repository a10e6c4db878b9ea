using System.Data.Entity;
using System.IO;
using System.Linq;
using Xunit;
using ZALNEVEL.Data.Context;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Vpn;

namespace CyviNor.Tests.Zalnevel
{
	public class DatabaseTests
	{
		[SqliteFact]
		public void Entities_RoundTripThroughANewSqliteFile()
		{
			// A random file name gives each run a new, empty database.
			var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
			var connectionString = "Data Source=" + file;
			try
			{
				var country = TestData.Country();
				using (var db = new VpnContext(connectionString))
				{
					db.Countries.Add(country);
					db.Users.Add(new User { Username = "alice", Password = "secret", AccountType = 4 });
					db.Settings.Add(new Settings { SettingsId = 1, PrimaryDns = "9.9.9.9" });
					db.SaveChanges();
				}

				// A second context reads the values back from the file rather than from the first
				// context's tracked entities.
				using (var db = new VpnContext(connectionString))
				{
					var loaded = db.Countries.Include(VpnContextExtension.CityInclude).Include(VpnContextExtension.ServerInclude).Include(VpnContextExtension.ServerConfigurationInclude).Single();
					var configuration = loaded.Cities.Single().Servers.Single(x => x.Name == "de-fra-1").ServerConfigurations.Single(x => x.ServerConfigurationId == 2);
					Assert.Equal("Germany", loaded.Name);
					Assert.Equal((ushort?)1194, configuration.Port);
					Assert.Equal(VpnProtocolType.TCP, configuration.Protocol);
					Assert.Equal(OpenVpnConfiguration.OpenVpnCipher.Aes256, configuration.Cipher);
					Assert.Equal("secret", db.Users.Single(u => u.Username == "alice").Password);
					Assert.Equal("9.9.9.9", db.Settings.Single().PrimaryDns);

					// The rows are removed with raw SQL. The following query shows that no Server
					// rows are left.
					db.Database.ExecuteSqlCommand("DELETE FROM [Country]; DELETE FROM [City]; DELETE FROM [Server]; DELETE FROM [ServerConfiguration]");
					Assert.Empty(db.Servers.ToList());
				}
			}
			finally
			{
				// Pooled connections can keep the file open, so the pools are cleared before
				// File.Delete.
				System.Data.SQLite.SQLiteConnection.ClearAllPools();
				File.Delete(file);
			}
		}
	}
}
