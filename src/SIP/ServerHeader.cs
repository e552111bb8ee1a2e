using System;
using SIP;

namespace SIP
{
		/**
		* This class models the Server header.<P>
		*
		* The Server header field contains information about the software used by the UAS
		* to handle the request. If the Server header field is present in a response, such a client 
		* SHOULD include a Server header field in all subsequent requests within the dialog.
		*/
		public class ServerHeader : Header {
			private string product = null;
			private string version = null;
			private string comment = null;

			/** 
			* An ServerHeader object is constructed from a string which contains everything after
			* the "Server: " including the
			*/ 
			public ServerHeader(string data) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Server;
				// Splits on the first two slashes only, so "Foo/1.2/a/b" gives product "Foo",
				// version "1.2" and comment "a/b"; whitespace is kept as given.
				int i = data.IndexOf('/');
				if (i < 0) {
					// no version or comment; just a product
					product = data;
				} else {
					product = data.Substring(0, i);
					data = data.Substring(i+1);
					i = data.IndexOf('/');
					if (i < 0) {
						version = data;
					} else {
						version = data.Substring(0, i);
						comment = data.Substring(i+1);
					}
				}
			}

			/// <summary>
			/// Round-trips the parsed form; a missing version or comment adds nothing, so "Foo"
			/// comes back as "Server: Foo".
			/// </summary>
			public override string ToString() {
				string str = "Server: ";
				if (product != null) str += product;
				if (version != null) str += "/"+version;
				if (comment != null) str += "/"+comment;
				return str;
			}
		}
}
