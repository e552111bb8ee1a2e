namespace DNSLookup
{
	/// <summary>
	/// A lower wPreference is tried first. wPad fills the struct after the two ushorts.
	/// </summary>
	public struct DNS_MX_DATA
	{
		public string pNameExchange;

		public ushort wPreference;

		public ushort wPad;
	}
}
