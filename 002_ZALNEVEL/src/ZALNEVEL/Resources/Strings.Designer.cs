#region Using Directives

using System.Globalization;
using System.Resources;

#endregion

namespace ZALNEVEL.Resources
{
	/// <summary>
	/// Strings - The framework's localizable messages (Strings.resx, embedded as ZALNEVEL.Resources.Strings.resources).
	/// </summary>
	public class Strings
	{
		private static ResourceManager _resourceManager;

		public static ResourceManager ResourceManager
		{
			get { return _resourceManager ?? (_resourceManager = new ResourceManager("ZALNEVEL.Resources.Strings", typeof(Strings).Assembly)); }
		}

		public static CultureInfo Culture { get; set; }

		public static string API_INVALID_RESPONSE
		{
			get { return ResourceManager.GetString("API_INVALID_RESPONSE", Culture); }
		}

		public static string API_NO_CONTENT
		{
			get { return ResourceManager.GetString("API_NO_CONTENT", Culture); }
		}

		public static string API_TIMEOUT
		{
			get { return ResourceManager.GetString("API_TIMEOUT", Culture); }
		}

		public static string AUTHENTICATION_INVALID_CREDENTIALS
		{
			get { return ResourceManager.GetString("AUTHENTICATION_INVALID_CREDENTIALS", Culture); }
		}

		public static string OPENVPN_AUTHENTICATION_NOT_SENT
		{
			get { return ResourceManager.GetString("OPENVPN_AUTHENTICATION_NOT_SENT", Culture); }
		}

		public static string OPENVPN_CANT_START
		{
			get { return ResourceManager.GetString("OPENVPN_CANT_START", Culture); }
		}

		public static string OPENVPN_ERROR_UNSPECIFIC
		{
			get { return ResourceManager.GetString("OPENVPN_ERROR_UNSPECIFIC", Culture); }
		}

		public static string OPENVPN_NOT_FOUND
		{
			get { return ResourceManager.GetString("OPENVPN_NOT_FOUND", Culture); }
		}

		public static string OPENVPN_RECONNECT_STRING_RECEIVED
		{
			get { return ResourceManager.GetString("OPENVPN_RECONNECT_STRING_RECEIVED", Culture); }
		}

		public static string RAS_CONNECTION_TIMEOUT
		{
			get { return ResourceManager.GetString("RAS_CONNECTION_TIMEOUT", Culture); }
		}
	}
}
