namespace ZALNEVEL.Api
{
	/// <summary>
	/// ApiProviderType - The account services an ApiClient can talk to (see ApiProviderFactory).
	/// </summary>
	public enum ApiProviderType
	{
		LorleLio,
		CyviNorVpn
	}
}
