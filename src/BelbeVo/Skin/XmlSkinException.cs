using System;

namespace BelbeVo.Skin
{
	/// <summary>
	/// A skin that cannot be read or names something the program does not know.
	/// </summary>
	public class XmlSkinException : Exception
	{
		public XmlSkinException(string message) : base(message)
		{
		}
	}
}
