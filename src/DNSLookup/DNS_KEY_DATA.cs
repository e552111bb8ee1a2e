/*
 * Holds a DNS KEY record's flags, protocol and algorithm, with the key in one byte field.
 */
namespace DNSLookup
{
	public struct DNS_KEY_DATA
	{
		public ushort wFlags;

		public byte chProtocol;

		public byte chAlgorithm;

		public byte Key;
	}
}
