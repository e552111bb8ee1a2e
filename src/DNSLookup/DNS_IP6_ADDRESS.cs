/*
 * Holds an IPv6 address as eight 16-bit words, 128 bits in all.
 */
namespace DNSLookup
{
	public struct DNS_IP6_ADDRESS
	{
		public ushort IP6Word1;

		public ushort IP6Word2;

		public ushort IP6Word3;

		public ushort IP6Word4;

		public ushort IP6Word5;

		public ushort IP6Word6;

		public ushort IP6Word7;

		public ushort IP6Word8;
	}
}
