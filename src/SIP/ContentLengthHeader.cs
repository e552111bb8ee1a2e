namespace SIP
{
	using System;
	/// <summary> ContentLengthHeader parses and holds information contained in the SIP
	/// Content-Length field.
	/// </summary>
	public class ContentLengthHeader:Header
	{
		public int length;
		public ContentLengthHeader(string data)
		{
			type = HeaderType.ContentLength;
			// Non-numeric text is rethrown as HeaderException; a negative number parses and is
			// kept.
			try
			{
				length = System.Int32.Parse(data);
			}
			catch (System.FormatException)
			{
				throw new HeaderException("Invalid Content-Length header");
			}
		}
		public override string ToString()
		{
			return "Content-Length: " + length;
		}
	}
}
