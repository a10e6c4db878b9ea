namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// IVpnConfiguration - What a VpnClient is created from: an OpenVpnConfiguration or a RasConfiguration, each of which
	/// chooses the connection that VpnClient drives.
	/// </summary>
	public interface IVpnConfiguration
	{
	}
}
