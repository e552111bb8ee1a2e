using System;
using SIP;

namespace SIP
{
		/**
		* This class models the Timestamp header.<P>
		*
		* The Timestamp header describes when the UAC sent the request to the UAS. The UAS
		* places this time in any subsequent responses. This allows the UAC to determine
		* an RTT estimate.
		*/
		public class TimestampHeader : Header {
			public int second = -1;
			public string fraction = null;
			public int delay = -1;

			/** 
			* A TimestampHeader object is constructed from a string which contains everything after
			* the "Timestamp: " including the
			*/ 
			public TimestampHeader(string data) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Timestamp;

				try {
					// The delay follows the first space, so "54.3 0.5" fails on "0.5" and surfaces
					// as a HeaderException.
					int i = data.IndexOf(' ');
					if (i > 0) {
						delay = int.Parse(data.Substring(i+1));
						data = data.Substring(0,i);
					}
					i = data.IndexOf('.');
					// A leading dot such as ".5" has no whole seconds and is rejected.
					if (i == 0) {
						throw new HeaderException("Invalid Timpstamp value");
					} else if (i > 0) {
						// Kept as text so leading zeros stay; digits only
						fraction = data.Substring(i+1);
						int.Parse(fraction);
						data = data.Substring(0,i);
					}
					// Seconds must fit in an int; -1 (a null fraction) in any field means it was
					// absent and it is then not written back.
					second = int.Parse(data);
				} catch (System.FormatException) {
					throw new HeaderException("Invalid Timestamp value");
				} catch (System.OverflowException) {
					throw new HeaderException("Invalid Timestamp value");
				}
			}

			public override string ToString() {
				string str = "Timestamp: " + second;
				if (fraction != null) str += "." + fraction;
				if (delay >= 0) str += " " + delay;
				return str;
			}
		}
}
