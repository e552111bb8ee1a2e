/*
 * Parses a Digest Proxy-Authorization credential into public fields and writes it back out. The
 * constructor stores recognized keys, then throws if realm, username, nonce, uri or response is
 * missing; the remaining fields are optional and stay null.
 */
namespace SIP
{
	using System;
	public class ProxyAuthorizationDigestHeader:ProxyAuthorizationHeader
	{
		public string username;
		public string realm;
		public string nonce;
		public string uri;
		public string response;
		public string algorithm;
		public string cnonce;
		public string opaque;
		public string qop;
		public string nonceCount;
		public ProxyAuthorizationDigestHeader(string data)
		{
			int idx;
			string auth, val, paramValue;

            type = HeaderType.ProxyAuthorization;
			orig = data;
			auth = data;
			// The remainder comes back through the out argument of Util.NextQuotedOrNot and the
			// loop stops once it is null; items lacking '=' are dropped without logging.
			while (auth != null)
			{
				val = Util.NextQuotedOrNot(auth, out auth);
				idx = val.IndexOf('=');
				if (idx >= 0)
				{
					if (idx + 1 >= val.Length)
					{
						paramValue = "";
					}
					else
					{
						// Only the double quotes around the value are removed, e.g. nonce="abc"
						// gives abc; a key with nothing after '=' gets an empty string.
						paramValue = val.Substring(idx + 1).Trim('"');
					}
#region switch on params
				        // Keys are trimmed and lowercased before matching, and a repeated key
				        // keeps the last value. continue jumps to the next item, so the log line
				        // below runs only for unknown keys.
				        switch (val.Substring(0, idx).Trim().ToLower())
				        {
				            case "username": 
				                username = paramValue;
				                continue;
						
				            case "realm": 
				                realm = paramValue;
				                continue;

				            case "nonce": 
				                nonce = paramValue;
				                continue;

				            case "uri": 
				                uri = paramValue;
				                continue;

				            case "response": 
				                response = paramValue;
				                continue;

				            case "algorithm": 
				                algorithm = paramValue;
				                continue;

				            case "cnonce": 
				                cnonce = paramValue;
				                continue;

				            case "opaque": 
				                opaque = paramValue;
				                continue;

				            case "qop": 
				                qop = paramValue;
				                continue;

				            case "nc": 
				                nonceCount = paramValue;
				                continue;
				        }
#endregion
				        Logger.Debug("Unrecognized proxy-auth value: " + val);
				}
			}
			// The first missing mandatory field throws HeaderException, which propagates out of
			// ProxyAuthorizationHeader.ParseHeader and Header.Parse.
			if (realm == null)
			{
				throw new HeaderException("Missing realm in Proxy-Authenticate");
			}
			if (username == null)
			{
				throw new HeaderException("Missing username");
			}
			if (nonce == null)
			{
				throw new HeaderException("Missing nonce");
			}
			if (uri == null)
			{
				throw new HeaderException("Missing uri");
			}
			if (response == null)
			{
				throw new HeaderException("Missing response");
			}
		}
		public override string ToString()
		{
			string result;
			result = "Proxy-Authorization: Digest";
			result += " username=\"" + username + "\"";
			result += ", realm=\"" + realm + "\"";
			result += ", nonce=\"" + nonce + "\"";
			result += ", uri=\"" + uri + "\"";
			result += ", response=\"" + response + "\"";
			if (algorithm != null)
			{
				result += ", algorithm=\"" + algorithm + "\"";
			}
			if (cnonce != null)
			{
				result += ", cnonce=\"" + cnonce + "\"";
			}
			if (opaque != null)
			{
				result += ", opaque=\"" + opaque + "\"";
			}
			// qop and nc are emitted without quotes; the other values are quoted.
			if (qop != null)
			{
				result += ", qop=" + qop;
			}
			if (nonceCount != null)
			{
				result += ", nc=" + nonceCount;
			}
			return result;
		}
	}
}
