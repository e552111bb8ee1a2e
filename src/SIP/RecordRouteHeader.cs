namespace SIP
{
	/// <summary> RecordRouteHeader contains routes that are provided by SIP proxies.
	/// </summary>
	public class RecordRouteHeader:RouteHeader
	{
		public RecordRouteHeader(string data):base(data)
		{
			// Replaces the Route type set by the base constructor, which has already parsed the
			// URIs.
			type = HeaderType.RecordRoute;
		}
		public override string ToString()
		{
			return "Record-Route: " + HeaderValue;
		}
	}
}
