/*
 * Picks the Proxy-Authenticate class from the scheme word before the first space: exactly "Digest"
 * yields ProxyAuthenticateDigestHeader with the remainder trimmed, anything else an opaque header
 * that echoes orig. No space throws HeaderException.
 */
namespace SIP
{
	using System;
	public class ProxyAuthenticateHeader:Header
	{
		public enum Type
		{
			Unknown,
			Digest
		}
		public ProxyAuthenticateHeader.Type authType;
		public ProxyAuthenticateHeader()
		{
		}
		public ProxyAuthenticateHeader(string data)
		{
			type = HeaderType.ProxyAuthenticate;
			authType = Type.Unknown;
			orig = data;
		}
		public static ProxyAuthenticateHeader ParseHeader(string data)
		{
			int idx = data.IndexOf(" ");
			if (idx < 0)
			{
				throw new HeaderException("Invalid proxy-authenticate header");
			}
            #region switch on type
            switch (data.Substring(0, idx).Trim())
            {
                case "Digest": return new ProxyAuthenticateDigestHeader(data.Substring(idx).Trim());
            }
            #endregion
			// Unlike the authorization parsers, an unknown scheme is not logged here.
			return new ProxyAuthenticateHeader(data);
		}
		public override string ToString()
		{
			return orig;
		}
	}
}
