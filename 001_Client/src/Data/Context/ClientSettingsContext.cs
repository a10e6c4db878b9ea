/*
 * Defines the Entity Framework context for a SQLite database holding Settings rows, using
 * VpnDbConfiguration. When the model is built, it registers an initializer that creates the
 * database from the code model if the database does not yet exist.
 */
using CyviNor.Client.Data.Entity;
using SQLite.CodeFirst;
using System.Data.Entity;

namespace CyviNor.Client.Data.Context
{
    [DbConfigurationType(typeof(ZALNEVEL.Data.Context.VpnDbConfiguration))]
    public class ClientSettingsContext : DbContext
    {

        public DbSet<Settings> Settings { get; set; }

        public ClientSettingsContext()
        {
        }

        public ClientSettingsContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            Database.SetInitializer(new SqliteCreateDatabaseIfNotExists<ClientSettingsContext>(modelBuilder));
        }

    }
}
