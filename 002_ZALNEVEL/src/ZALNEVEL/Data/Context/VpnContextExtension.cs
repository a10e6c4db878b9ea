namespace ZALNEVEL.Data.Context
{
	/// <summary>
	/// VpnContextExtension - Include paths that load a country with its cities, servers and server configurations.
	/// </summary>
	public static class VpnContextExtension
	{
		public const string CityInclude = "Cities";

		public const string ServerInclude = "Cities.Servers";

		public const string ServerConfigurationInclude = "Cities.Servers.ServerConfigurations";
	}
}
