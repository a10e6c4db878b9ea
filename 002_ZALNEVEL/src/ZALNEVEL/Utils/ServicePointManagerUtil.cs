namespace ZALNEVEL.Utils
{
	/// <summary>
	/// Every copy of the client must share this value for the check to hold.
	/// </summary>
	public static class ServicePointManagerUtil
	{
		/// <summary>
		/// SingleInstanceUniqueName - The identity the client's single-instance check is made under.
		/// </summary>
		public const string SingleInstanceUniqueName = "CyviNor";
	}
}
