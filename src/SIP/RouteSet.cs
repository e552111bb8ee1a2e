/*
 * Keeps an ordered list of route URIs and renders it as a single Route header. Once Final is set,
 * AddFirst and AddLast log and ignore any further change.
 */
using System;
using System.Collections;

namespace SIP
{
	/// <summary>
	/// Maintain a route set
	/// </summary>
	public class Route
	{
		// The URI for this route
		private URI uri;

		public Route(URI uri)
		{
			this.uri = uri;
		}
		
		public URI Uri
		{
			get
			{
				return uri;
			}
			
			set
			{
				uri = value;
			}
		}
		
		public bool Lr
		{
			get
			{
				return uri.HasParameter("lr");
			}
			
			// The lr parameter is added only when absent, so setting Lr twice leaves a single
			// parameter. The assigned value is never read, so setting false does not remove it.
			set
			{
				URI.Param param;
				if (uri.FindParameter("lr", out param))
				{
					Logger.Debug("Route URI already had lr parameter");
					return;
				}
				uri.AddParameter("lr", null);
			}
		}
	}

	public class RouteSet
	{
		private ArrayList routeSet;
		private bool final;
		
		public RouteSet()
		{
			routeSet = new ArrayList();
			final = false;
		}
		
		public void AddLast(URI uri)
		{
			if (final)
			{
				Logger.Log(LogLevel.NOTICE, "Attempt to modify finalized route");
				return;
			}
			routeSet.Add(new Route(uri));
		}
				
		public void AddFirst(URI uri)
		{
			if (final)
			{
				Logger.Log(LogLevel.NOTICE, "Attempt to modify finalized route");
				return;
			}
			routeSet.Insert(0, new Route(uri));
		}
		
		public string Header
		{
			get
			{
				// An empty set still yields the bare prefix "Route: ", and two routes give "Route:
				// <a>, <b>".
				string s = "Route: ";
				bool first = true;
				foreach (Route r in routeSet)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						s = s + ", ";
					}
					s = s + "<" + r.Uri + ">";
				}
				return s;
			}
		}
		
		public int Count
		{
			get
			{
				return routeSet.Count;
			}
		}
		
		public bool Final
		{
			get
			{
				return final;
			}
			
			set
			{
				final = value;
			}
		}
	}
}
