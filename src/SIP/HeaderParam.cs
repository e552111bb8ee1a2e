namespace SIP
{
	using System;
	/// <summary> HeaderParam class holds a key/value pair for those headers that implement
	/// the ";key=value" protocol -- such as the From, and Contact headers.
	/// </summary>
	public class HeaderParam
	{
		public string name;
		public string val;
		public static HeaderParam Parse(string s)
		{
			int idx = s.IndexOf('=');
			HeaderParam hp = new HeaderParam();
			if (idx >= 0)
			{
				hp.name = s.Substring(0, idx).Trim();
				hp.val = s.Substring(idx + 1).Trim();
			}
			else
			{
				hp.name = s;
				hp.val = null;
			}
			return hp;
		}
		public static bool IsParam(string s)
		{
			int idx = s.IndexOf('=');
			if (idx > 0)
			{
				return true;
			}
			return false;
		}
	}
}
