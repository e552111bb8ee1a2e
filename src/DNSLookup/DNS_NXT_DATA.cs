/*
 * Holds a DNS NXT record: the next name and a one-byte type bitmap.
 */
namespace DNSLookup
{
	public struct DNS_NXT_DATA
	{
		public string pNameNext;

		public byte bTypeBitMap;
	}
}
