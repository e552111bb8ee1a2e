using System;
using SIP;

namespace SIP
{
		/**
		* This class models the To header.<P>
		*
		* The To header field specifies the logical identity of the recipient of the request.
		* The optional display-name is meant to be rendered by a human-user interface.
		* The URI indicates where the request was destined.
		*
		* Example:<P>
		* <PRE>
		* 	To: Watson<sip:watson@example.com>
		* </PRE>
		* <P>
		*/
		public class ToHeader : Header {
			/** the "To" Address; i.e., display name and uri */
			public Address to;
			public string tag = null;

			/** 
			* An ToHeader object is constructed from a string which contains everything after
			* the "To: " including the
			*/ 
			public ToHeader(string data) {
				try {
					// all minimal headers are embellished by base class constructor
					type = HeaderType.To;

					// Finds the first semicolon that is not quoted or bracketed, so one inside a
					// display name or URI does not split the header.
					int i = Util.IndexOfBareChar(data, ';');
					if (i < 0) {
						to = Address.Parse(data);
					} else {
						to = Address.Parse(data.Substring(0, i).Trim());
						Tokenizer tok = new Tokenizer(data.Substring(i+1));
						// Stops at the first "tag" parameter; the name match is case-sensitive and
						// all other parameters are dropped on output.
						do {
							HeaderParam p = HeaderParam.Parse(tok.Next(';',true));
							if (p.name.CompareTo("tag") == 0) {
								tag = p.val;
								break;
							}
						} while (tok.HasMore);
					}
				} catch (AddressException e) {
					throw new HeaderException("Invalid To header: " + e.Message);
				}
			}

			/// <summary>
			/// This constructor does not set type, so it keeps whatever the base class gives it.
			/// </summary>
			public ToHeader(Address to, string tag) {
				this.to = to;
				this.tag = tag;
			}

			public override string ToString() {
				string str = "To: ";
				// Always writes the bracketed form, quoting any display name, so "To:
				// Watson<sip:w@x>" becomes "To: \"Watson\" <sip:w@x>".
				if (to.displayName != null) str += '"' + to.displayName + "\" ";
				str += '<' + to.uri + '>';
				if (tag != null) str += ";tag="+tag;
				return str;
			}
		}
}
