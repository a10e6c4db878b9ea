#region Using Directives

using System.ComponentModel;

#endregion

namespace ZALNEVEL.Vpn
{
	/// <summary>
	/// VpnProtocolType - The transport protocol of an OpenVPN tunnel, as the "proto" line names it.
	/// </summary>
	public enum VpnProtocolType
	{
		[Description("udp")] UDP = 0,
		[Description("tcp")] TCP = 1
	}
}
