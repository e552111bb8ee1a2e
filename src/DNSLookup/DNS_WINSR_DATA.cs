/*
 * Holds WINSR record data: a mapping flag, lookup and cache timeouts, and a result domain name.
 */
namespace DNSLookup
{
	public struct DNS_WINSR_DATA
	{
		public uint dwMappingFlag;

		public uint dwLookupTimeout;

		public uint dwCacheTimeout;

		public string pNameResultDomain;
	}
}
