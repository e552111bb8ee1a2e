/*
 * Extracts each angle-bracketed URI from a Route value into routes and rejoins them as "<uri>,
 * <uri>".
 */
namespace SIP
{
	using System;
	public class RouteHeader:Header
	{
		public System.Collections.ArrayList routes;
		public RouteHeader(string data)
		{
			type = HeaderType.Route;
			routes = new System.Collections.ArrayList();
			int index;
			URI nextUri;

			int startUriIndex = -1;
			int endUriIndex = -1;
			int state = 0;

			// States are 0 plain, 1 inside quotes, 2 just after '<', 3 inside a URI. For "<u1>,
			// <u2>", '<' at 0 enters 2, 'u' at 1 sets start 1 and enters 3, and '>' at 3 sets end
			// 2 and parses "u1". Text outside brackets, including a bare URI, adds nothing.
			for(index = 0; index < data.Length; index++)
			{        
				switch(state)
				{
					case 0:
					{

						if(data[index] == '"')
						{
							// start of escaped text
							state = 1;

						}
						else if(data[index] == '<')
						{
							state = 2;
						}

						continue;
					}

					case 1:            
					{
						if(data[index] == '"')
						{
							// end of escaped text
							state = 0;
						}

						continue;
					}            
				        
					case 2:
					{
						if(data[index] == '>')
						{
							// end of uri
							state = 0;
						}
						else
						{
							startUriIndex = index;
							state = 3;
						}

						continue;
					}

					case 3:
					{
						break;
					}
				} //case
			


				// Only reached in state 3, so an unterminated "<u1" adds no route and raises no
				// error. A URIException fails the whole header.
				if(data[index] == '>' )
				{
					endUriIndex = index - 1;

					try 
					{
						string str = data.Substring(startUriIndex, endUriIndex - startUriIndex + 1);

						Console.WriteLine("Parsing: '" + str + "'");
						nextUri = URI.Parse(str);
					}	
					catch(URIException e)
					{
						throw new HeaderException("Failed to parse URI: " + e.Message);
					}
					
					routes.Add(nextUri);

					// set our state to back of the loop so we pick up another URI
					state = 0;
				}



			} // for
		}
		/// <summary>
		/// Shared with RecordRouteHeader, which puts its own prefix in front.
		/// </summary>
		public string HeaderValue
		{
			get
			{
				string res = "";
				for (int i = 0; i < routes.Count; i++)
				{
					if (i > 0)
					{
						res += ", ";
					}
					res += "<" + (URI) routes[i] + ">";
				}
				return res;
			}
		}
		public override string ToString()
		{
			return "Route: " + this.HeaderValue;
		}
	}
}
