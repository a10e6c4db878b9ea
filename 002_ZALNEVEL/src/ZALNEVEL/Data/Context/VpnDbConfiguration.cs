#region Using Directives

using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

#endregion

namespace ZALNEVEL.Data.Context
{
	/// <summary>
	/// VpnDbConfiguration - Registers SQLite with Entity Framework in code (EF finds it beside VpnContext), so that a
	/// context opens a SQLite file: from a connection string ("Data Source=file"), or, given a name, the file
	/// "|DataDirectory|name.sqlite". Another assembly's context uses it through [DbConfigurationType(typeof(VpnDbConfiguration))].
	/// </summary>
	public class VpnDbConfiguration : DbConfiguration
	{
		public VpnDbConfiguration()
		{
			SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
			SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
			SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
			SetDefaultConnectionFactory(new SqliteConnectionFactory());
			SetProviderFactoryResolver(new SqliteProviderFactoryResolver());
		}

		/// <summary>
		/// The netstandard build of System.Data.SQLite names no factory for its connections; EF asks for one.
		/// </summary>
		private class SqliteProviderFactoryResolver : IDbProviderFactoryResolver
		{
			public DbProviderFactory ResolveProviderFactory(DbConnection connection)
			{
				return connection is SQLiteConnection ? SQLiteFactory.Instance : DbProviderFactories.GetFactory(connection);
			}
		}

		private class SqliteConnectionFactory : IDbConnectionFactory
		{
			public DbConnection CreateConnection(string nameOrConnectionString)
			{
				var connectionString = nameOrConnectionString.Contains("=") ? nameOrConnectionString : "Data Source=|DataDirectory|" + nameOrConnectionString + ".sqlite";
				return new SQLiteConnection(connectionString);
			}
		}
	}
}
