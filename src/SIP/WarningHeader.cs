using SIP;

namespace SIP
{
		/**
		* This class models the Warning header.<P>
		*
		* A server MAY add a Warning header field to a response that describes a
		* particular problem. Multiple Warning header fields are allowed in a response.
		*/
		public class WarningHeader : Header {
			private string warning;

			/** 
			* An WarningHeader object is constructed from a string which contains everything after
			* the "Warning: " including the
			*/ 
			public WarningHeader(string data) {
				// Kept unparsed; code, agent and text are not split out. This constructor does not
				// set type.
				this.warning = data;
			}

			public override string ToString() {
				return "Warning: " + warning;
			}
		}
}
