namespace DNSLookup
{
	/// <summary>
	/// Holds one IPv6 answer. The address is kept as eight 16-bit words.
	/// </summary>
	public struct DNS_AAAA_DATA
	{
		public DNS_IP6_ADDRESS Ip6Address;
	}
}
