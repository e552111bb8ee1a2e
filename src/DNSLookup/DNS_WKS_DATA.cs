/*
 * Holds WKS record data: an IPv4 address as a uint, a protocol char and a one-byte bitmask.
 */
namespace DNSLookup
{
	public struct DNS_WKS_DATA
	{
		public uint IpAddress;

		public char chProtocol;

		public byte BitMask;
	}
}
