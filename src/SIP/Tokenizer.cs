using System;


namespace SIP {
	/// <summary>
	/// This class delivers a token each time Next() is called
	/// tokens are being separated by the given separator
	/// </summary>
	public class Tokenizer {
		private string orig;
		private string s;

		/// <summary>
		/// Constructor.
		/// Sets the string to use
		/// </summary>
		/// <param name="s">String to deliver tokens from</param>
		public Tokenizer(string s) {
		    this.s = s;
		    orig = s;
		}

		/// <summary>
		/// Sets the internal string used to the original
		/// </summary>
		public void rewind() {
		    s = orig;
		}

		/// <summary>
		/// Queries whether there are more tokens
		/// </summary>
		public bool HasMore {
		    get {
			// True while any text remains to be read, even an empty string.
			if (s == null) {
			    return false;
			}
			return true;
		    }
		}

		public void Trim() {
		    if (s == null) {
			return;
		    }
		    s = s.Trim();
		}
		
		/// <summary>
		/// Only the returned token is trimmed, not the remaining text.
		/// </summary>
		public string Next(char sep, bool stripWs) {
		    string res = Next(sep);
		    if (stripWs && res != null) {
			return res.Trim();
		    }
		    return res;
		}


		/// <summary>
		/// With "a;" and ';', successive calls return "a", then "", then null. The last piece is
		/// returned even when empty.
		/// </summary>
		public string Next(char sep) {
		    if (s == null) {
			return null;
		    }
		    int ix = s.IndexOf(sep);
		    if (ix >= 0) {
			string res = s.Substring(0, ix);
			s = s.Substring(ix+1);
			return res;
		    }
		    string c = s;
		    s = null;
		    return c;
		}

		/// <summary>
		/// Returns the rest
		/// </summary>
		public string Rest() {
		    string res = s;
		    s = null;
		    return res;
		}
	}
}
