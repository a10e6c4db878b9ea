#region Using Directives

using System.ComponentModel;

#endregion

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// VpnConnectionType - The kind of VPN tunnel.
	/// </summary>
	public enum VpnConnectionType
	{
		[Description("OpenVPN")] OpenVpn = 0,
		[Description("PPTP")] PPTP = 1,
		[Description("L2TP")] L2TP = 2,
		[Description("SSTP")] SSTP = 3,
		[Description("IKEv2")] IKEv2 = 4
	}
}
