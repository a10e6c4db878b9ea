namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// IVpnConfiguration - What a VpnClient needs to know to create its connection.
	/// </summary>
	public interface IVpnConfiguration
	{
		VpnConnectionType ConnectionType { get; }

		VpnProtocolType Protocol { get; }
	}
}
