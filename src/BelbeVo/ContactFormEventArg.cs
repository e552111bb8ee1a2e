using System;

namespace BelbeVo
{
	/// <summary>
	/// A number chosen to call; SpeedDial places the call at once.
	/// </summary>
	public class ContactFormEventArg : EventArgs
	{
		public string Number;
		public bool SpeedDial;
	}
}
