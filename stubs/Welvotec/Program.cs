// Starts the stand-in of the calling service (see WelvotecServer.cs).
using System;
using System.IO;
using System.Threading;

namespace Welvotec
{
	class Program
	{
		/// <summary>Welvotec.exe [port [seed file]]; runs until it is stopped (Ctrl+C or kill).</summary>
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 18100;
			string seed = args.Length > 1 ? args[1] : Path.Combine(WelvotecServer.Folder, "seed.txt");
			new WelvotecServer(port, seed, Path.Combine(WelvotecServer.Folder, "www")).Start();
			Console.WriteLine("Welvotec stand-in on port " + port + "; set http_proxy=http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
