/*
 * Reads a WWW-Authenticate value: ParseHeader takes the scheme up to the first space and hands the
 * rest, trimmed, to the Digest header when the scheme is "Digest". Any other scheme yields a
 * header of Unknown auth type, and a value with no space throws HeaderException.
 */
namespace SIP
{
	using System;
	public class WWWAuthenticateHeader:Header
	{
		public enum Type
		{
			Unknown,
			Digest
		}
		public WWWAuthenticateHeader.Type authType;
		public WWWAuthenticateHeader()
		{
		}
		public WWWAuthenticateHeader(string data)
		{
			type = HeaderType.WWWAuthenticate;
			authType = Type.Unknown;
		}
		public static WWWAuthenticateHeader ParseHeader(string data)
		{
			int idx = data.IndexOf(" ");
			if (idx < 0)
			{
				throw new HeaderException("Invalid www-authenticate header");
			}
			switch (data.Substring(0, idx).Trim())
			{
				case "Digest": return new WWWAuthenticateDigestHeader(data.Substring(idx).Trim());
			}
			return new WWWAuthenticateHeader(data);
		}
		public override string ToString()
		{
			return orig;
		}
	}
}
