namespace DNSLookup
{
	/// <summary>
	/// dwByteCount gives the payload length, so an empty record has zero.
	/// </summary>
	public struct DNS_NULL_DATA
	{
		public uint dwByteCount;

		public string pData;
	}
}
