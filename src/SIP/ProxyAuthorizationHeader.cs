/*
 * Picks the Proxy-Authorization class from the scheme word before the first space: exactly
 * "Digest" yields ProxyAuthorizationDigestHeader, anything else an opaque header that echoes orig.
 */
namespace SIP
{
	using System;
	public class ProxyAuthorizationHeader:Header
	{
		public enum Type
		{
			Unknown,
			Digest
		}
		public ProxyAuthorizationHeader.Type authType;
		public ProxyAuthorizationHeader()
		{
		}
		public ProxyAuthorizationHeader(string data)
		{
			type = HeaderType.ProxyAuthorization;
			authType = Type.Unknown;
			orig = data;
		}
		public static ProxyAuthorizationHeader ParseHeader(string data)
		{
			int idx = data.IndexOf(" ");
			if (idx < 0)
			{
				throw new HeaderException("Invalid proxy-authorization header");
			}
#region switch on type
            switch (data.Substring(0, idx).Trim())
            {
                case "Digest": return new ProxyAuthorizationDigestHeader(data.Substring(idx).Trim());
            }
#endregion
            // An unknown scheme is logged at NOTICE level, above the debug logging used for
            // Authorization, before falling back.
            Logger.Log(LogLevel.NOTICE, "Don't know how to handle proxy authorization '" + data.Substring(0, idx).Trim() + "'");
			return new ProxyAuthorizationHeader(data);
		}
		public override string ToString()
		{
			return orig;
		}
	}
}
