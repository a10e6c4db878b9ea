#region Using Directives

using System.Data.Entity;
using SQLite.CodeFirst;

#endregion

namespace ZALNEVEL.Data.Context
{
	/// <summary>
	/// Vpn_SqliteCreateDatabaseIfNotExists - Creates the VpnContext tables in a SQLite file that has none.
	/// </summary>
	public class Vpn_SqliteCreateDatabaseIfNotExists : SqliteCreateDatabaseIfNotExists<VpnContext>
	{
		/// <summary>
		/// The model builder must describe VpnContext, since the base builds the tables from it.
		/// </summary>
		public Vpn_SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder) : base(modelBuilder)
		{
		}
	}
}
