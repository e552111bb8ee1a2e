namespace SIP
{
	using System;
	/// <summary> SIP MaxForwardsHeader implementations parses the header value and
	/// provides methods to query the value.
	/// </summary>
	public class MaxForwardsHeader:Header
	{
		private int maxForwards;
		public MaxForwardsHeader(string data)
		{
			type = HeaderType.MaxForwards;
			// Non-numeric text is rethrown as HeaderException; any Int32 value, negative included,
			// is kept as parsed.
			try
			{
				maxForwards = System.Int32.Parse(data);
			}
			catch (System.FormatException)
			{
				throw new HeaderException("Invalid Max-Forwards header");
			}
		}
		public override string ToString()
		{
			return "Max-Forwards: " + maxForwards;
		}
	}
}
