namespace SIP
{
	using System;
	/// <summary> Implementation of the SIP header base class. The header base class
	/// translates a header in string format into one of
	/// the appropriate header classes. Any derived class must
	/// implement the ToString() method to return the appropriate
	/// string format for the header.
	/// </summary>
	public abstract class Header
	{
		/// <summary> A light weight enumeration of all the types of
		/// headers in the SIP protocol.
		/// </summary>
		public enum HeaderType
		{
			Unknown = 0,
			Accept = 1,
			AcceptEncoding = 2,
			AcceptLanguage = 3,
			AlertInfo = 4,
			Allow = 5,
			AuthenticationInfo = 6,
			Authorization = 7,
			CallId = 8,
			CallInfo = 9,
			Contact = 10,
			ContentDisposition = 11,
			ContentEncoding = 12,
			ContentLanguage = 13,
			ContentLength = 14,
			ContentType = 15,
			CSeq = 16,
			Date = 17,
			ErrorInfo = 18,
			Expires = 19,
			From = 20,
			InReplyTo = 21,
			MaxForwards = 22,
			MinExpires = 23,
			MimeVersion = 24,
			Organization = 25,
			Priority = 26,
			ProxyAuthenticate = 27,
			ProxyAuthorization = 28,
			ProxyRequire = 29,
			RecordRoute = 30,
			ReplyTo = 31,
			Require = 32,
			RetryAfter = 33,
			Route = 34,
			Server = 35,
			Subject = 36,
			Supported = 37,
			Timestamp = 38,
			To = 39,
			Unsupported = 40,
			UserAgent = 41,
			Via = 42,
			Warning = 43,
			WWWAuthenticate = 44,
		}
		
		public HeaderType type;
		public string orig;
		
		/// <summary> Parse a string into the corresponding header object.
		/// If the header type is unknown then return a UnknownHeader object.
		/// </summary>
		/// <param name="header">The raw header string, single header only,
		/// no \r\n's
		/// </param>
		/// <returns>A SIP.Header object
		/// </returns>
		public static Header Parse(string header)
		{        
			// Kill any accidental newlines
			header = header.Replace("\r\n", "");
			// Split the header name from the value
			int idx = header.IndexOf(':');
			if (idx == - 1)
			{
				throw new HeaderException("Invalid header value: " + header);
			}
        
			String name = header.Substring(0, idx).ToLower().Trim(' ');
			// Kill any whitespace separating the header from it's name
			String value = header.Substring(idx + 1).Trim();
        
			Header h;
			switch (name)
			{
				
				case "accept": 
					h = new AcceptHeader(value);
					break;

				case "call-id": 
				case "i": 
					h = new CallIdHeader(value);
					break;

				case "content-length":
				case "l": 
					h = new ContentLengthHeader(value);
					break;

				case "contact":
				case "m": 
					h = new ContactHeader(value);
					break;

				case "content-type":
				case "c": 
					h = new ContentTypeHeader(value);
					break;

				case "cseq": 
					h = new CSeqHeader(value);
					break;

				case "from":
				case "f":
					h = new FromHeader(value);
					break;

				case "subject":
				case "s": 
					h = new SubjectHeader(value);
					break;

				case "to":
				case "t": 
					h = new ToHeader(value);
					break;

				case "max-forwards": 
					h = new MaxForwardsHeader(value);
					break;

				case "user-agent":
					h = new UserAgentHeader(value);
					break;

				case "via":
				case "v":
					h = new ViaHeader(value);
					break;

				case "allow":
					h = new AllowHeader(value);
					break;

				case "proxy-authenticate": 
					h = ProxyAuthenticateHeader.ParseHeader(value);
					break;

				case "proxy-authorization": 
					h = ProxyAuthorizationHeader.ParseHeader(value);
					break;

				case "www-authenticate": 
					h = WWWAuthenticateHeader.ParseHeader(value);
					break;

				case "authorization": 
					h = AuthorizationHeader.ParseHeader(value);
					break;

				case "warning": 
					h = new WarningHeader(value);
					break;

				case "route": 
					h = new RouteHeader(value);
					break;

				case "record-route": 
					h = new RecordRouteHeader(value);
					break;

				case "server": 
					h = new ServerHeader(value);
					break;

				case "require": 
					h = new RequireHeader(value);
					break;

				case "unsupported": 
					h = new UnsupportedHeader(value);
					break;

				case "supported":
				case "k":
					h = new SupportedHeader(value);
					break;

				case "timestamp": 
					h = new TimestampHeader(value);
					break;

				default: 
					h = new UnknownHeader(name);
					break;
				
			}
			h.orig = header;
			return h;
		}
		protected Header()
		{
		}
	}
}
