namespace SIP
{
	using System;
	using System.IO;
	using System.Text;
	/// <summary>
	/// Writes each whole SIP message, with its direction and time, to a file.
	/// </summary>
	public class MessageLogger
	{
		private string file;
		public MessageLogger(string file)
		{
			this.file = file;
		}
		public void LogReceived(Message msg)
		{
			Write("Received", msg);
		}
		public void LogSent(Message msg)
		{
			Write("Sent", msg);
		}
		private void Write(string direction, Message msg)
		{
			// Assemble sets an empty body where there is none: keep the message as it was
			byte[] body = msg.body;
			string text = "--- " + direction + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n"
				+ Encoding.ASCII.GetString(msg.Assemble()) + "\r\n";
			msg.body = body;
			lock (this)
			{
				try
				{
					File.AppendAllText(file, text);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
