/*
 * Turns one SDP line of the form x=value into an object. Item.Parse splits at the '=', requires a
 * one-letter name and picks a subclass by that letter. Each subclass constructor tokenizes the
 * value and throws SDPException when a required part is missing, which makes Message drop the
 * line. Letters without a subclass become ItemUnknown holding the whole line. Each known subclass
 * records its letter in type, which Message searches on, and every value except the version number
 * is kept as a string.
 */
using System;

namespace SIP.SDP
{
	public class Item
	{
		public char type;

		public static Item Parse(string data)
		{
			Tokenizer tok = new Tokenizer(data);
			string name = tok.Next('=');

			// A name longer than one letter, such as "ab=1", is rejected, as is a line with
			// nothing left after the name.
			if (name.Length != 1 || !tok.HasMore)
			{
				throw new SDPException("Invalid SDP item");
			}

			switch (name[0])
			{
				case 'v':
					return new ItemVersion(tok.Rest());
				case 'o':
					return new ItemOrigin(tok.Rest());
				case 's':
					return new ItemSessionName(tok.Rest());
				case 'i':
					return new ItemInformation(tok.Rest());
				case 'u':
					return new ItemURI(tok.Rest());
				case 'e':
					return new ItemEmail(tok.Rest());
				case 'p':
					return new ItemPhone(tok.Rest());
				case 'c':
					return new ItemConnectionData(tok.Rest());
				case 'b':
					return new ItemBandwidth(tok.Rest());
				case 't':
					return new ItemTime(tok.Rest());
				case 'r':
					return new ItemRepeat(tok.Rest());
				case 'z':
					return new ItemTimezone(tok.Rest());
				case 'k':
					return new ItemEncryptionKey(tok.Rest());
				case 'm':
					return new ItemMedia(tok.Rest());
				case 'a':
					return new ItemAttribute(tok.Rest());
			}
			return new ItemUnknown(data);
		}
	}

	public class ItemVersion : Item
	{
		public int version;

		public ItemVersion(string data)
		{
			type = 'v';
			try
			{
				// Non-numeric or out-of-range text is turned into SDPException, so the line is
				// logged and skipped instead of ending the parse.
				version = int.Parse(data);
			}
			catch (FormatException)
			{
				throw new SDPException("Invalid v item data: '" + data + "'");
			}
			catch (OverflowException)
			{
				throw new SDPException("Invalid v item data: '" + data + "'");
			}
		}
	}

	public class ItemOrigin : Item
	{
		public string username;
		public string sessionId;
		public string version;
		public string netType;
		public string addrType;
		public string addr;

		public ItemOrigin(string data)
		{
			type = 'o';
			Tokenizer tok = new Tokenizer(data);
			// Next returns null once the text is used up, which the null check below relies on.
			username = tok.Next(' ', true);
			sessionId = tok.Next(' ', true);
			version = tok.Next(' ', true);
			netType = tok.Next(' ', true);
			addrType = tok.Next(' ', true);
			// The address takes the whole remainder, so any spaces in it are kept.
			addr = tok.Rest();
			if (username == null || sessionId == null || version == null ||
				netType == null || addrType == null || addr == null)
			{
				throw new SDPException("Invalid SDP origin item");
			}
		}
	}

	public class ItemSessionName : Item
	{
		public string name;

		public ItemSessionName(string data)
		{
			type = 's';
			name = data;
		}
	}

	public class ItemInformation : Item
	{
		public string info;

		public ItemInformation(string data)
		{
			type = 'i';
			info = data;
		}
	}

	public class ItemURI : Item
	{
		public string uri;

		public ItemURI(string data)
		{
			type = 'u';
			uri = data;
		}
	}

	public class ItemEmail : Item
	{
		public string email;

		public ItemEmail(string data)
		{
			type = 'e';
			email = data;
		}
	}

	public class ItemPhone : Item
	{
		public string phone;

		public ItemPhone(string data)
		{
			type = 'p';
			phone = data;
		}
	}

	public class ItemConnectionData : Item
	{
		public string netType;
		public string addrType;
		public string addr;

		public ItemConnectionData(string data)
		{
			type = 'c';
			Tokenizer tok = new Tokenizer(data);
			netType = tok.Next(' ');
			addrType = tok.Next(' ');
			addr = tok.Rest();
			if (netType == null || addrType == null || addr == null)
			{
				throw new SDPException("Invalid SDP connection data item");
			}
		}
	}

	public class ItemBandwidth : Item
	{
		public string modifier;
		public string bandwidth;

		public ItemBandwidth(string data)
		{
			type = 'b';
			Tokenizer tok = new Tokenizer(data);
			modifier = tok.Next(' ');
			// Only the remainder is required; modifier is not checked.
			bandwidth = tok.Rest();
			if (bandwidth == null)
			{
				throw new SDPException("Invalid SDP bandwidth item");
			}
		}
	}

	public class ItemTime : Item
	{
		public string start;
		public string stop;

		public ItemTime(string data)
		{
			type = 't';
			Tokenizer tok = new Tokenizer(data);
			start = tok.Next(' ');
			stop = tok.Rest();
			if (stop == null)
			{
				throw new SDPException("Invalid SDP time item");
			}
		}
	}

	public class ItemRepeat : Item
	{
		public string interval;
		public string duration;
		public string offsets;

		public ItemRepeat(string data)
		{
			type = 'r';
			Tokenizer tok = new Tokenizer(data);
			interval = tok.Next(' ');
			duration = tok.Next(' ');
			// The repeat line has no required parts, so any of these may stay null.
			offsets = tok.Rest();
		}
	}

	public class ItemTimezone : Item
	{
		public string value;

		public ItemTimezone(string data)
		{
			type = 'z';
			value = data;
		}
	}

	public class ItemEncryptionKey : Item
	{
		public string method;
		public string key;

		public ItemEncryptionKey(string data)
		{
			type = 'k';
			Tokenizer tok = new Tokenizer(data);
			// The key is optional; a value with only a method and no ':' leaves key null.
			method = tok.Next(':');
			if (tok.HasMore)
			{
				key = tok.Rest();
			}
			else
			{
				key = null;
			}
		}
	}

	public class ItemMedia : Item
	{
		public string media;
		public string port;
		public string transport;
		public string fmts;

		public ItemMedia(string data)
		{
			type = 'm';
			Tokenizer tok = new Tokenizer(data);
			// For example, "audio 49170 RTP/AVP 0 8" gives media audio, port 49170, transport
			// RTP/AVP and fmts "0 8".
			media = tok.Next(' ', true);
			port = tok.Next(' ', true);
			transport = tok.Next(' ', true);
			fmts = tok.Rest();
			if (media == null || port == null || transport == null ||
				fmts == null)
			{
				throw new SDPException("Invalid SDP media item");
			}
		}
	}

	public class ItemAttribute : Item
	{
		public class SubAttr
		{
			public string type;
		}

		public class AttrRtpmap : SubAttr
		{
			public string payload;
			public string encoding;
			public string rate;
			public string encParam;

			/// <summary>
			/// A value such as "0 PCMU/8000" is split into payload, encoding and rate, with any
			/// further text kept as encParam; only the first three are required.
			/// </summary>
			public AttrRtpmap(Tokenizer tok)
			{
				type = "rtpmap";
				payload = tok.Next(' ', true);
				encoding = tok.Next('/', true);
				rate = tok.Next('/', true);
				encParam = tok.Rest();
				if (payload == null || encoding == null || rate == null)
				{
					throw new SDPException("Invalid rtpmap attribute item");
				}
			}
		}

		public class AttrUnknown : SubAttr
		{
			public string val;

			public AttrUnknown(Tokenizer tok)
			{
				type = "unknown";
				val = tok.Rest();
			}
		}

		public SubAttr subAttr;

		public ItemAttribute(string data)
		{
			type = 'a';
			Tokenizer tok = new Tokenizer(data);
			// Only rtpmap gets a typed parser; every other attribute, including flag attributes,
			// becomes AttrUnknown holding the rest of the text.
			string attrType = tok.Next(':', true);
			switch (attrType)
			{
				case "rtpmap":
					subAttr = new AttrRtpmap(tok);
					break;
				default:
					subAttr = new AttrUnknown(tok);
					break;
			}
		}
	}

	public class ItemUnknown : Item
	{
		/// <summary>
		/// This class never sets type, so it stays '\0' and no letter search in Message matches it.
		/// </summary>
		string data;

		public ItemUnknown(string data)
		{
			this.data = data;
		}
	}
}
