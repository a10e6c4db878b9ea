namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// VpnConnectionStatus - The states a VPN connection passes through.
	/// </summary>
	public enum VpnConnectionStatus
	{
		Idle = 0,
		Disconnected,
		Connecting,
		InitiatingConnection,
		InitiatingVpn,
		Connected,
		Disconnecting,
		Exception,
		Error
	}
}
