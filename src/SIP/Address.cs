/*
 * Turns SIP address text into a display name, scheme, user, host, port, transport and internal
 * parameter, and renders them back to text. Parse runs a three-state scan to find the display-name
 * and URI spans. ParseURI then splits the URI into its parts, and Validate checks the user and
 * host characters, with every failure thrown as AddressException. Parse2 is a lighter split that
 * fills only displayName and uri and does no validation. ToString, PlainURI and Addr rebuild text
 * from the parsed parts, using port 5060 and udp as defaults.
 */
using System;

namespace SIP
{
	public class Address
	{
		/// <summary>
		/// Holds the trimmed input that Parse was given.
		/// </summary>
		public string original;
		public string displayName;
		public string uri;

		// individual parts of the URI
		public string type;
		public string user;
		public string host;
		public int port;
		public string transport;
		public string intern;

		/// <summary>
		/// Scans the ';'-separated name=value parameters, and the first transport value wins.
		/// Parameters with no '=' or an empty value are skipped, the name match is case-sensitive,
		/// and the result is "udp" when none is found.
		/// </summary>
		private string FindTransport(string s)
		{
			Tokenizer tok = new Tokenizer(s);
			while (tok.HasMore)
			{
				string p = tok.Next(';');
				int eqind = p.IndexOf('=');
				if (eqind >= 0 && eqind + 1 < p.Length)
				{
					string t = p.Substring(0, eqind);
					if (t.Equals("transport"))
					{
						return p.Substring(eqind + 1);
					}
				}
			}
			return "udp";
		}

		/// <summary>
		/// Uses the same scan as FindTransport for the internal parameter, but returns null when it
		/// is absent.
		/// </summary>
		private string FindInternal(string s)
		{
			Tokenizer tok = new Tokenizer(s);
			while (tok.HasMore)
			{
				string p = tok.Next(';');
				int eqind = p.IndexOf('=');
				if (eqind >= 0 && eqind + 1 < p.Length)
				{
					string t = p.Substring(0, eqind);

					if (t.Equals("internal"))
					{
						return p.Substring(eqind + 1);
					}
				}
			}
			return null;
		}

		private void ParseAddress(string s)
		{
		}

		private void ParseURI(string s)
		{
			// Only sip and sips are kept as the scheme; any other scheme is recorded as sip.
			int i = s.IndexOf(':');
			if (i < 0)
			{
				type = "sip";
			}
			else
			{
				type = uri.Substring(0, i).ToLower();
				if (!type.Equals("sip") && !type.Equals("sips"))
				{
					// not supported, but don't abort to be nice
					type = "sip";
				}
				else if (i + 1 < s.Length)
				{
					s = s.Substring(i + 1);
				}
				else
				{
					s = "";
				}
			}
			// Parameters begin at the first ';'. Without one, or with only a trailing ';', the
			// defaults udp and no internal value apply. For example, "alice@h;transport=tcp"
			// leaves s = "alice@h" and transport = "tcp".
			i = s.IndexOf(';');
			if (i < 0 || i + 1 >= s.Length)
			{
				transport = "udp";
				intern = null;
				s = s.TrimEnd(';');
			}
			else
			{
				transport = FindTransport(s.Substring(i + 1));
				intern = FindInternal(s.Substring(i + 1));
				if (intern != null)
				{
					Logger.Debug("Got internal: '" + intern + "'");
				}
				s = s.Substring(0, i);
			}
			// got empaddr

			// The port's colon follows the user part (which may hold user:password) and any [IPv6] host.
			int pcolon = s.IndexOf(':', Math.Max(s.IndexOf('@'), s.IndexOf(']')) + 1);
			if (pcolon >= 0 && (i < 0 || pcolon + 1 < i))
			{
				try
				{
					// For "bob@[::1]:5070" the colon search starts after ']', so the IPv6 colons
					// are skipped and the port is 5070. A non-numeric or too-large port becomes
					// AddressException, and no port means 5060.
					port = int.Parse(s.Substring(pcolon + 1));
				}
				catch (FormatException)
				{
					throw new AddressException("Invalid URI port specification");
				}
				catch (OverflowException)
				{
					throw new AddressException("Invalid URI port specification");
				}
				s = s.Substring(0, pcolon);
			}
			else
			{
				port = 5060;
			}
			// at this point we have both port number and empaddr
			int at = s.IndexOf("@");
			if (at < 0)
			{
				user = null;
				host = s;
				return;
			}
			user = s.Substring(0, at);
			host = s.Substring(at + 1);
		}

		/// <summary>
		/// Characters outside the unreserved and user-unreserved sets are rejected, except that one
		/// colon is allowed; a second colon throws.
		/// </summary>
		private static void ValidateUser(string user)
		{
			bool colon = false;

			foreach (char c in user)
			{
				if (!Parsing.IsUnreserved(c) && !Parsing.IsUserUnreserved(c))
				{
					if (c == ':')
					{
						if (!colon)
						{
							colon = true;
							continue;
						}
						throw new AddressException("Invalid colon");
					}
					throw new AddressException("Invalid characters in user part");
				}
			}
		}

		/// <summary>
		/// The host is accepted if it matches any one of the hostname, IPv4, IPv6 or IPv6-reference
		/// forms.
		/// </summary>
		private static void ValidateHost(string host)
		{
			if (!Parsing.IsHostName(host) && !Parsing.IsIPv4(host) &&
				!Parsing.IsIPv6(host) && !Parsing.IsIPv6Reference(host))
			{
				throw new AddressException("Invalid host");
			}
		}

		private static void Validate(Address addr)
		{
			if (addr.user != null)
			{
				ValidateUser(addr.user);
			}
			if (addr.host == null)
			{
				throw new AddressException("Missing domain or host");
			}
			ValidateHost(addr.host);
		}

		/// <summary>
		/// In the scan, state 0 is outside, 1 is inside quotes and 2 is inside angle brackets.
		/// qstart/qend and astart/aend are inclusive bounds of the display-name and URI spans.
		/// </summary>
		public static Address Parse(string data)
		{
			if (data == null || data.Trim().Equals(""))
			{
				throw new AddressException("Empty address");
			}
			int state = 0; // start state
			int qstart = -1, qend = -1;
			int astart = -1, aend = -1;
			data = data.Trim();
			// Starting qstart at 0 makes unquoted text before '<' the display name. For example,
			// in "Bob <sip:bob@h>" the '<' is at index 4, so qend = 3 and the name is "Bob " with
			// its trailing space, while astart = 5 and aend = 13 give "sip:bob@h".
			qstart = 0;
			int i = 0;
			for (; i < data.Length; i++)
			{
				switch (state)
				{
					case 0:
						// start state
						if (data[i] == '"')
						{
							if (astart >= 0)
							{
								// cannot appear within the URI
								throw new AddressException("Invalid quotation");
							}
							qstart = i + 1;
							state = 1;
						}
						else if (data[i] == '<')
						{
							// qend is only taken here if no closing quote has set it already.
							if (qend < 0)
							{
								qend = i - 1;
							}
							astart = i + 1;
							state = 2;
						}
						break;
					case 1:
						// within a quoted string
						if (data[i] == '"')
						{
							qend = i - 1;
							state = 0;
						}
						break;
					case 2:
						// within an URI
						if (data[i] == '>')
						{
							state = 0;
							aend = i - 1;
						}
						break;
				}
			}
			if (state == 1)
			{
				// unterminated quote
				throw new AddressException("Invalid quotation");
			}
			else if (state == 2)
			{
				// unterminated URI
				throw new AddressException("Invalid enclosure of URI");
			}
			// When no '<' appeared, the code below moves the span into the URI bounds, so a bare
			// "sip:bob@h" is read as a URI with no display name.
			if (qend < 0 && astart < 0)
			{
				qend = i - 1;
			}

			if (astart < 0)
			{
				astart = qstart;
				aend = qend;
				qstart = qend = -1;
			}

			// extract the data
			Address addr = new Address();
			addr.original = data;
			if (qend >= qstart && qend >= 0)
			{
				addr.displayName = data.Substring(qstart, qend - qstart + 1);
			}
			else
			{
				addr.displayName = null;
			}
			// The URI needs at least two characters, so "<>" and "<x>" both throw Missing URI.
			if (aend > astart)
			{
				addr.uri = data.Substring(astart, aend - astart + 1);
				addr.ParseURI(addr.uri);
			}
			else
			{
				throw new AddressException("Missing URI");
			}
			Validate(addr);
			return addr;
		}

		/// <summary>
		/// In the quoted form the URI is the text between the first '&lt;' after the closing quote
		/// and the next '&gt;'. Otherwise the whole input, parameters included, becomes uri with a
		/// null display name. Empty input gives empty strings.
		/// </summary>
		public static Address Parse2(string data)
		{
			Address addr = new Address();

			// parse the description
			if (data.Length == 0)
			{
				addr.uri = "";
				addr.displayName = "";
				return addr;
			}
			if (data[0] == '"')
			{
				int i0, i1;
				// get quoted description
				for (i0 = 1; i0 < data.Length; i0++)
				{
					if (data[i0] == '"')
					{
						break;
					}
				}
				if (i0 == data.Length)
				{
					throw new HeaderException("Unterminated quote in Contact");
				}
				addr.displayName = data.Substring(1, i0 - 1);
				// skip until angle bracket
				for (; i0 < data.Length && data[i0] != '<'; i0++)
				{
					//ignore
				}
				if (i0 >= data.Length || data[i0] != '<')
				{
					throw new HeaderException("SIP address without URI");
				}
				// get URI
				i1 = i0 + 1;
				for (; i0 < data.Length && data[i0] != '>'; i0++)
				{
					//ignore
				}
				if (i0 >= data.Length || data[i0] != '>')
				{
					throw new HeaderException("Unterminated brackets in SIP address");
				}
				addr.uri = data.Substring(i1, i0 - i1);
			}
			else
			{
				// no description, just a URI
				int i;
				for (i = 0; i < data.Length && data[i] != ';'; i++)
				{
					// ignore
				}
				addr.displayName = null;
				addr.uri = data;
			}
			// done
			return addr;
		}

		/// <summary>
		/// Needs type and transport set, as ParseURI does. It leaves out port 5060 and udp; for
		/// example, user bob, host h, port 5070 and tcp give &lt;sip:bob@h:5070;transport=tcp&gt;.
		/// </summary>
		public override string ToString()
		{
			string s = "";
			if (displayName != null)
			{
				s += "\"" + displayName + "\" ";
			}
			s += "<" + type + ":" + Addr;
			if (port != 5060)
			{
				s += ":" + port;
			}
			if (!transport.Equals("udp"))
			{
				s += ";transport=" + transport;
			}
			s += ">";
			return s;
		}

		public string PlainURI
		{
			// The port is always appended here, even when it is 5060.
			get { return type + ":" + Addr + ":" + port; }
		}

		public string Addr
		{
			get
			{
				string s = "";
				if (user != null)
				{
					s += user + "@";
				}
				return (s + host);
			}
		}
	}
}
