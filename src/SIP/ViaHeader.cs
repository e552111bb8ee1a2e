/*
 * Parses a Via header value into hops. ViaHeader splits the text on commas with the Tokenizer and
 * skips empty pieces. ViaEntry splits each hop into the protocol before the last slash, the
 * transport after it, the sent-by host with an optional port, and the semicolon parameters in
 * order. Each ToString rebuilds the text from those parts, so parameters added by AddParameter
 * follow the parsed ones. A hop with no space, no slash or an empty host throws HeaderException.
 */
namespace SIP
{
	using System;
	/// <summary> ViaEntry holds one hop of a Via header: the sent protocol,
	/// the sent-by host and port, and the header parameters.
	/// </summary>
	public class ViaEntry
	{
		public string protocol;
		public string trans;
		public string host;
		public string hostPort;
		private System.Collections.ArrayList param;
		public ViaEntry(string data)
		{
			int idx;
			string sentBy;
			param = new System.Collections.ArrayList();
			data = data.Trim();
			idx = data.IndexOf(' ');
			if (idx < 0)
			{
				throw new HeaderException("Invalid Via entry: " + data);
			}
			// "SIP/2.0/UDP": the transport follows the last slash
			protocol = data.Substring(0, idx);
			int slash = protocol.LastIndexOf('/');
			if (slash < 0)
			{
				throw new HeaderException("Invalid Via protocol: " + protocol);
			}
			trans = protocol.Substring(slash + 1);
			protocol = protocol.Substring(0, slash);
			data = data.Substring(idx + 1).Trim();
			idx = data.IndexOf(';');
			if (idx >= 0)
			{
				Tokenizer tok = new Tokenizer(data.Substring(idx + 1));
				do
				{
					param.Add(HeaderParam.Parse(tok.Next(';', true)));
				}
				while (tok.HasMore);
				sentBy = data.Substring(0, idx).Trim();
			}
			else
			{
				sentBy = data;
			}
			// A port follows the last colon, after the bracket of an IPv6 reference
			idx = sentBy.LastIndexOf(':');
			// The bracket check keeps an IPv6 reference whole. "[::1]:5060" gives host "[::1]" and
			// port "5060", while plain "[::1]" has its last colon before the bracket and gets no
			// port. Without brackets LastIndexOf(']') is -1, so any colon splits.
			if (idx > sentBy.LastIndexOf(']'))
			{
				host = sentBy.Substring(0, idx);
				hostPort = sentBy.Substring(idx + 1);
			}
			else
			{
				host = sentBy;
				hostPort = null;
			}
			if (host.Length == 0)
			{
				throw new HeaderException("Missing host in Via entry");
			}
		}
		public void AddParameter(string name, string val)
		{
			HeaderParam hp = new HeaderParam();
			hp.name = name;
			hp.val = val;
			param.Add(hp);
		}
		public HeaderParam FindParameter(string name)
		{
			for (int i = 0; i < param.Count; i++)
			{
				// Names compare case-sensitively, and when a name repeats the first match is
				// returned.
				if (((HeaderParam) param[i]).name.Equals(name))
				{
					return (HeaderParam) param[i];
				}
			}
			return null;
		}
		public override string ToString()
		{
			string res = protocol + "/" + trans + " " + host;
			if (hostPort != null)
			{
				res += ":" + hostPort;
			}
			for (int i = 0; i < param.Count; i++)
			{
				HeaderParam hp = (HeaderParam) param[i];
				res += ";" + hp.name;
				if (hp.val != null)
				{
					res += "=" + hp.val;
				}
			}
			return res;
		}
	}
	public class ViaHeader:Header
	{
		public ViaEntry[] entries;
		public ViaHeader(string data)
		{
			System.Collections.ArrayList v = new System.Collections.ArrayList();
			type = HeaderType.Via;
			Tokenizer tok = new Tokenizer(data);
			while (tok.HasMore)
			{
				string s = tok.Next(',', true);
				if (s.Length > 0)
				{
					v.Add(new ViaEntry(s));
				}
			}
			entries = (ViaEntry[]) v.ToArray(typeof(ViaEntry));
		}
		public override string ToString()
		{
			string res = "Via: ";
			for (int i = 0; i < entries.Length; i++)
			{
				if (i > 0)
				{
					res += ", ";
				}
				res += entries[i].ToString();
			}
			return res;
		}
	}
}
