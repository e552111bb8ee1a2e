/*
 * Holds a DNS SIG record: signer name, covered type, algorithm, label count, original TTL,
 * expiration, signing time, key tag, padding and a one-byte signature.
 */
namespace DNSLookup
{
	public struct DNS_SIG_DATA
	{
		public string pNameSigner;

		public ushort wTypeCovered;

		public byte chAlgorithm;

		public byte chLabelCount;

		public uint dwOriginalTtl;

		public uint dwExpiration;

		public uint dwTimeSigned;

		public ushort wKeyTag;

		public ushort Pad;

		public byte Signature;
	}
}
