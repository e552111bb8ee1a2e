using System;
using SIP;

namespace SIP
{
		/**
		* This class models the User-Agent header.<P>
		*
		* The User-Agent header field contains information about the UAC originating
		* the request.
		*/
		public class UserAgentHeader : Header {
			private string product = null;
			private string version = null;
			private string comment = null;

			/** 
			* An UserAgentHeader object is constructed from a string which contains everything after
			* the "User-Agent: " including the
			*/ 
			public UserAgentHeader(string data) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.UserAgent;
				// Splits on the first two slashes only, so "App/2/x/y" gives product "App",
				// version "2" and comment "x/y".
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
			/// A missing version or comment adds nothing, so "App" comes back as "User-Agent: App".
			/// </summary>
			public override string ToString() {
				string str = "User-Agent: ";
				if (product != null) str += product;
				if (version != null) str += "/"+version;
				if (comment != null) str += "/"+comment;
				return str;
			}
		}
}
