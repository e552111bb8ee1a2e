namespace DNSLookup
{
	/// <summary>
	/// A lower wPriority wins. wWeight only splits the choice among equal priorities.
	/// </summary>
	public struct DNS_SRV_DATA
	{
		public string pNameNext;

		public ushort wPriority;

		public ushort wWeight;

		public ushort wPort;

		public ushort Pad;
	}
}
