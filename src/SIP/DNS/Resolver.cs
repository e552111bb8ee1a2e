/*
 * Resolves names in three ways: through the DNSLookup.DNS wrapper around the platform DNS API for
 * PTR and SRV records, through the system Dns.Resolve for addresses, and through Query, which
 * sends a Request built by the wire-format classes over UDP to the configured resolver and parses
 * the reply with Response.Parse. ResolveSRV chains an SRV lookup with ResolveA for each target and
 * keeps the results ordered by priority. Static helpers split dotted names into labels and check
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;


namespace SIP.DNS {
  /** This class is used to resolve DNS queries*/
  public class Resolver {
    #region Private Members
    /// <summary>
    /// Next transaction ID; ResolveCNAME takes and increments it under a lock, and as a ushort it
    /// wraps from 65535 to 0.
    /// </summary>
    private ushort transId;
    private string resolver;

    /// <summary>
    /// Destination for Query; it stays null when the constructor receives a null resolver.
    /// </summary>
    private IPEndPoint resolverEP;

    private ArrayList pending;

    private Cache cache;

    private DNSLookup.DNS dns;
    #endregion
    
    #region Public Constructors
    /// <summary>
    /// resolver must be a numeric IP literal, since IPAddress.Parse takes no host names; 53 is the
    /// DNS port.
    /// </summary>
    public Resolver(string resolver) {
      this.resolver = resolver;
      if (resolver != null)
	resolverEP = new IPEndPoint(IPAddress.Parse(resolver), 53);
      dns = new DNSLookup.DNS();
    }

    #endregion Public Constructors
    

    #region Public Static Methods

    /// <summary>
    /// Scans from the right and fills the array from its end. Example: "a.b.c" counts 3 parts; the
    /// dot at index 3 stores "c", the dot at index 1 stores "b" (Substring(2, 1)), and the
    /// remaining prefix stores "a". Null or empty input returns null.
    /// </summary>
    public static string[] SplitHost(string host) {
      int n, parts;
      string[] domain;

      if (host == null || host.Length == 0)
	return null;

      parts = 1;
      for (n = 0; n < host.Length; n++) {
	if (host[n] == '.')
	  parts ++;
      }

      domain = new string[parts];

      int current = -1;
      int currentPart = domain.Length - 1;

      for (n = host.Length - 1; n >= 0; n--) {
	if (host[n] == '.') {
	  if (current >= 0) 
	    domain[currentPart--] = host.Substring(n + 1, current - n - 1);
	  else
	    domain[currentPart--] = host.Substring(n + 1);
	  
	  current = n;
	}
      }

      if (current > 0) 
	domain[currentPart] = host.Substring(0, current);
      else
	domain[currentPart] = host.Substring(0);

      return domain;
    }

    /// <summary>
    /// Needs exactly four labels, each an integer from 0 to 255; ["1","2","3","4"] passes, and
    /// ["1","2","3","x"] fails through the FormatException path.
    /// </summary>
    public static bool IsIPv4(string[] host) {
      if (host.Length != 4)
	return false;

      for (int i = 0; i < 4; i++) {
	try {
	  int p;

	  p = int.Parse(host[i]);
	  
	  if (p < 0 || p > 255)
	    return false;
	  
	} catch (FormatException) {
	  return false;
	}
      }

      return true;
    }

    /// <summary>
    /// Accepts only letters, digits, '-' and '_'; an empty label passes.
    /// </summary>
    public static bool IsValidSubDomain(string sub) {
      for (int i = 0; i < sub.Length; i++) {
	if (sub[i] != '-' && sub[i] != '_' && !Char.IsLetter(sub, i) && !Char.IsDigit(sub, i))
	  return false;
      }
				
      return true;
    }

    /// <summary>
    /// The 255 total counts label characters only, not dots or length bytes.
    /// </summary>
    public static bool IsValidDomain(string[] domain) {
      int l = 0;

      for (int i = 0; i  < domain.Length; i++) {
	if (domain[i].Length > 63) {
	  return false;
	}

	if (IsValidSubDomain(domain[i]) == false)
	  return false;

	l += domain[i].Length;

	if (l > 255)
	  return false;
      }

      return true;
    }

    /// <summary>
    /// Lowercases one character at a time with Char.ToLower.
    /// </summary>
    public static string NormalizeSubDomain(string sub) {
      string normalized;
      int i;

      normalized = "";
      
      for (i = 0; i < sub.Length; i++) {
	normalized += Char.ToLower(sub[i]);
      }

      return normalized;
    }

    #endregion Public Static Methods

    #region Public Methods

    /// <summary>
    /// Sends one UDP datagram from an ephemeral local port and waits up to 1000 ms for one reply.
    /// It returns null on a receive timeout or socket error (len stays -1), on an empty reply, or
    /// when parsing throws DNSException; a send failure closes the socket and rethrows. The
    /// 65535-byte buffer holds any UDP payload.
    /// </summary>
    public Response Query(Request request) {
      Socket s;
      EndPoint from;
      int len;
      byte[] buffer;

      buffer =  new byte[65535];

      s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
      s.Bind(new IPEndPoint(IPAddress.Parse("0.0.0.0"), 0));
      
      try {
	s.SendTo(request.Build(), resolverEP);
      } catch {
	s.Close();
	throw;
      }
      
      from = resolverEP;
      s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);
      
      len = -1;

      try {
	len = s.ReceiveFrom(buffer, ref from);
      } catch (SocketException e) {
	Console.WriteLine("Exception: " + e.NativeErrorCode);
      }

      s.Close();

      if (len > 0) {
	Console.WriteLine("Got {0} bytes response", len);
        
	try {
	  return Response.Parse(buffer, len);
	} catch (DNSException) {}
      }

      return null;
    }

    /// <summary>
    /// A host that Util.IsIPv4 accepts is parsed directly into a one-address entry without a
    /// lookup; otherwise Dns.Resolve is used, and a SocketException is logged and gives null.
    /// </summary>
    public IPHostEntry ResolveA(string host) {
      IPHostEntry hostInfo;

      Logger.Debug("Resolving '" + host + "'");

      if (Util.IsIPv4(host)) {
	hostInfo = new IPHostEntry();
	hostInfo.AddressList = new IPAddress[1];
	hostInfo.AddressList[0] = IPAddress.Parse(host);

	return hostInfo;
      }

      try { 
	hostInfo = Dns.Resolve(host);
      }
      catch (SocketException e) {
	Logger.Log(LogLevel.NOTICE, "Failed to resolve host: " + e.Message);
	return null;
      }

      return hostInfo;
    }

    /// <summary>
    /// Reverses the four octets under in-addr.arpa, so a.b.c.d is looked up as
    /// d.c.b.a.in-addr.arpa. Returns the host name from the first PTR record, or null when there is
    /// none.
    /// </summary>
    public string ResolvePTR(string ip) {
      IEnumerator enumerator;
      byte[] b = IPAddress.Parse(ip).GetAddressBytes();

      enumerator = dns.Lookup(b[3] + "." + b[2] + "." + b[1] + "." + b[0] + ".in-addr.arpa", (ushort)DNSLookup.DNS_TYPE.DNS_TYPE_PTR, (uint)DNSLookup.DNS_QUERY.DNS_QUERY_STANDARD);
      
      while (enumerator.MoveNext()) {
	DNSLookup.DNS_WRAPPER wrapper;
	
	wrapper = (DNSLookup.DNS_WRAPPER)enumerator.Current;
	
	if (wrapper.dnsType == (int)DNSLookup.DNS_TYPE.DNS_TYPE_PTR) {
	  DNSLookup.DNS_PTR_DATA data;

	  data = (DNSLookup.DNS_PTR_DATA)wrapper.dnsData;
	  return data.pNameHost;
	} // if
      } // while
      
      return null;
    }
    public IPAddress ResolveCNAME(string host) {
      string[] domain;
      Request req;

      domain = SplitHost(host);
      
      if (domain == null)
	return null;
      
      if (!IsValidDomain(domain))
	return null;

      // The lock gives concurrent callers distinct transaction IDs.
      lock (this) {
	req = new Request(transId++);
      }
      
      req.question = new Question(domain, Question.Type.PTR, Question.Class.IN);
      req.header.qdcount = 1;



      Query(req);

      return null;
    }

    /// <summary>
    /// Each SRV target is resolved with ResolveA; targets with no address are skipped, and only the
    /// first address is kept. Returns null, not an empty array, when nothing is left.
    /// </summary>
    public SRVInfo[] ResolveSRV(string host) {
      ArrayList al;
    
      al = new ArrayList();

      IEnumerator enumerator;

      IPHostEntry hostInfo;

      enumerator = dns.Lookup(host, (ushort)DNSLookup.DNS_TYPE.DNS_TYPE_SRV, (uint)DNSLookup.DNS_QUERY.DNS_QUERY_STANDARD);

      while(enumerator.MoveNext()) {
	DNSLookup.DNS_WRAPPER wrapper;

	wrapper = (DNSLookup.DNS_WRAPPER)enumerator.Current;

	if (wrapper.dnsType == (int)DNSLookup.DNS_TYPE.DNS_TYPE_SRV) {
	  DNSLookup.DNS_SRV_DATA srv;
	  SRVInfo info;
	  int i;

	  srv = (DNSLookup.DNS_SRV_DATA)wrapper.dnsData;

	  hostInfo = ResolveA(srv.pNameNext);
	  
	  if (hostInfo == null || hostInfo.AddressList.Length == 0)
	    continue;

	  info = new SRVInfo(srv.wPriority, srv.wWeight, srv.wPort, srv.pNameNext, hostInfo.AddressList[0]);

	  // Inserts before the first entry with a strictly higher priority value, so the list stays in
	  // ascending priority order and equal priorities keep their arrival order. Example: entries
	  // with priorities 10 and 20 plus a new 10 give 10, 10, 20.
	  for (i = 0; i < al.Count; i++) {
	    if (((SRVInfo)al[i]).priority > srv.wPriority) {
	      al.Insert(al.IndexOf(al[i]), info);
	      break;
	    } 
	  }

	  if (i >= al.Count)
	    al.Add(info);
	}
      }
     
      if (al.Count > 0) {
	return (SRVInfo[])al.ToArray(typeof(SRVInfo));
      } else {
	return null;
      }
    }

    #endregion Public Methods

    #region Properties

    #endregion Properties
  }


  /// <summary>
  /// Holds one resolved SRV target; addr is the first address ResolveA returned for target.
  /// </summary>
  public class SRVInfo {
    #region Public Constructors
    public SRVInfo(UInt16 priority, UInt16 weight, UInt16 port, string target, IPAddress addr) {
      this.priority = priority;
      this.weight = weight;
      this.port = port;
      this.target = target;
      this.addr = addr;
    }

    public SRVInfo() {
    }
    #endregion

    #region Public Methods
    public void Dump() {
      Console.WriteLine("------ SRV ------");
      Console.WriteLine("Priority: " + priority);
      Console.WriteLine("  Weight: " + weight);
      Console.WriteLine("    Port: " + port);
      Console.WriteLine("  Target: " + target);
      if (addr != null)
	Console.WriteLine("    Addr: " + addr);
    }
    #endregion

    #region Public Members
    public UInt16 priority;
    public UInt16 weight;
    public UInt16 port;
    public string target;
    public IPAddress addr;
    #endregion
  }

}
