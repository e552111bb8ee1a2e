/*
 * Picks the Authorization header class from the scheme word: "Digest" goes to
 * AuthorizationDigestHeader, any other scheme is kept as an opaque AuthorizationHeader whose
 * ToString echoes its stored text.
 */
namespace SIP
{
	using System;
	public class AuthorizationHeader:Header
	{
		public enum Type
		{
			Unknown,
			Digest
		}
		public AuthorizationHeader.Type authType;
		public AuthorizationHeader()
		{
		}
		public AuthorizationHeader(string data)
		{
			type = HeaderType.Authorization;
			authType = Type.Unknown;
			orig = data;
		}
		public static AuthorizationHeader ParseHeader(string data)
		{
			// The scheme ends at the first space, e.g. "Digest username=..." gives idx 6; the
			// match below is case-sensitive.
			int idx = data.IndexOf(" ");
			if (idx < 0)
			{
				throw new HeaderException("Invalid authorization header");
			}
#region switch on type
            switch (data.Substring(0, idx).Trim())
            {
                case "Digest": return new AuthorizationDigestHeader(data.Substring(idx).Trim());
            }
#endregion
            Logger.Debug("Can not handle: " + data.Substring(0, idx).Trim());
			return new AuthorizationHeader(data);
		}
		public override string ToString()
		{
			return orig;
		}
	}
}
