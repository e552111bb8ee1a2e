namespace DNSLookup
{
	/// <summary>
	/// dnsType is a DNSTypes code that picks which DNS_*_DATA struct is boxed in dnsData.
	/// </summary>
	public struct DNS_WRAPPER
	{
		public ushort dnsType;

		public object dnsData;
	}
}
