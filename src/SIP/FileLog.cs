namespace SIP
{
	using System;
	using System.IO;
	/// <summary>
	/// Appends each log line to a file.
	/// </summary>
	public class FileLog : LogModule
	{
		private string file;
		public FileLog(string file)
		{
			this.file = file;
		}
		public void Log(string msg)
		{
			lock (this)
			{
				try
				{
					File.AppendAllText(file, msg + Environment.NewLine);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
