/*
 * Parses the parameters of a Digest Proxy-Authenticate challenge into public fields and writes
 * them back out. Only realm is required; every other field stays null when absent and is then left
 * out of ToString.
 */
namespace SIP
{
	using System;
	public class ProxyAuthenticateDigestHeader:ProxyAuthenticateHeader
	{
		public string realm;
		public string domain;
		public string uri;
		public string nonce;
		public string opaque;
		public string stale;
		public string algorithm;
		public string qop;
		public ProxyAuthenticateDigestHeader(string data)
		{
            int idx;
			string auth, val, paramValue;

            type = HeaderType.ProxyAuthenticate;
			authType = Type.Digest;
			orig = data;
			auth = data;
			// Each item is split at its first '=', quotes around the value are stripped and keys
			// are matched lowercased; items without '=' are ignored. Matched keys continue the
			// loop, so only unknown keys reach the debug log.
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
						paramValue = val.Substring(idx + 1).Trim('"');
					}
#region switch on value
					switch (val.Substring(0, idx).Trim().ToLower())
					{
						case "realm": 
							realm = paramValue;
							continue;
						
						case "domain": 
							domain = paramValue;
							continue;

						case "uri": 
							uri = paramValue;
							continue;

						case "nonce": 
							nonce = paramValue;
							continue;

						case "opaque": 
							opaque = paramValue;
							continue;

						case "stale": 
							stale = paramValue;
							continue;

						case "algorithm": 
							algorithm = paramValue;
							continue;

						case "qop": 
							qop = paramValue;
							continue;
					}
#endregion
					Logger.Debug("Unrecognized proxy-auth value: " + val);
				}
			}
			if (realm == null)
			{
				throw new HeaderException("Missing realm in Proxy-Authenticate");
			}
		}
		public override string ToString()
		{
			string res;
			res = "Proxy-Authenticate: Digest ";
			// realm is written with no leading ", ", so it has to come first; the constructor
			// rejects headers without it.
			if (realm != null)
			{
				res += "realm=\"" + realm + "\"";
			}
			if (domain != null)
			{
				res += ", domain=\"" + domain + "\"";
			}
			if (uri != null)
			{
				res += ", uri=\"" + uri + "\"";
			}
			if (nonce != null)
			{
				res += ", nonce=\"" + nonce + "\"";
			}
			if (opaque != null)
			{
				res += ", opaque=\"" + opaque + "\"";
			}
			// stale and algorithm go out unquoted, while qop is quoted.
			if (stale != null)
			{
				res += ", stale=" + stale;
			}
			if (algorithm != null)
			{
				res += ", algorithm=" + algorithm;
			}
			if (qop != null)
			{
				res += ", qop=\"" + qop + "\"";
			}
			return res;
		}
	}
}
