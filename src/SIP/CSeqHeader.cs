/*
 * Splits a CSeq value at its first space into a number and a method, e.g. "314 INVITE" gives seq
 * 314 and method INVITE.
 */
namespace SIP
{
	using System;
	public class CSeqHeader:Header
	{
		public int seq;
		public string method;
		public CSeqHeader(string data)
		{
			int idx;
			type = HeaderType.CSeq;
			idx = data.IndexOf(' ');
			if (idx < 0)
			{
				throw new HeaderException("Invalid CSeq value");
			}
			seq = System.Int32.Parse(data.Substring(0, idx).Trim(' '));
			method = data.Substring(idx + 1).Trim(' ');
		}
		public override string ToString()
		{
			return "CSeq: " + seq + " " + method;
		}
	}
}
