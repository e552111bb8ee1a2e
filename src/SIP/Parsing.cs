using System;

namespace SIP
{
	/// <summary>
	/// Helps with parsing, evaluation of things like domain names/lables,
	/// host names, IPv4 addresses, etc.
	/// </summary>
	public class Parsing
	{
		/// <summary>
		/// Given a character, return whether it is a "mark" character in a URI (see RFC 2396)
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static bool IsMark(char c)
		{
			switch (c)
			{
				case '-':
				case '_':
				case '.':
				case '!':
				case '~':
				case '*':
				case '\'':
				case '(':
				case ')':
					return true;
			}
			return false;
		}
		
		public static bool IsAlphaNum(char c)
		{
			return (c >= 'a' && c <= 'z')
				|| (c >= 'A' && c <= 'Z')
				|| (c >= '0' && c <= '9');
		}
		
		public static bool IsUnreserved(char c)
		{
			return IsAlphaNum(c) || IsMark(c);
		}
		
		public static bool IsUserUnreserved(char c)
		{
			switch (c)
			{
				case '&':
				case '=':
				case '+':
				case '$':
				case ',':
				case ';':
				case '?':
				case '/':
					return true;
			}
			return false;
		}
		
		public static bool IsToken(char c)
		{
			return IsAlphaNum(c)
				|| c == '-' || c  == '.' || c  == '!'
				|| c == '%' || c == '*' || c  == '_'
				|| c == '+' || c  == '`' || c  == '\''
				|| c == '~';
		}
		
		/// <summary>
		/// This is a *domain lable* check only, not a general hostname.
		/// See the 'Host name' rules to see how this is used
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static bool IsDomainLabel(string str)
		{
			// The dash rule: a dash may not be the first or last character. An empty string passes
			// this check.
			int i = 0;
			for (i = 0; i < str.Length; i++)
			{
				if (str[i] == '-')
				{
					if (i == 0 || i == str.Length - 1)
					{
						return false;
					}
				}
				else if (!Char.IsLetterOrDigit(str, i))
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool IsTopLabel(string str)
		{	int i;
			if (str.Length <= 0) return false;
			// A top label must start with a letter, for example "com". A label like "123" would
			// make the name an address rather than a host name.
			if (!Char.IsLetter(str[0])) return false;
			for (i = 1; i < str.Length; i++)
			{
				if (str[i] == '-')
				{
					// Alphanum at end
					if (i == str.Length - 1) return false;
				}
				else if (!Char.IsLetterOrDigit(str[i]))
				{
					return false;
				}
			}
			return true;
		}
	
		public static bool IsHostName(string str)
		{
			Tokenizer tok = new Tokenizer(str);
			string last = null;
			string tmp;
			
			while (tok.HasMore)
			{
				tmp = tok.Next('.');
				
				// Two dots at the end is ok (just means it is a root name space)
				if (tmp.Equals(""))
				{
					if (!tok.HasMore)
					{
						break;
					}
					else
					{
						// Not last and got a null string -> bad
						return false;
					}
				}
				if (!IsDomainLabel(tmp))
				{
					return false;
				}
				last = tmp;
			}
			
			// Name is valid if at least 1 token for top level domain		
			if (last == null)
			{
				return false;
			}
			
			return IsTopLabel(last);
		}

		public static bool IsIPv4(string str)
		{
			int digCount = 0;
			int num = 0;
			int dotCount = 0;
			
			foreach (char c in str)
			{
				if (Char.IsDigit(c))
				{
					num *= 10;
					num += c - '0';
					digCount++;
				}
				else if (c == '.')
				{
					dotCount++;
										
					// The check runs at each dot, on the group that just ended; the last group is
					// checked after the loop.
					if (digCount < 1 || digCount > 3 || dotCount > 3
						|| num < 0 || num > 255)
					{
						return false;
					}
					
					digCount = 0;
					num = 0;
				}
				else
				{
					return false;
				}
			}

			if (dotCount != 3 || digCount < 1 || digCount > 3
				|| num < 0 || num > 255)
			{					
				return false;
			}

			return true;
		}

		public static bool IsHex(string str, int min, int max)
		{
			int count = 0;
			foreach (char c in str)
			{
				if (c >= '0' && c <= '9' || c >= 'a' && c <= 'f'
					|| c >= 'A' && c <= 'F')
				{
					count++;
				}
				else
				{
					return false;
				}
			}
			if (count < min || count > max) return false;
			
			return true;
		}
		
		public static bool IsIPv6(string str)
		{
			int hexCount = 0;
			int colCount = 0;
			bool beginning = true;
			
			bool dbl = false; // got double colon
			bool dblValid = false; // and it's ok
			
			bool fail = false;
			
			Tokenizer tok = new Tokenizer(str);
			string s = "";
			
			while (tok.HasMore)
			{
				if (fail) return false;
				
				s = tok.Next(':');

				if (s.Equals(""))
				{
					// More than 2 empty tokens in a row, as in ":::", is rejected. The count is
					// never reset, though, so it limits empty tokens across the whole string.
					if (++colCount > 2) return false;
					if (beginning) dbl = true;
					else
					{
						if (tok.HasMore)
						{
							if (dblValid) return false;
						}
						
						dbl = false;
						dblValid = true;
					}
				}
				else
				{
					if (dbl) return false;
					
					// An embedded IPv4 group needs at least one hex group before it. After it,
					// fail rejects any further token.
					if (IsIPv4(s))
					{
						if (hexCount < 1) return false;
						fail = true;
					}
					else if (!IsHex(s, 1, 4)) return false;
					
					hexCount++;
				}
				beginning = false;
			}
			
			if (s.Equals(""))
			{
				// Ending on an empty token is valid only as a trailing "::".
				if (!dblValid || (str.Length < 2)
					|| (str[str.Length - 1] != ':')
					|| (str[str.Length - 2] != ':'))
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsIPv6Reference(string str)
		{
			// At least "[x]": the brackets plus one character inside.
			if (str.Length < 3) return false;
			
			if (str[0] != '[' || str[str.Length - 1] != ']') return false;
			
			return IsIPv6(str.Substring(1, str.Length - 2));
		}
	}
}
