using SIP;

namespace SIP
{
		/**
		* This class models the an unknown header as defined by RFC 3261 coresponding the the
		* 'extension-header'.<P>
		*/
		public class UnknownHeader : Header {
			private string name;

			/** 
			* A UnknownHeader object is constructed from the name of the unrecognised header.
			*/ 
			public UnknownHeader(string name) {
				// Holds only the header name; the value is not kept, so the original line cannot
				// be written back.
				this.name = name;
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Unknown;
			}

			/// <summary>
			/// This output is not a valid header line.
			/// </summary>
			public override string ToString() {
				return "Unknown header: " + name;
			}
		}
}
