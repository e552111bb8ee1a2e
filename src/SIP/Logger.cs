namespace SIP
{
	using System;
	using System.Collections;
	/// <summary>
	/// Sends each message, with its time and level, to every module added.
	/// </summary>
	public class Logger
	{
		private static ArrayList modules = new ArrayList();
		public static void AddModule(LogModule module)
		{
			lock (modules)
			{
				modules.Add(module);
			}
		}
		public static void Debug(string msg)
		{
			Log(LogLevel.DEBUG, msg);
		}
		public static void Log(LogLevel level, string msg)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + ": " + msg;
			lock (modules)
			{
				foreach (LogModule module in modules)
				{
					module.Log(line);
				}
			}
		}
	}
}
