/*
 * Builds a Digest WWW-Authenticate header by parsing the parameters with
 * ProxyAuthenticateDigestHeader and copying its fields. It then sets the header type, the Digest
 * auth type and orig. ParseHeader passes only the text after the scheme name, so orig, which
 * ToString returns, lacks "Digest".
 */
namespace SIP
{
	using System;
	public class WWWAuthenticateDigestHeader:WWWAuthenticateHeader
	{
		public string realm;
		public string domain;
		public string uri;
		public string nonce;
		public string opaque;
		public string stale;
		public string algorithm;
		public string qop;
		public WWWAuthenticateDigestHeader(string data)
		{
			// The challenge reads as a Proxy-Authenticate one does
			ProxyAuthenticateDigestHeader digest = new ProxyAuthenticateDigestHeader(data);
			type = HeaderType.WWWAuthenticate;
			authType = Type.Digest;
			orig = data;
			realm = digest.realm;
			domain = digest.domain;
			uri = digest.uri;
			nonce = digest.nonce;
			opaque = digest.opaque;
			stale = digest.stale;
			algorithm = digest.algorithm;
			qop = digest.qop;
		}
	}
}
