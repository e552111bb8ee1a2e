using System;

namespace BelbeVo
{
	/// <summary>
	/// A state message of the softphone for the display; Hangup is set when the call has ended.
	/// </summary>
	internal class SIPStateChangeEventArg : EventArgs
	{
		private string message;
		private bool hangup;

		public SIPStateChangeEventArg(string message, bool hangup)
		{
			this.message = message;
			this.hangup = hangup;
		}

		public string Message
		{
			get { return message; }
		}

		public bool Hangup
		{
			get { return hangup; }
		}
	}
}
