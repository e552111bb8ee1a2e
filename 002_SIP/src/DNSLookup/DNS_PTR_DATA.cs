namespace DNSLookup
{
	/// <summary>
	/// The host name a pointer record resolves to, such as in reverse lookups.
	/// </summary>
	public struct DNS_PTR_DATA
	{
		public string pNameHost;
	}
}
