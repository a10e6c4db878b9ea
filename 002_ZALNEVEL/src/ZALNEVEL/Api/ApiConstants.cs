namespace ZALNEVEL.Api
{
	/// <summary>
	/// ApiConstants - The argument names of the API calls' request dictionaries.
	/// </summary>
	public static class ApiConstants
	{
		public const string ARGUMENT_USERNAME = "username";
		public const string ARGUMENT_PASSWORD = "password";
		public const string ARGUMENT_NEW_PASSWORD = "newPassword";
		public const string ARGUMENT_KEY = "key";
		public const string ARGUMENT_CLIENT_VERSION = "clientVersion";
		public const string ARGUMENT_CLIENT_OS = "clientOs";
		public const string ARGUMENT_ACCESS_TOKEN = "accessToken";
		public const string ARGUMENT_REFRESH_TOKEN = "refreshToken";
	}
}
