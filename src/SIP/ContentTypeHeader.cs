/*
 * Splits a Content-Type value at its first semicolon into the media type and a list of HeaderParam
 * entries, e.g. "application/sdp;charset=x" gives content application/sdp and one charset
 * parameter. parameters stays null when there is no semicolon, which FindParameter treats as no
 * match, and ToString writes only the media type.
 */
namespace SIP
{
	using System;
	public class ContentTypeHeader:Header
	{
		public string content;
		public System.Collections.ArrayList parameters;
		public ContentTypeHeader(string data)
		{
			type = HeaderType.ContentType;
			int idx = data.IndexOf(';');
			if (idx >= 0)
			{
				content = data.Substring(0, idx);
				Tokenizer tok = new Tokenizer(data.Substring(idx + 1));
				parameters = new System.Collections.ArrayList();
				while (tok.HasMore)
				{
					HeaderParam param = HeaderParam.Parse(tok.Next(';'));
					parameters.Add(param);
				}
			}
			else
			{
				content = data;
			}
		}
		public override string ToString()
		{
			return "Content-Type: " + content;
		}
		public HeaderParam FindParameter(string name)
		{
			if (parameters == null)
			{
				return null;
			}
			foreach(HeaderParam param in parameters)
			{
				if (param.name.Equals(name))
				{
					return param;
				}
			}
			return null;
		}
	}
}
