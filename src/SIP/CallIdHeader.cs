namespace SIP
{
	/// <summary> CallIdHeader parses and holds information contained in the SIP
	/// Call-Id header
	/// </summary>
	public class CallIdHeader:Header
	{
		public string callId;
		public CallIdHeader(string data)
		{
			type = HeaderType.CallId;
			// Stored verbatim; no trimming or validation happens here.
			callId = data;
		}
		public override string ToString()
		{
			return "Call-ID: " + callId;
		}
	}
}
