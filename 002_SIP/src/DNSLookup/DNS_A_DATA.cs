namespace DNSLookup
{
	/// <summary>
	/// The IPv4 address is packed into one 32-bit unsigned value.
	/// </summary>
	public struct DNS_A_DATA
	{
		public uint IpAddress;
	}
}
