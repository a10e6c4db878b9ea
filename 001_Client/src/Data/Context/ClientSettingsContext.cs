using CyviNor.Client.Data.Entity;
using SQLite.CodeFirst;
using System.Data.Entity;
using System.Runtime.CompilerServices;

namespace CyviNor.Client.Data.Context
{
    [DbConfigurationType(typeof(ZALNEVEL.Data.Context.VpnDbConfiguration))]
    public class ClientSettingsContext : DbContext
    {

        public DbSet<Settings> Settings { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientSettingsContext()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClientSettingsContext(string nameOrConnectionString) : base(nameOrConnectionString)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            Database.SetInitializer(new SqliteCreateDatabaseIfNotExists<ClientSettingsContext>(modelBuilder));
        }

    }
}
