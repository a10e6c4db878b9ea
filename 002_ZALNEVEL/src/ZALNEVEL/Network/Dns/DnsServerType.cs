namespace ZALNEVEL.Network.Dns
{
	/// <summary>
	/// DnsServerType - Which DNS servers the tunnel uses: the provider's or the user's own (third-party).
	/// </summary>
	public enum DnsServerType
	{
		CyviNorDns = 0,
		ThirdPartyDns = 1
	}
}
