using System;
using System.Collections;
using SIP;

namespace SIP
{
		/**
		* This class models the Supported header.<P>
		*
		* The Supported header indicates to other UAs within a dialog
		* what extensions this UA supports. UAs determine their individual support for
		* extensions by examining the option tags provided in the Supported header.
		* The Supported header contains a list of all the extensions known by the UA
		* that it supports.
		*/
		public class SupportedHeader : Header {
			// list of supported options
			public ArrayList /* of string */ options;

			/** 
			* An SupportedHeader object is constructed from a string which contains everything after
			* the "Supported: " including the
			*/ 
			public SupportedHeader(string data) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Supported;

				options = new ArrayList();

				// Each option is read up to the next comma; an empty or all-blank value gives no
				// options and writes "Supported: " alone.
				Tokenizer tok = new Tokenizer(data.Trim());
				while (tok.HasMore) {
					string option = tok.Next(',',true);
					options.Add(option);
				}
			}

			public override string ToString() {
				// Options are joined with a bare comma, so "a, b" is written back as "a,b" if the
				// tokenizer drops the blank.
				bool first = true;
				string str = "Supported: ";
				foreach(string option in options) {
					if (first) {
						first = false;
					} else {
						str += ",";
					}
					str += option;
				}
				return str;
			}
		}
}
