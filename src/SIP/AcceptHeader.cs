namespace SIP
{
	using System;
	/// <summary> AcceptHeader parses and holds the content types listed in the
	/// SIP Accept header.
	/// </summary>
	public class AcceptHeader : Header
	{
		private AcceptType[] types;
		public AcceptHeader(string data)
		{
			type = HeaderType.Accept;
			types = AcceptType.ParseAll(data);
		}
		public override string ToString()
		{
			string result = "Accept: ";
			for (int i = 0; i < types.Length; i++)
			{
				if (i > 0)
				{
					result += ", ";
				}
				result += types[i].type + "/" + types[i].subType;
			}
			return result;
		}
	}
	
	// simple class to hold accepted content type
	public class AcceptType
	{
		public string type;
		public string subType;
		/// <summary> Create an <code>AcceptType</code> from a strings.
		/// 
		/// </summary>
		/// <param name="type">Type, eg. "application"
		/// </param>
		/// <param name="subType">SubType, eg. "sdp"
		/// </param>
		public AcceptType(string type, string subType)
		{
			this.type = type;
			this.subType = subType;
		}
		private static AcceptType Parse(string str)
		{
			int idx = str.IndexOf('/');
			if (idx < 0)
			{
				throw new HeaderException("Invalid Accept type");
			}
			string type = str.Substring(0, idx);
			str = str.Substring(idx + 1);
			idx = str.IndexOf(';');
			string subType;
			if (idx > 0)
			{
				subType = str.Substring(0, idx);
			}
			else
			{
				subType = str;
			}
			return new AcceptType(type, subType);
		}
		public static AcceptType[] ParseAll(string str)
		{
			int idx;
			AcceptType a;
			System.Collections.ArrayList v = new System.Collections.ArrayList();
			do 
			{
				idx = str.IndexOf(',');
				if (idx < 0)
				{
					a = Parse(str.Trim());
				}
				else
				{
					a = Parse(str.Substring(0, idx).Trim());
					str = str.Substring(idx + 1);
				}
				if (a == null)
				{
					break;
				}
				v.Add(a);
			}
			while (idx >= 0);
			AcceptType[] types = new AcceptType[v.Count];
			for (idx = 0; v.Count > 0; idx++)
			{
				types[idx] = (AcceptType) v[0];
				v.RemoveAt(0);
			}
			return types;
		}
	}
}
