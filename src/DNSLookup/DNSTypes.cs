/*
 * Holds DNS resource record type codes and query option flags as constants, named after the
 * Windows DNS API. The ushort values identify record types in queries and answers. The uint values
 * are bit flags meant to be combined with OR: for example, USE_TCP_ONLY 2 combined with
 * BYPASS_CACHE 8 gives 10.
 */
namespace DNSLookup
{
	public struct DNSTypes
	{
		public const ushort DNS_TYPE_A = 1;

		public const ushort DNS_TYPE_NS = 2;

		public const ushort DNS_TYPE_MD = 3;

		public const ushort DNS_TYPE_MF = 4;

		public const ushort DNS_TYPE_CNAME = 5;

		public const ushort DNS_TYPE_SOA = 6;

		public const ushort DNS_TYPE_MB = 7;

		public const ushort DNS_TYPE_MG = 8;

		public const ushort DNS_TYPE_MR = 9;

		public const ushort DNS_TYPE_NULL = 10;

		public const ushort DNS_TYPE_WKS = 11;

		public const ushort DNS_TYPE_PTR = 12;

		public const ushort DNS_TYPE_HINFO = 13;

		public const ushort DNS_TYPE_MINFO = 14;

		public const ushort DNS_TYPE_MX = 15;

		public const ushort DNS_TYPE_TEXT = 16;

		public const ushort DNS_TYPE_RP = 17;

		public const ushort DNS_TYPE_AFSDB = 18;

		public const ushort DNS_TYPE_X25 = 19;

		public const ushort DNS_TYPE_ISDN = 20;

		public const ushort DNS_TYPE_RT = 21;

		public const ushort DNS_TYPE_NSAP = 22;

		public const ushort DNS_TYPE_NSAPPTR = 23;

		public const ushort DNS_TYPE_SIG = 24;

		public const ushort DNS_TYPE_KEY = 25;

		public const ushort DNS_TYPE_PX = 26;

		public const ushort DNS_TYPE_GPOS = 27;

		public const ushort DNS_TYPE_AAAA = 28;

		public const ushort DNS_TYPE_LOC = 29;

		public const ushort DNS_TYPE_NXT = 30;

		/// <summary>
		/// The numbering skips 31 and 32, so SRV is 33.
		/// </summary>
		public const ushort DNS_TYPE_SRV = 33;

		public const ushort DNS_TYPE_ATMA = 34;

		public const ushort DNS_TYPE_NAPTR = 35;

		public const ushort DNS_TYPE_TKEY = 249;

		public const ushort DNS_TYPE_TSIG = 250;

		public const ushort DNS_TYPE_IXFR = 251;

		public const ushort DNS_TYPE_AXFR = 252;

		public const ushort DNS_TYPE_MAILB = 253;

		public const ushort DNS_TYPE_MAILA = 254;

		/// <summary>
		/// ALL and ANY share 255, so one switch cannot carry both as separate case labels.
		/// </summary>
		public const ushort DNS_TYPE_ALL = 255;

		public const ushort DNS_TYPE_ANY = 255;

		/// <summary>
		/// The WINS types sit near the top of the ushort range; 65281 is 0xFF01.
		/// </summary>
		public const ushort DNS_TYPE_WINS = 65281;

		public const ushort DNS_TYPE_WINSR = 65282;

		/// <summary>
		/// NBSTAT shares 65282 with WINSR, so the two cannot be told apart by value.
		/// </summary>
		public const ushort DNS_TYPE_NBSTAT = 65282;

		/// <summary>
		/// STANDARD is 0, meaning no option bits are set; each flag after it is a single
		/// power-of-two bit.
		/// </summary>
		public const uint DNS_QUERY_STANDARD = 0U;

		public const uint DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 1U;

		public const uint DNS_QUERY_USE_TCP_ONLY = 2U;

		public const uint DNS_QUERY_NO_RECURSION = 4U;

		public const uint DNS_QUERY_BYPASS_CACHE = 8U;

		public const uint DNS_QUERY_CACHE_ONLY = 16U;

		public const uint DNS_QUERY_SOCKET_KEEPALIVE = 256U;

		public const uint DNS_QUERY_TREAT_AS_FQDN = 4096U;

		public const uint DNS_QUERY_ALLOW_EMPTY_AUTH_RESP = 65536U;

		public const uint DNS_QUERY_DONT_RESET_TTL_VALUES = 1048576U;

		/// <summary>
		/// RESERVED covers the whole top byte, 0xFF000000, which is bits 24 to 31.
		/// </summary>
		public const uint DNS_QUERY_RESERVED = 4278190080U;
	}
}
