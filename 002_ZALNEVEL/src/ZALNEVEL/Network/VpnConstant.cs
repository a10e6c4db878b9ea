namespace ZALNEVEL.Network
{
	/// <summary>
	/// Keep ADAPTER_NAME starting "TAP-Win" so the prefix lookup still finds it.
	/// </summary>
	public static class VpnConstant
	{
		/// <summary>
		/// ADAPTER_NAME - The name the TAP adapter gets on install (OpenVpnConfiguration finds a TAP adapter by a name starting "TAP-Win").
		/// </summary>
		public const string ADAPTER_NAME = "TAP-Windows CyviNor";
	}
}
