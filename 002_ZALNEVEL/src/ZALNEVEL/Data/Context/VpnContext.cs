#region Using Directives

using System.Data.Entity;
using System.Linq;
using ZALNEVEL.Data.Entity;

#endregion

namespace ZALNEVEL.Data.Context
{
	/// <summary>
	/// VpnContext - This is the main database context for LorleLio.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class VpnContext : DbContext
	{
		/// <summary>
		/// Default VpnContext Constructor
		/// </summary>
		public VpnContext()
		{

		}

		/// <summary>
		/// VPN Context Constructor
		/// </summary>
		/// <param name="nameOrConnectionString">The connection string that should be used to construct the database context.</param>
		public VpnContext(string nameOrConnectionString)
			: base(nameOrConnectionString)
		{

		}

		/// <summary>
		/// Country - This is the country entity that represents all available VPN server countries.
		/// </summary>
		public DbSet<Country> Countries { get; set; }

		/// <summary>
		/// City - This is the city entity that represents all available VPN server cities.
		/// </summary>
		public DbSet<City> Cities { get; set; }

		/// <summary>
		/// Server - This is the server entity that represents all available VPN servers under countries and cities.
		/// </summary>
		public DbSet<Server> Servers { get; set; }

		/// <summary>
		/// ServerConfiguration - This is the server configuration entity that represents all available VPN server protocol and port configurations.
		/// </summary>
		public DbSet<ServerConfiguration> ServerConfigurations { get; set; }

		/// <summary>
		/// SpeedTest - This is the speedtest entity that represents all available VPN servers that are included in the VPN speed test feature.
		/// </summary>
		public DbSet<SpeedTest> SpeedTests { get; set; }

		/// <summary>
		/// User - This is the user entity that hold account information.
		/// </summary>
		public DbSet<User> Users { get; set; }

		/// <summary>
		/// Settings - This is the settings entity that represents all settings configured by the user.
		/// </summary>
		public DbSet<Settings> Settings { get; set; }

		/// <summary>
		/// OnModelCreating - This method is called when the model for a derived context has been initialized, 
		/// but before the model has been locked down and used to initialize the context. The default 
		/// implementation of this method takes the OnModelCreating method from Code First while using the 
		/// SqliteCodeFirstPluginDatabaseInitialization object to generate the database(if it's necessary) for our context object.
		/// </summary>
		/// <param name="modelBuilder">The builder that defines the model for the context being created.</param>
		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			// The initializer needs this modelBuilder, which is only available here. EF6 builds
			// the model once per context type, so this runs once rather than on every new context.
			Database.SetInitializer(new Vpn_SqliteCreateDatabaseIfNotExists(modelBuilder));

			// CountryCode alone is the key, so two countries can never share a code.
			modelBuilder.Entity<Country>().HasKey(e => new { e.CountryCode });
			// This only declares the collection side; the foreign key and required end are set on
			// City below.
			modelBuilder.Entity<Country>().HasMany(e => e.Cities);

            // Cities are keyed by prefix within a country, so the same prefix may exist in
            // different countries.
            modelBuilder.Entity<City>().HasKey(e => new { e.Prefix, e.CountryCountryCode });
            // A required relationship gets cascade delete by EF6 convention, so deleting a country
            // removes its cities.
            modelBuilder.Entity<City>().HasRequired(e => e.Country).WithMany(e => e.Cities).HasForeignKey(e => new { e.CountryCountryCode });

			modelBuilder.Entity<Server>().HasKey(e => new { e.Name, e.IPAddress });
			// Foreign key properties must be listed in the same order as City's key (Prefix, then
			// CountryCountryCode); swapping them would map the prefix to the country code.
			modelBuilder.Entity<Server>().HasRequired(e => e.City).WithMany(e => e.Servers).HasForeignKey(e => new { e.CityPrefix, e.CityCountryCountryCode });

			// ServerConfigurationId is unique only within a server, since the key also includes
			// the server name and IP address.
			modelBuilder.Entity<ServerConfiguration>().HasKey(e => new { e.ServerConfigurationId, e.ServerName, e.ServerIPAddress });
			// The foreign key order must match Server's key order: Name, then IPAddress.
			modelBuilder.Entity<ServerConfiguration>().HasRequired(e => e.Server).WithMany(e => e.ServerConfigurations).HasForeignKey(e => new { e.ServerName, e.ServerIPAddress });
		}
	}
}
