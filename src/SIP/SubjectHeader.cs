using SIP;

namespace SIP
{
		/**
		* This class models the Subject header.<P>
		*
		* The Subject header enables the caller to provide a summary of the nature of a call.
		* The intent is to enable the callee to quickly or automatically screen calls.
		*/
		public class SubjectHeader : Header {
			public string subject;

			/** 
			* A SubjectHeader object is constructed from a string which contains everything after
			* the "Subject: " including the
			*/ 
			public SubjectHeader(string subject) {
				// all minimal headers are embellished by base class constructor
				type = HeaderType.Subject;
				// Stored as given with no trimming or checking; a null subject writes "Subject: "
				// with nothing after it.
				this.subject = subject;
			}

			public override string ToString() {
				return "Subject: " + subject;
			}
		}
}
