using System;

namespace BelbeVo.Debug
{
	/// <summary>
	/// The program's debug log: one shared instance, each Write one time-stamped line on the console.
	/// </summary>
	public class MyDebug
	{
		private static MyDebug instance = null;
		private static object sync = new object();

		private MyDebug()
		{
		}

		public static MyDebug GetInstance()
		{
			lock (sync)
			{
				if (instance == null) instance = new MyDebug();
				return instance;
			}
		}

		public void Write(string message)
		{
			lock (sync)
			{
				Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
			}
		}
	}
}
