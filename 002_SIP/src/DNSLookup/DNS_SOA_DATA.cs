namespace DNSLookup
{
	/// <summary>
	/// Refresh, retry, expire and default TTL are all counts of seconds.
	/// </summary>
	public struct DNS_SOA_DATA
	{
		public string pNamePrimaryServer;

		public string pNameAdministrator;

		public uint dwSerialNo;

		public uint dwRefresh;

		public uint dwRetry;

		public uint dwExpire;

		public uint dwDefaultTtl;
	}
}
