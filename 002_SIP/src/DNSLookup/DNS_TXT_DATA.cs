namespace DNSLookup
{
	/// <summary>
	/// dwStringCount tells how many strings the record carries. It is zero when there are none.
	/// </summary>
	public struct DNS_TXT_DATA
	{
		public uint dwStringCount;

		public string pStringArray;
	}
}
