using System;
using System.Collections;
using SIP;

namespace SIP
{
		/**
		* This class models the Unsupported header.<P>
		* 
		* The Unsupported header lists all the features not supported
		* by the UAS or UAC. A UAS SHOULD include this header in a 420 (Bad Extension)
		* response. The header field SHOULD list the option tags for all the
		* extensions that were listed in the Require header field of the corresponding
		* request.
		*/
		public class UnsupportedHeader : Header {
			// list of unsupported options
			public ArrayList /* of string */ options;

			/** 
			* An UnsupportedHeader object is constructed from a string which contains everything after
			* the "Unsupported: " including the
			*/ 
			public UnsupportedHeader(string data) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Unsupported;

				options = new ArrayList();

				// Each option is read up to the next comma; an empty or all-blank value gives no
				// options and writes "Unsupported: " alone.
				Tokenizer tok = new Tokenizer(data.Trim());
				while (tok.HasMore) {
					string option = tok.Next(',',true);
					options.Add(option);
				}
			}

			public override string ToString() {
				// Options are joined with a bare comma, so spacing after commas in the input is
				// not written back.
				bool first = true;
				string str = "Unsupported: ";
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
