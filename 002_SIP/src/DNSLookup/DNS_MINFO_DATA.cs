namespace DNSLookup
{
	/// <summary>
	/// Holds the responsible mailbox and the mailbox that receives errors.
	/// </summary>
	public struct DNS_MINFO_DATA
	{
		public string pNameMailbox;

		public string pNameErrorsMailbox;
	}
}
