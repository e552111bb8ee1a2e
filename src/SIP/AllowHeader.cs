/*
 * Splits an Allow header value on commas into a list of method names, answers case-insensitive
 * membership queries, and rebuilds the header by joining the names with ", ".
 */
namespace SIP
{
	using System;
	public class AllowHeader:Header
	{
		private System.Collections.ArrayList allowed;
		public AllowHeader(string data)
		{
			allowed = new System.Collections.ArrayList();
			string method;
			Tokenizer tok = new Tokenizer(data);
			while (tok.HasMore)
			{
				method = tok.Next(',', true);
				allowed.Add(method);
			}
		}
		/// <summary>
		/// Compares lowercased forms, so "invite" matches a stored "INVITE"; an empty list yields
		/// false.
		/// </summary>
		public bool IsAllowed(string method)
		{
			foreach(string v in allowed)
			{
				if (method.ToLower().Equals(v.ToLower()))
				{
					return true;
				}
			}
			return false;
		}
		public override string ToString()
		{
			bool first = true;
			string result = "Allow: ";
			foreach (string v in allowed)
			{
				if (first == true)
				{
					first = false;
				}
				else
				{
					result += ", ";
				}
				result += v;
			}
			return result;
		}
	}
}
