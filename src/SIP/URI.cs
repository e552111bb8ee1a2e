/*
 * Holds a SIP-style URI as separate parts (scheme, user, password, host, port, parameters and
 * header text) and converts between that form and a string. Parse walks the string once with a
 * character state machine, recording inclusive start and end indices for each part. A final switch
 * then checks the end state, fills the fields and validates the host and port. ToString joins the
 * parts back in the same order with ':', '@', ';', '=' and '?'. Equals and the parameter lookups
 * compare parameter names without regard to case and take the first match when a name repeats.
 */
using System;
using System.Collections;

namespace SIP
{
	public class URI
	{
		/// <summary>
		/// One URI parameter; a null Value stands for a bare name such as ";lr", which is printed
		/// without '='.
		/// </summary>
		public class Param 
		{
			private string name;
			private string val;

			public string Name { get { return name; } set { name = value; } }
			public string Value { get { return val; } set { val = value; } }

			public Param(string name, string val)
			{
				this.name = name;
				this.val = val;
			}

			public Param(string name) : this(name, null) 
			{
			}
		}

		private string type;
		private string user;
		private string password;
		private string host;
		private string header;
		/// <summary>
		/// -1 means no port: ToString then omits it, and Parse leaves it at -1 when the string has
		/// none.
		/// </summary>
		private int port;
		/// <summary>
		/// Param objects in string order; duplicates are kept, but the lookups only ever see the
		/// first one.
		/// </summary>
		private ArrayList parameters;
		
		public URI()
		{
			type = null;
			user = null;
			password = null;
			host = null;
			header = null;
			port = -1;
			parameters = new ArrayList();
		}

		public string User	{ get { return user; }		set { user = value; } }
		public string Password	{ get { return password; }	set { password = value; } }
		public string Host	{ get { return host; }		set { host = value; } }
		public int Port		{ get { return port; }		set { port = value; } }
		public string Header	{ get { return header; }		set { header = value; } }
		public ArrayList Parameters	{ get { return parameters; }		set { parameters = value; } }
		public int ParameterCount {
			get { return parameters.Count; }
		}

		public void AddParameter(string name, string val) {
			parameters.Add(new Param(name, val));
		}

		/// <summary>
		/// Matches names case-insensitively and returns the first hit, so with ";ttl=1;TTL=2"
		/// asking for "ttl" yields the Param whose value is 1.
		/// </summary>
		public bool FindParameter(string name, out Param param) {
			foreach (Param p in parameters)
				if (p.Name.ToLower().Equals(name.ToLower())) {
					param = p;
					return true;
				}

			param = null;
			return false;
		}

		public bool HasParameter(string name) {
			foreach (Param p in parameters)
				if (p.Name.ToLower().Equals(name.ToLower()))
					return true;
			
			return false;
		}

		/// <summary>
		/// Type, user and password must match exactly (two nulls count as a match), the host must
		/// match ignoring case, and the ports must be equal, -1 included. The header text is not
		/// compared.
		/// </summary>
		public bool Equals(URI uri) {
			if ((uri.type != null && type == null) || (uri.type == null && type != null) || uri.type != null && type != null && !uri.type.Equals(type))
				return false;

			if ((uri.user != null && user == null) || (uri.user == null && user != null) || uri.user != null && user != null && !uri.user.Equals(user))
				return false;

			if ((uri.password != null && password == null) || (uri.password == null && password != null) || uri.password != null && password != null && !uri.password.Equals(password))
				return false;

			if ((uri.host != null && host == null) || (uri.host == null && host != null) || (uri.host != null && host != null && !uri.host.ToLower().Equals(host.ToLower())))
				return false;

			if (uri.port != port)
				return false;

			// These four parameters must be absent from both sides, or present in both with values
			// that are equal ignoring case.
			if (!CompareParameter("user", uri) || !CompareParameter("ttl", uri) || !CompareParameter("method", uri) || !CompareParameter("maddr", uri))
				return false;

			URI.Param param;

			// Any other parameter is compared only when both sides have it, so ";transport=udp" on
			// one side alone does not make the URIs unequal.
			foreach (URI.Param p in parameters) {
				if (uri.FindParameter(p.Name, out param)) {
					if (!CompareParameter(p.Name, uri))
						return false;
				}
			}

			return true;
		}
	
		/// <summary>
		/// Looks up name on both sides: missing on both is a match and missing on one is not.
		/// Values match when both are null or equal ignoring case, so "A" against "a" matches and
		/// null against "a" does not.
		/// </summary>
		private bool CompareParameter(string name, URI uri) {
			URI.Param param1, param2;
			
			if (FindParameter(name, out param1)) {
				if (!uri.FindParameter(name, out param2) || (param1.Value == null && param2.Value != null) || (param1.Value != null && param2.Value == null) || (param1.Value != null && param2.Value != null && !param1.Value.ToLower().Equals(param2.Value.ToLower())))
					return false;
			}
			else
				if (uri.FindParameter(name, out param2))
					return false;

			return true;
		}

		/// <summary>
		/// Builds scheme:user:password@host:port;name=value?header and skips each absent part; '@'
		/// appears only when there is both a user and a host, and the password only with a user.
		/// Type "sip", user "u", host "h", port 5060 and a bare "lr" give "sip:u@h:5060;lr".
		/// </summary>
		public override string ToString() {
			string str = "";
			
			if (type != null)
				str += type + ":";

			if (user != null) {
				str += user;

				if (password != null)
					str += ":" + password;
			}

			if (host != null) {
				if (user != null)
					str += "@";

				str += host;

				if (port != -1)
					str += ":" + port;
			}

			foreach (Param param in parameters) {
				str += ";" + param.Name;
				
				if (param.Value != null)
					str += "=" + param.Value;
			}

			if (header != null)
				str += "?" + header;

			return str;
		}

		/// <summary>
		/// Throws URIException for any character not allowed in the current state. It also throws
		/// when the string ends anywhere but inside a user, password, host, port, parameter or
		/// header part, or just after an IPv6 reference; an empty string ends in TYPE_START and so
		/// throws.
		/// </summary>
		public static URI Parse(string s) 
		{
			ParseState state = ParseState.TYPE_START;
			URI uri = new URI();

			// Start and end index pairs for type, user, password, host, port, parameter name,
			// parameter value and header; both ends are inclusive and -1 while unset, and each
			// part is s.Substring(start, end - start + 1).
			int ts = -1, te = -1;
			int us = -1, ue = -1;
			int ps = -1, pe = -1;
			int hs = -1, he = -1;
			int ports = -1, porte = -1;
			int pns = -1, pne = -1;
			int pvs = -1, pve = -1;
			int hds = -1, hde = -1;
			int i = 0;

			for (i = 0; i < s.Length; i++) {
				switch (state) 
				{
					case ParseState.TYPE_START:
						if (Parsing.IsAlphaNum(s[i])) {
							ts = i;
							state = ParseState.TYPE;
						}
						else
							throw new URIException("Invalid type");

						break;

					case ParseState.TYPE:
						// The user part is expected whenever an '@' appears anywhere in the
						// string, parameters and header included; otherwise the host starts right
						// after the colon.
						if (s[i] == ':') {
							te = i - 1;
							state = ParseState.HOST_START;

							for (int j = 0; j < s.Length; j++) {
								if (s[j] == '@')
									state = ParseState.USER_START;
							}
						}
						else if (!Parsing.IsAlphaNum(s[i]))
							throw new URIException("Invalid type");

						break;

					case ParseState.USER_START:
						if (Parsing.IsUnreserved(s[i]) || Parsing.IsUserUnreserved(s[i])) {
							us = i;
							state = ParseState.USER;
						}
						else
							throw new URIException("Invalid user");

						break;

					case ParseState.USER:
						// A ':' starts the password; an '@' ends the user part and starts the
						// host.
						if (s[i] == ':') {
							ue = i - 1;
							state = ParseState.PASSWORD_START;
						}
						else if (s[i] == '@') {
							ue = i - 1;
							state = ParseState.HOST_START;
						}
						else if (!Parsing.IsUnreserved(s[i]) && !Parsing.IsUserUnreserved(s[i])) {
							throw new URIException("Invalid user");
						}
						break;

					case ParseState.PASSWORD_START:
						// Password characters are the unreserved set plus '&', '=', '+', '$' and
						// ','.
						if (Parsing.IsUnreserved(s[i]) || s[i] == '&' || s[i] == '=' || s[i] == '+' || s[i] == '$' || s[i] == ',') {
							state = ParseState.PASSWORD;
							ps = i;
						}
						else
							throw new URIException("Invalid password");

						break;

					case ParseState.PASSWORD:
						if (s[i] == '@') {
							state = ParseState.HOST_START;
							pe = i - 1;
						}
						else if (!Parsing.IsUnreserved(s[i]) && s[i] != '&' && s[i] != '=' && s[i] != '+' && s[i] != '$' && s[i] != ',') {
							throw new URIException("Invalid password");
						}

						break;

					case ParseState.HOST_START:
						// '[' starts an IPv6 reference whose brackets stay in the host text;
						// otherwise the first host character may be alphanumeric, '-', ':', '.' or
						// ']'.
						if (s[i] == '[') {
							hs = i;
							state = ParseState.IPV6_REF;
						}
						else if (Parsing.IsAlphaNum(s[i]) || s[i] == '-' || s[i] == ':' || s[i] == '.' || s[i] == ']') {
							hs = i;
							state = ParseState.HOST;
						}
						else
							throw new URIException("Invalid host");

						break;

					case ParseState.HOST:
						if (s[i] == ':') {
							he = i - 1;
							state = ParseState.PORT_START;
						}
						else if (s[i] == ';') {
							he = i - 1;
							state = ParseState.PNAME_START;
						}
						else if (s[i] == '?') {
							he = i - 1;
							state = ParseState.HEADER_START;
						}
						else if (!Parsing.IsUnreserved(s[i]) && !Parsing.IsUserUnreserved(s[i]))
							throw new URIException("Invalid host");

						break;

					// Inside the brackets only hex digits, ':' and '.' are allowed until ']'
					// closes the reference.
					case ParseState.IPV6_REF:
						if (s[i] == ']') {
							// he points at the ']' itself, so the host substring keeps both
							// brackets.
							he = i;
							state = ParseState.IPV6_PS;
						}
						else if (s[i] >= '0' && s[i] <= '9') {
						}
						else if (s[i] >= 'a' && s[i] <= 'f') {
						}
						else if (s[i] >= 'A' && s[i] <= 'F') {
						}
						else if (s[i] == ':') {
						}
						else if (s[i] == '.') {
						}
						else
							throw new URIException("Invalid IPv6 reference");

						break;

					case ParseState.IPV6_PS:
						// After ']' only a port, parameters or a header may follow.
						if (s[i] == ':') {
							state = ParseState.PORT_START;
						}
						else if (s[i] == ';') {
							state = ParseState.PNAME_START;
						}
						else if (s[i] == '?') {
							state = ParseState.HEADER_START;
						}
						else 
							throw new URIException("Invalid post IPv6 reference value");

						break;

					case ParseState.PORT_START:
						if (Char.IsDigit(s[i])) {
							ports = i;
							state = ParseState.PORT;
						}
						else
							throw new URIException("Invalid port");

						break;

					case ParseState.PORT:
						if (s[i] == ';') {
							porte = i - 1;
							state = ParseState.PNAME_START;
						}
						else if (s[i] == '?') {
							porte = i - 1;
							state = ParseState.HEADER_START;
						}
						else if (!Char.IsDigit(s[i]))
							throw new URIException("Invalid port");

						break;

					case ParseState.PNAME_START:
						if (Parsing.IsToken(s[i])) {
							pns = i;
							// pne is reset so that the end index of an earlier parameter name is
							// not reused.
							pne = -1;
							state = ParseState.PNAME;
						}
						else
							throw new URIException("Invalid parameter name");

						break;

					case ParseState.PNAME:
						if (s[i] == '=') {
							pne = i - 1;
							state = ParseState.PVALUE_START;
						}
						else if (s[i] == ';') {
							pne = i - 1;
							uri.AddParameter(s.Substring(pns, pne - pns + 1), null);
							state = ParseState.PNAME_START;
						}
						else if (s[i] == '?') {
							pne = i - 1;
							uri.AddParameter(s.Substring(pns, pne - pns + 1), null);
							state = ParseState.HEADER_START;
						}
						else if (!Parsing.IsToken(s[i]))
							throw new URIException("Invalid parameter name");

						break;

					case ParseState.PVALUE_START:
						if (Parsing.IsToken(s[i])) {
							pvs = i;
							pve = -1;
							state = ParseState.PVALUE;
						}
						else
							throw new URIException("Invalid parameter value");

						break;

					// Value characters after the first are not checked; only ';' or '?' end the
					// value, so a second '=' becomes part of it.
					case ParseState.PVALUE:
						if (s[i] == ';') {
							pve = i - 1;
							uri.AddParameter(s.Substring(pns, pne - pns + 1), s.Substring(pvs, pve - pvs + 1));
							state = ParseState.PNAME_START;
						}
						else if (s[i] == '?') {
							pve = i - 1;
							uri.AddParameter(s.Substring(pns, pne - pns + 1), s.Substring(pvs, pve - pvs + 1));
							state = ParseState.HEADER_START;
						}

						break;

					// Everything after '?' is kept verbatim as the header, with no character
					// checks.
					case ParseState.HEADER_START:
						hds = i;
						state = ParseState.HEADER;

						break;

					case ParseState.HEADER:
						break;

					default:
						throw new URIException("Invalid parse state " + (int)state);
				}
			}

			// Each end case closes whichever part was still open at the end of the string, then
			// jumps to the IPV6_PS case, which extracts and checks every part.
			switch (state) 
			{
				// Ending inside the user part means no '@' followed it. The user span is then
				// taken as the host and any password span as the port, and the user and password
				// indices are cleared.
				case ParseState.USER:
					ue = i - 1;
					hs = us;
					he = ue;
					ports = ps;
					porte = pe;
					pe = ps = ue = us = -1;
					goto case ParseState.IPV6_PS;

				case ParseState.PASSWORD:
					pe = i - 1;
					hs = us;
					he = ue;
					ports = ps;
					porte = pe;
					pe = ps = ue = us = -1;
					goto case ParseState.IPV6_PS;

				case ParseState.HOST:
					he = i - 1;
					goto case ParseState.IPV6_PS;

				case ParseState.PORT:
					porte = i - 1;
					goto case ParseState.IPV6_PS;

				case ParseState.PNAME:
					pne = i - 1;
					uri.AddParameter(s.Substring(pns, pne - pns + 1), null);
					goto case ParseState.IPV6_PS;

				case ParseState.PVALUE:
					pve = i - 1;
					uri.AddParameter(s.Substring(pns, pne - pns + 1), s.Substring(pvs, pve - pvs + 1));
					goto case ParseState.IPV6_PS;

				case ParseState.HEADER:
					hde = i - 1;
					goto case ParseState.IPV6_PS;

				case ParseState.IPV6_PS:
					// Type and host are required; the host must also pass one of the Parsing
					// host-name, IPv4 or IPv6-reference checks.
					if (te >= 0)
						uri.type = s.Substring(ts, te - ts + 1);
					else
						throw new URIException("Missing type");

					if (he >= 0) {
						uri.host = s.Substring(hs, he - hs + 1);
						if (!Parsing.IsHostName(uri.host) && !Parsing.IsIPv4(uri.host) && !Parsing.IsIPv6Reference(uri.host))
							throw new URIException("Invalid host");
					}
					else
						throw new URIException("Missing host name");
					
					if (porte >= 0) {
						string pstr = s.Substring(ports, porte - ports + 1);

						try  {
							// A port outside 1 to 65535 throws URIException here, which the
							// catches below do not handle, so it reaches the caller as is.
							// Non-numeric or overlong digit runs arrive as FormatException or
							// OverflowException and are rethrown as URIException; "99999" parses
							// but fails the range check.
							uri.port = Int32.Parse(pstr);
							
							if (uri.port <= 0 || uri.port > 65535)
								throw new URIException("Invalid port number");
						}							
						catch	(FormatException) {
							throw new URIException("Invalid port number: " + pstr);
						}
						catch	(OverflowException) {
							throw new URIException("Invalid port number: " + pstr);
						}
					}

					if (ue >= 0)
						uri.user = s.Substring(us, ue - us + 1);

					if (pe >= 0)
						uri.password = s.Substring(ps, pe - ps + 1);

					if (hde >= 0)
						uri.header = s.Substring(hds, hde - hds + 1);

					break;

				default:
					throw new URIException("Parsing of URI ended in state " + state);
			}

			return uri;
		}

		/// <summary>
		/// Scan states: each *_START state takes the first character of a part, and the matching
		/// state without the suffix reads until a delimiter.
		/// </summary>
		private enum ParseState {
			TYPE_START,
			TYPE,
			USER_START,
			USER,
			PASSWORD_START,
			PASSWORD,
			HOST_START,
			HOST,
			IPV6_REF,
			IPV6_PS,
			PORT_START,
			PORT,
			PNAME_START,
			PNAME,
			PVALUE_START,
			PVALUE,
			HEADER_START,
			HEADER
		}
	}
}
