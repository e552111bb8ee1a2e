namespace DNSLookup
{
	/// <summary>
	/// AddressType says how the Address string is to be read.
	/// </summary>
	public struct DNS_ATMA_DATA
	{
		public byte AddressType;

		public string Address;
	}
}
