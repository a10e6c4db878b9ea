#region Using Directives

using System.Configuration;

#endregion

namespace ZALNEVEL.Api
{
	/// <summary>
	/// ApiSettings - The base URL of each account service: the program's appSettings key of the same name, else the service's own address.
	/// </summary>
	public static class ApiSettings
	{
		public static string CyviNorVpnApiBaseUrl { get; set; } = ConfigurationManager.AppSettings[nameof(CyviNorVpnApiBaseUrl)] ?? "https://my.cyvinor.com/";

		public static string LorleLioApiBaseUrl { get; set; } = ConfigurationManager.AppSettings[nameof(LorleLioApiBaseUrl)] ?? "https://www.vpnservice.example";
	}
}
