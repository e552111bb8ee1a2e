namespace SIP
{
	/// <summary>
	/// Information about a proxy, but independent from a UA
	/// </summary>
	public class Proxy
	{
		public string host;
		public int port;

		public Proxy(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

	}
}
