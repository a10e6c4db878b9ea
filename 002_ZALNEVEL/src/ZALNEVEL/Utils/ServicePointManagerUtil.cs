namespace ZALNEVEL.Utils
{
	public static class ServicePointManagerUtil
	{
		/// <summary>
		/// SecurityProtocolConstant - The identity the client's single-instance check is made under.
		/// </summary>
		public const string SecurityProtocolConstant = "CyviNor";
	}
}
