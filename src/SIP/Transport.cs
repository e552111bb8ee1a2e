/*
 * Base for transports: subclasses start, stop, send a message to an address and port, and report
 * reliability; protocol and interface stay null unless a subclass sets them.
 */
using System.Net;

namespace SIP {
    public abstract class Transport {
	protected int port;
	protected string protocol;
	protected string iface;
	
	public abstract int LocalPort { get; }
	public abstract bool Reliable { get; }
	public abstract bool Start();
	public abstract bool Stop();
	public abstract bool Send(IPAddress ip, int port, Message msg);
	public abstract bool HandlesPort(int port);

	public Transport() {
	    protocol = null;
	    iface = null;
	    port = 0;
	}
	
	public string Protocol {
	    get {
		return protocol;
	    }
	}

	public string Iface {
	    get {
		return iface;
	    }
	}
    }
}
