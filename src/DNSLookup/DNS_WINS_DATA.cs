/*
 * Holds WINS record data: a mapping flag, two timeouts, a server count and one uint server field.
 */
namespace DNSLookup
{
	public struct DNS_WINS_DATA
	{
		public uint dwMappingFlag;

		public uint dwLookupTimeout;

		public uint dwCacheTimeout;

		public uint cWinsServerCount;

		public uint WinsServers;
	}
}
