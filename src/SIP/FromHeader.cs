/*
 * Splits a From value at the first bare semicolon into the address and its parameters, keeping
 * only the tag parameter and wrapping address failures as HeaderException.
 */
namespace SIP
{
	using System;
	/// <summary> FromHeader parses a From header and holds the information it
	/// contains.
	/// </summary>
	public class FromHeader:Header
	{
		public Address from;
		public string tag = null;
		public FromHeader(string data)
		{
			int idx;
			try
			{
				type = HeaderType.From;
				idx = Util.IndexOfBareChar(data, ';');
				if (idx < 0)
				{
					from = Address.Parse(data);
				}
				else
				{
					from = Address.Parse(data.Substring(0, idx).Trim());
					Tokenizer tok = new Tokenizer(data.Substring(idx + 1));
					do 
					{
						HeaderParam param = HeaderParam.Parse(tok.Next(';', true));
						// The comparison is case-sensitive and the scan stops at the first tag;
						// all other parameters are discarded.
						if (param.name.CompareTo("tag") == 0)
						{
							tag = param.val;
							break;
						}
					}
					while (tok.HasMore);
				}
			}
			catch (AddressException e)
			{
				throw new HeaderException("Invalid From header: " + e.Message);
			}
		}
		/// <summary>
		/// Rebuilds the header from the parsed parts, so parameters other than tag do not appear in
		/// the output.
		/// </summary>
		public override string ToString()
		{
			string buf = "From: ";
			if (from.displayName != null)
			{
				buf = buf + "\"" + from.displayName + "\" ";
			}
			buf = buf + "<" + from.uri + ">";
			if (tag != null)
			{
				buf = buf + ";tag=" + tag;
			}
			return buf;
		}
	}
}
