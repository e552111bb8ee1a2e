/*
 * Splits a Require value on commas into option tags and joins them back with a bare "," and no
 * following space, unlike Allow, which uses ", ".
 */
namespace SIP
{
	using System;
	public class RequireHeader : Header
	{
		public System.Collections.ArrayList options;
		public RequireHeader(string data)
		{
			type = HeaderType.Require;
			options = new System.Collections.ArrayList();
			Tokenizer tok = new Tokenizer(data.Trim());
			while (tok.HasMore)
			{
				string option = tok.Next(',', true);
				options.Add(option);
			}
		}
		public override string ToString()
		{
			bool first = true;
			string result = "Require: ";
			foreach(string v in options)
			{
				if (first == true)
				{
					first = false;
				}
				else
				{
					result += ",";
				}
				result += v;
			}
			return result;
		}
	}
}
