/*
 * Central SIP user agent that owns the call list, the registrations, the transports, the
 * transaction table and a scheduler, and routes events between them and a UI callback. Public
 * calls such as StartCall, Register or SendIM check that the agent is running and hand off to the
 * UAC or UAS objects, while transaction results come back through the Outbound*, RegisterCompleted
 * and RequestTimeout methods, which update call or registration state and then notify the UI.
 * Start must be called before any of these act. Stop hangs up calls and unregisters, then waits
 * for replies or a five-second timer before stopping transports and the scheduler. Digest
 * challenges are answered by rebuilding and resending the original request once.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Threading;

using SIP.SDP;
using SIP.DNS;
using RTP;

namespace SIP
{
    public class UA
    {
	/// <summary>
	/// Server and client halves of the agent; both are built with a reference back to this object.
	/// </summary>
	public UAS uas;
	public UAC uac;
	public UAConfig config;
	public UICallback uiCallback;
	public Transactions transactions;
	public Resolver resolver;
	/// <summary>
	/// True between Start and Stop; most public entry points refuse to act while it is false.
	/// </summary>
	public bool running;
	/// <summary>
	/// Set by Stop while an orderly shutdown waits for calls and registrations to drain; cleared by
	/// Shutdown so that teardown runs at most once.
	/// </summary>
	public bool shutdown;
	public Scheduler sched;
	public Registrations regs;

	private ArrayList transports;
	private ArrayList calls;
	/// <summary>
	/// Counter for local call ids; NextCallId post-increments it, so the first id handed out is 0.
	/// </summary>
	private int callId;
	/// <summary>
	/// Creation time, whose ticks seed tags and Call-IDs so that values differ across agent
	/// instances.
	/// </summary>
	private DateTime created;
	private Mutex mutex;
	/// <summary>
	/// Null when config.logMessages is null, so LogReceived and LogSent do nothing.
	/// </summary>
	private MessageLogger msgLog;

	public UA(UAConfig config, string resolverIP, UICallback uiCallback)
	{
	    this.config = config;
	    this.uiCallback = uiCallback;
	    uas = new UAS(this);
	    uac = new UAC(this);
	    transports = new ArrayList();
	    transactions = new Transactions(this);
	    if (config.logMessages != null) {
		msgLog = new MessageLogger(config.logMessages);
	    } else {
		msgLog = null;
	    }
	    if (config.logFile != null) {
		// Adds the file log to the static Logger, not to this instance, so the module applies to
		// all logging in the process.
		Logger.AddModule(new FileLog(config.logFile));
	    }
	    calls = new ArrayList();
	    created = DateTime.Now;
	    resolver = new Resolver(resolverIP);
	    running = false;
	    shutdown = false;
	    sched = new Scheduler();
	    mutex = new Mutex(false);
	    regs = new Registrations();
	}

	/// <summary>
	/// The MESSAGE method is listed only when config.allowIM is set, matching the check in SendIM.
	/// </summary>
	public string AllowHeader
	{
	    get {
		string result = "Allow: INVITE, ACK, CANCEL, BYE, OPTIONS";
		if (config.allowIM) {
		    result = result + ", MESSAGE";
		}
		return result;
	    }
	}

	/// <summary>
	/// Callers must pair every Lock with an Unlock on the same thread, because ReleaseMutex fails
	/// when the calling thread does not own the mutex.
	/// </summary>
	public void Lock()
	{
	    mutex.WaitOne();
	}

	public void Unlock()
	{
	    mutex.ReleaseMutex();
	}

	public void LogReceived(Message msg)
	{
	    if (msgLog != null) {
		msgLog.LogReceived(msg);
	    }
	}

	public void LogSent(Message msg)
	{
	    if (msgLog != null) {
		msgLog.LogSent(msg);
	    }
	}

	/// <summary>
	/// Does nothing once running, or while a shutdown is pending, so a stopping agent cannot be
	/// restarted before Shutdown clears the flag. The scheduler is started before any transport.
	/// </summary>
	public void Start()
	{
	    if (running || shutdown) {
		return;
	    }
	    sched.Start(this);
	    foreach (Transport t in transports) {
		t.Start();
	    }
	    running = true;
	}

	/// <summary>
	/// Fires five seconds after Stop. If replies have already driven shutdown to completion the
	/// flag is clear and the callback does nothing.
	/// </summary>
	public class ShutdownCallback: SchedCallback
	{
	    public void Callback(object arg, Scheduler scheduler)
	    {
		UA ua = (UA)arg;
		if (!ua.shutdown) {
		    return;
		}
		ua.Shutdown();
	    }
	}

	/* Shutdown and cleanup */
	private void Shutdown()
	{
	    // Clearing the flag first makes later calls from TryShutdown or ShutdownCallback no-ops.
	    if (!shutdown) {
		return;
	    }
	    Logger.Log(LogLevel.NOTICE, "SIP UA shutdown");
	    shutdown = false;
	    foreach (Transport t in transports) {
		t.Stop();
	    }
	    sched.Stop();
	}

	private void TryShutdown()
	{
	    // Shuts down only once every call is gone and every registration has been removed, which
	    // happens as un-REGISTER replies arrive.
	    if (calls.Count == 0 && regs.Count == 0) {
		Shutdown();
	    }
	}

	/* Do a clean shutdown of the UA.
	 * Local state is wiped clean, but we'll wait for
	 * remote messages to arrive for a while */
	public void Stop() {
	    if (!running) {
		return;
	    }
	    running = false;
	    shutdown = true;
	    if (calls.Count == 0 && regs.Count == 0) {
		Shutdown();
		return;
	    }
	    // HangUp removes the call from the list before anything else, so calls[0] is a new call on
	    // each pass and the loop ends.
	    while (calls.Count > 0) {
		HangUp((Call)calls[0]);
	    }

	    Logger.Debug("Registrations: " + regs.Count);
	    foreach (Registration reg in regs.All) {
		// UnRegister sends a REGISTER with expiry 0; its 200 reply makes RegisterCompleted remove
		// the registration and call TryShutdown.
		UnRegister(reg.uri);
	    }
	    // Fallback so that shutdown still happens if some registrars never answer.
	    sched.ScheduleEvent(DateTime.Now.AddSeconds(5), new ShutdownCallback(), this);
	}

	/* Brutal shutdown, for termination */
	public void AgressiveStop()
	{
	    // Unlike Stop, this sends no un-REGISTER, does not set shutdown and does not wait for
	    // replies; transports and the scheduler stop immediately.
	    running = false;
	    while (calls.Count > 0) {
		HangUp((Call)calls[0]);
	    }
	    foreach (Transport t in transports) {
		t.Stop();
	    }
	    sched.Stop();
	}


	public string AdvertiseAddress(bool doNAT)
	{
	    // The configured NAT address is used only when the caller asks for it. Otherwise the local
	    // address comes from the UDP transport's discovery routine.
	    if (doNAT && config.natIP != null) {
		return config.natIP;
	    } else {
		return TransportUDP.DiscoverLocalAddr("0.0.0.0");
	    }
	}

	/* Remove a registration, and cancel associated timer in Scheduler */
	public void RemoveRegistration(Registration reg)
	{
	    if (reg.schedId >= 0) {
		sched.Cancel(reg.schedId);
		reg.schedId = -1;
	    }
	    regs.Remove(reg);
	}

	/* Perform an SRV or A lookup on host for proto.
	 * If the SRV lookup fails, fall back to an A lookup. */
	public IPAddress SRVLookup(string host, string proto)
	{
	    int i;
	    IPAddress addr;
	    IPHostEntry server;

	    // For a host name, queries the SIP SRV name for the protocol, e.g.
	    // "_sip._udp.example.com", and takes the first record with a resolved address. IPv4
	    // literals skip SRV.
	    if (!Util.IsIPv4(host)) {
		SRVInfo[] srv = resolver.ResolveSRV("_sip._" + proto + "." + host);
		addr = null;
		if (srv != null && srv.Length > 0) {
		    for (i = 0; i < srv.Length; i++) {
			if (srv[i].addr != null) {
			    addr = srv[i].addr;
			    break;
			}
		    }
		}

	    } else {
		addr = null;
	    }
	    // Runs both when SRV gave nothing and for IPv4 literals, so an A lookup also returns a
	    // literal host as its own address. The result is null if both lookups fail.
	    if (addr == null) {
		server = resolver.ResolveA(host);
		if (server != null && server.AddressList.Length > 0) {
		    addr = server.AddressList[0];
		}
	    }
	    return addr;
	}

	/* Find out whether we need to send external or local IP.
	 * Examines proto and host to inspect to where we might
	 * want to send request.  */
	public bool ShouldNAT(string host, string proto)
	{
	    IPAddress addr = SRVLookup(host, proto);
	    // The external address is advertised when the target cannot be resolved or resolves
	    // outside the local network.
	    return (addr == null || !Network.AddrIsLocal(addr));
	}

	public int NextCallId()
	{
	    return callId++;
	}

	public void DumpTransactions()
	{
	    transactions.Dump();
	}

	public string CreateTag()
	{
	    return Util.GenerateGUID("" + created.Ticks);
	}

	public uint CreateSeq()
	{
	    // The CSeq start is a random value below 65536.
	    return Util.RandomUint16();
	}

	public string CreateCallId(string seed)
	{
	    return Util.GenerateGUID(seed + created.Ticks);
	}

	public void AddCall(Call call)
	{
	    // A negative id marks a call that has not been numbered yet, so calls added twice keep
	    // their first id.
	    if (call.id < 0) {
		call.id = NextCallId();
	    }
	    calls.Add(call);
	}

	public void RemoveCall(Call call)
	{
	    calls.Remove(call);
	}

	public Call FindCallByTransaction(int id)
	{
	    for (int i = 0; i < calls.Count; i++) {
		Call call = (Call)calls[i];
		if (call.transactionId == id) {
		    return call;
		}
	    }
	    return null;
	}

	public Call FindCall(string callId, string remoteTag, string localTag)
	{
	    // Builds a probe dialog from the three identifiers and relies on Dialog.Equals to match it
	    // against each call's dialog. The first match wins.
	    Dialog find = new Dialog(localTag, remoteTag, callId);
	    for (int i = 0; i < calls.Count; i++) {
		Call call = (Call)calls[i];
		if (find.Equals(call.dialog)) {
		    return call;
		}
	    }
	    return null;
	}

	public bool AddTransport(Transport t)
	{
	    transports.Add(t);
	    return true;
	}

	public Transport FindTransport(IPAddress ip, int port, string proto)
	{
	    for (int i = 0; i < transports.Count; i++) {
		Transport t = (Transport)transports[i];
		// Matching is by case-insensitive protocol name and HandlesPort; the ip argument is not
		// consulted.
		if (t.Protocol.ToLower().Equals(proto.ToLower()) &&
		    t.HandlesPort(port))
		{
		    return t;
		}
	    }
	    return null;
	}

	public bool IsRegistered(string uri)
	{
	    return (regs.Find(uri) != null);
	}

	public string BuildFrom(string display, string uri)
	{
	    if (display != null) {
		// The display name is quoted, e.g. "Alice" <sip:a@h>. Without one only the angle-bracketed
		// URI is returned.
		return "\"" + display + "\" <" + uri + ">";
	    } else {
		return "<" + uri + ">";
	    }
	}

	public string BuildContact(Address addr, bool doNAT, bool addInternal)
	{
	    string otherParams = "";
	    IPHostEntry hostEntry;
	    IPAddress natAddr = null;

	    // UDP is left implicit; any other transport is appended, e.g. ";transport=tcp".
	    if (!addr.transport.Equals("udp")) {
		otherParams += ";transport=" + addr.transport;
	    }
	    if (config.natIP != null) {
		// An unparseable natIP leaves natAddr null, which suppresses the internal parameter below.
		try {
		    natAddr = IPAddress.Parse(config.natIP);
		} catch (FormatException) {
		    natAddr = null;
		}
	    }
	    if (config.internalReg) {
		if (addInternal) {
		    hostEntry = Dns.GetHostByName(Dns.GetHostName());
		    // The internal address is added only when the host's first address differs from the
		    // NAT address, so a host that already owns the public address does not advertise
		    // itself twice.
		    if (natAddr != null && hostEntry != null && hostEntry.AddressList.Length > 0 &&
			config.natIP != null && !natAddr.Equals(hostEntry.AddressList[0]))
		    {
			otherParams += ";internal=" + hostEntry.AddressList[0];
		    }
		}
	    }
	    Transport t = FindTransport(null, 0, addr.transport);
	    // With no transport for the protocol, the address is returned as given and the computed
	    // parameters are dropped.
	    if (t == null) {
		return addr.ToString();
	    }
	    // Example: type "sip", user "alice", transport "tcp", local port 5060 gives
	    // "sip:alice@ADDR:5060;transport=tcp", where ADDR comes from AdvertiseAddress.
	    if (addr.user != null) {
		return addr.type + ":" + addr.user + "@" + AdvertiseAddress(doNAT) + ":" + t.LocalPort
		    + otherParams;
	    }
	    return addr.type + ":" + AdvertiseAddress(doNAT) + ":" + t.LocalPort
		+ otherParams;
	}

	/* Build a string for our Proxy-Authorization header
	 * to satisfy proxy challenge */
	private ProxyAuthorizationHeader BuildProxyAuthorizationHeader(Authorization auth, string alg,
	    string qop, string nonce, string method, string requestUri)
	{
	    string algorithm = "md5";
	    string A1 = "";
	    string A2 = "";
	    string response = "";
	    string qopvalue = "auth";
	    // The client nonce is derived from the server nonce, and is used only when the challenge
	    // carried qop.
	    string cnonce = Util.GenerateGUID(nonce);
	    MD5 md = new MD5CryptoServiceProvider();

	    if (alg != null) {
		algorithm = alg.ToLower();
	    }
	    // Only plain MD5 is computed; md5-sess and unknown algorithms yield null, so the caller
	    // gives up on the challenge.
	    if (algorithm.Equals("md5")) {
		A1 = auth.username + ":" + auth.realm + ":" + auth.passphrase;
	    } else if (algorithm.Equals("md5-sess")) {
		return null;
	    } else {
		return null;
	    }
	    if (qop != null) {
		qopvalue = qop.ToLower();
	    }
	    // The qop value is a comma list. Wrapping it in commas and stripping spaces lets "auth,
	    // auth-int" become ",auth,auth-int," and match ",auth,". A bare "auth-int" fails the match
	    // and returns null. With no qop, qopvalue keeps its default "auth" and A2 is still built.
	    if (("," + qopvalue.Replace(" ", "") + ",").IndexOf(",auth,") >= 0) {
		A2 = method + ":" + requestUri;
	    } else if (qopvalue.Equals("auth-int")) {
		Logger.Debug("No support for auth-int");
		return null;
	    } else {
		return null;
	    }
	    if (algorithm.Equals("md5")) {
		// Digest response is MD5 over hex(MD5(A1)) ":" nonce, then ":00000001:" cnonce ":auth"
		// only under qop, then ":" hex(MD5(A2)). The nonce count is always 1.
		string KD = Util.ToHex(md.ComputeHash(Encoding.ASCII.GetBytes(A1))) + ":" + nonce
		    + (qop != null ? ":00000001:" + cnonce + ":auth" : "")
		    + ":" + Util.ToHex(md.ComputeHash(Encoding.ASCII.GetBytes(A2)));
		byte[] hash = md.ComputeHash(Encoding.ASCII.GetBytes(KD));
		response = Util.ToHex(hash);
	    }

	    // Under a qop challenge the header carries qop, nc and cnonce, as the response hash does.
	    String authentication = "Proxy-Authorization: Digest";
	    authentication = authentication + " username=\"" + auth.username + "\"";
	    authentication = authentication + ", realm=\"" + auth.realm + "\"";
	    authentication = authentication + ", nonce=\"" + nonce + "\"";
	    authentication = authentication + ", uri=\"" + requestUri + "\"";
	    authentication = authentication + ", response=" + response;
	    if (qop != null) {
		authentication = authentication + ", qop=auth, nc=00000001, cnonce=\"" + cnonce + "\"";
	    }

	    // The header text is parsed back into a header object so it can be attached to a request
	    // like any received header.
	    return ((ProxyAuthorizationHeader)Header.Parse(authentication));
	}

	public void AddProxyAuthenticate(Call call, RequestMessage req)
	{
	    // Acts only for calls on which ProxyAuthenticate has stored a proxy challenge.
	    if (!call.srvProxyAuth) {
		return;
	    } 
	    config.Lock();
	    Authorization auth = config.FindAuthorization(call.srvRealm);
	    if (auth == null) {
		config.Unlock();
		return;
	    }
	    ProxyAuthorizationHeader proxAuth;
	    // An ACK reuses the first Proxy-Authorization header already on the call's INVITE. Other
	    // requests get a fresh response computed from the stored nonce, their own method and their
	    // own request URI.
	    if (req.method.Equals("ACK")) {
		proxAuth = (ProxyAuthorizationHeader)call.invite.FindHeader(Header.HeaderType.ProxyAuthorization, 1);
	    } else {
		proxAuth = BuildProxyAuthorizationHeader(auth, call.srvAlg,
		    call.srvQop, call.srvNonce, req.method, req.reqURI);
	    }
	    config.Unlock();
	    if (proxAuth != null) {
		req.AddHeaderLast(proxAuth);
	    }
	}

	public bool ProxyAuthenticate(UACTrans trans, ResponseMessage res)
	{
	    string realm, algorithm, nonce;
	    string qop;
	    Call call = null;

	    // A request that already carries Proxy-Authorization was retried once; returning false
	    // here stops an endless challenge loop.
	    if (trans.initReq.FindHeader(Header.HeaderType.ProxyAuthorization, 1) != null) {
		Logger.Debug("Already tried to authenticate");
		return false;
	    }
	    // INVITE transactions must belong to a known call, because the challenge is saved on the
	    // call for later requests in the dialog.
	    if (trans.invite) {
		call = FindCallByTransaction(trans.id);
		if (call == null) {
		    Logger.Debug("Could not find call for transaction");
		    return false;
		}
	    }
	    ProxyAuthenticateHeader challenge = (ProxyAuthenticateHeader)res.FindHeader(Header.HeaderType.ProxyAuthenticate, 1);
	    if (challenge == null) {
		Logger.Debug("No ProxyAuthenticate header to authenticate against");
		return false;
	    }
	    if (challenge.authType != ProxyAuthenticateHeader.Type.Digest) {
		Logger.Log(LogLevel.NOTICE, "Don't know how to handle proxy authenticate type: " +
		    challenge.authType);
		return false;
	    }
	    algorithm = ((ProxyAuthenticateDigestHeader)challenge).algorithm;
	    nonce = ((ProxyAuthenticateDigestHeader)challenge).nonce;
	    qop = ((ProxyAuthenticateDigestHeader)challenge).qop;
	    realm = ((ProxyAuthenticateDigestHeader)challenge).realm;
	    // The config lock is held while the credentials are looked up and read into the digest,
	    // and is released on both exits.
	    config.Lock();
	    Authorization auth = config.FindAuthorization(realm);
	    if (auth == null) {
		config.Unlock();
		return false;
	    }
	    ProxyAuthorizationHeader proxAuth = BuildProxyAuthorizationHeader(auth,
		    algorithm, qop, nonce, trans.initReq.method, trans.initReq.reqURI);
	    config.Unlock();
	    if (proxAuth == null) {
		return false;
	    }
	    if (call != null) {
		call.srvProxyAuth = true;
		call.srvAlg = ((ProxyAuthenticateDigestHeader)challenge).algorithm;
		call.srvNonce = ((ProxyAuthenticateDigestHeader)challenge).nonce;
		call.srvQop = ((ProxyAuthenticateDigestHeader)challenge).qop;
		call.srvRealm = ((ProxyAuthenticateDigestHeader)challenge).realm;
		CSeqHeader cseq = (CSeqHeader)trans.initReq.FindHeader(Header.HeaderType.CSeq, 1);
		// The retried request is a new transaction, so it takes the call's next local CSeq.
		cseq.seq = call.IncLocalSeq();
	    }
	    // The transaction is reset and the same request object, now carrying the credentials, is
	    // sent again under the same transaction.
	    trans.Reset();
	    trans.initReq.AddHeaderLast(proxAuth);
	    trans.LocalRequest(trans.initReq);
	    return true;
	}

	/* Build a string for our Authorization header
	 * to satisfy WWW-Authenticate challenge */
	private AuthorizationHeader BuildAuthorizationHeader(Authorization auth, string alg,
	    string qop, string nonce, string method, string requestUri)
	{
	    string algorithm = "md5";
	    string A1 = "";
	    string A2 = "";
	    string response = "";
	    string qopvalue = "auth";
	    string cnonce = Util.GenerateGUID(nonce);
	    MD5 md = new MD5CryptoServiceProvider();

	    if (alg != null) {
		algorithm = alg.ToLower();
	    }
	    // Same digest rules as the proxy variant; only the header name and the log messages
	    // differ.
	    if (algorithm.Equals("md5")) {
		A1 = auth.username + ":" + auth.realm + ":" + auth.passphrase;
	    } else if (algorithm.Equals("md5-sess")) {
		Logger.Debug("No support for md5-sess");
		return null;
	    } else {
		return null;
	    }
	    if (qop != null) {
		qopvalue = qop.ToLower();
	    }
	    if (("," + qopvalue.Replace(" ", "") + ",").IndexOf(",auth,") >= 0) {
		A2 = method + ":" + requestUri;
	    } else if (qopvalue.Equals("auth-int")) {
		Logger.Log(LogLevel.NOTICE, "No support for auth-int authentication");
		return null;
	    } else {
		return null;
	    }
	    if (algorithm.Equals("md5")) {
		string KD = Util.ToHex(md.ComputeHash(Encoding.ASCII.GetBytes(A1))) + ":" + nonce
		    + (qop != null ? ":00000001:" + cnonce + ":auth" : "")
		    + ":" + Util.ToHex(md.ComputeHash(Encoding.ASCII.GetBytes(A2)));
		byte[] hash = md.ComputeHash(Encoding.ASCII.GetBytes(KD));
		response = Util.ToHex(hash);
	    }

	    String authentication = "Authorization: Digest";
	    authentication = authentication + " username=\"" + auth.username + "\"";
	    authentication = authentication + ", realm=\"" + auth.realm + "\"";
	    authentication = authentication + ", nonce=\"" + nonce + "\"";
	    authentication = authentication + ", uri=\"" + requestUri + "\"";
	    authentication = authentication + ", response=" + response;
	    if (qop != null) {
		authentication = authentication + ", qop=auth, nc=00000001, cnonce=\"" + cnonce + "\"";
	    }

	    return ((AuthorizationHeader)Header.Parse(authentication));
	}

	/* Add an Authorization header to request,
	 * based on challenge we received from registrar */
	public void WWWAuthenticate(Call call, RequestMessage req)
	{
	    // Mirrors AddProxyAuthenticate for registrar or server challenges that WWWAuthenticate has
	    // stored on the call.
	    if (!call.srvWWWAuth) {
		return;
	    } 
	    config.Lock();
	    Authorization auth = config.FindAuthorization(call.srvRealm);
	    if (auth == null) {
		config.Unlock();
		return;
	    }
	    AuthorizationHeader authHeader;
	    if (req.method.Equals("ACK")) {
		authHeader = (AuthorizationHeader)call.invite.FindHeader(Header.HeaderType.Authorization, 1);
	    } else {
		authHeader = BuildAuthorizationHeader(auth, call.srvAlg,
		    call.srvQop, call.srvNonce, req.method, req.reqURI);
	    }
	    config.Unlock();
	    if (authHeader != null) {
		req.AddHeaderLast(authHeader);
	    }
	}

	/* Calculate an Authorization header based on challenge,
	 * and try transaction again. */
	public bool WWWAuthenticate(UACTrans trans, ResponseMessage res)
	{
	    string realm, algorithm, nonce;
	    string qop;
	    Call call = null;

	    // One attempt per request: if Authorization is already present the previous credentials
	    // were refused.
	    if (trans.initReq.FindHeader(Header.HeaderType.Authorization, 1) != null) {
		Logger.Debug("Already tried to WWW-authenticate");
		return false;
	    }
	    if (trans.invite) {
		call = FindCallByTransaction(trans.id);
		if (call == null) {
		    Logger.Debug("Could not find call for transaction");
		    return false;
		}
	    }
	    WWWAuthenticateHeader challenge = (WWWAuthenticateHeader)res.FindHeader(Header.HeaderType.WWWAuthenticate, 1);
	    if (challenge == null) {
		Logger.Debug("No WWWAuthenticate header to authenticate against");
		return false;
	    }
	    if (challenge.authType != WWWAuthenticateHeader.Type.Digest) {
		Logger.Log(LogLevel.NOTICE, "Don't know how to handle WWW authenticate type: " +
		    challenge.authType);
		return false;
	    }
	    algorithm = ((WWWAuthenticateDigestHeader)challenge).algorithm;
	    nonce = ((WWWAuthenticateDigestHeader)challenge).nonce;
	    qop = ((WWWAuthenticateDigestHeader)challenge).qop;
	    realm = ((WWWAuthenticateDigestHeader)challenge).realm;
	    realm = ((WWWAuthenticateDigestHeader)challenge).realm;
	    config.Lock();
	    Authorization auth = config.FindAuthorization(realm);
	    if (auth == null) {
		config.Unlock();
		return false;
	    }
	    AuthorizationHeader authHeader = BuildAuthorizationHeader(auth,
		    algorithm, qop, nonce, trans.initReq.method, trans.initReq.reqURI);
	    config.Unlock();
	    if (authHeader == null) {
		return false;
	    }
	    if (call != null) {
		call.srvWWWAuth = true;
		call.srvAlg = ((WWWAuthenticateDigestHeader)challenge).algorithm;
		call.srvNonce = ((WWWAuthenticateDigestHeader)challenge).nonce;
		call.srvQop = ((WWWAuthenticateDigestHeader)challenge).qop;
		call.srvRealm = ((WWWAuthenticateDigestHeader)challenge).realm;
		CSeqHeader cseq = (CSeqHeader)trans.initReq.FindHeader(Header.HeaderType.CSeq, 1);
		// Bumps CSeq before resending, for the same reason as in ProxyAuthenticate.
		cseq.seq = call.IncLocalSeq();
	    }
	    trans.Reset();
	    trans.initReq.AddHeaderLast(authHeader);
	    trans.LocalRequest(trans.initReq);
	    return true;
	}

	/* Called if we receive a 3xx response on outbound call.
	 * Will set up a new call, retaining references to the old one. */
	public void OutboundRedirect(UACTrans trans, ResponseMessage res)
	{
	    ContactHeader contact = (ContactHeader)res.FindHeader(Header.HeaderType.Contact, 1);

	    // A 3xx without a usable Contact is treated as a final failure of the call.
	    if (contact == null || contact.contacts.Length == 0) {
		OutboundCompleted(trans.id, res);
		return;
	    }
	    Call call = FindCallByTransaction(trans.id);
	    if (call == null) {
		Logger.Log(LogLevel.ERROR, "Could not find call to redirect");
		OutboundCompleted(trans.id, res);
		return;
	    }
	    // Each redirected call inherits the count plus one. A call reached through five hops is
	    // not redirected again: 0, 1, 2, 3 and 4 redirect, 5 stops.
	    if (call.redirect >= 5) {
		Logger.Log(LogLevel.NOTICE, "Too many redirects");
		OutboundCompleted(trans.id, res);
		return;
	    }
	    Logger.Log(LogLevel.NOTICE, "Redirecting call to " + contact.contacts[0].contact.uri);
	    // Only the first Contact is tried. The old call is not ended here; the UI receives both
	    // calls to decide.
	    Call newCall = uac.StartCall(contact.contacts[0].contact.uri);
	    newCall.redirect = call.redirect + 1;
	    uiCallback.OutboundRedirect(call, newCall);
	}

	public void ProcessSDP(Call call, SIP.SDP.Message sdp)
	{
	}


	public byte[] BuildSDP(Call call, bool doNAT)
	{
	    return BuildSDP(null, call, doNAT);
	}

	public byte[] BuildSDP(SIP.SDP.Message remoteSDP, Call call, bool doNAT)
	{
	    string attributes = "";
	    string sdp = "";
	    sdp += "v=0\r\n";
	    sdp += "o=none 0 0 IN IP4 " + AdvertiseAddress(doNAT) + "\r\n";
	    sdp += "s=-\r\n";
	    sdp += "c=IN IP4 " + AdvertiseAddress(doNAT) + "\r\n";
	    sdp += "t=0 0\r\n";
	    // The media line offers the call's local RTP port; the payload list is appended below.
	    sdp += "m=audio " + call.rtpChannel.localPort + " RTP/AVP";
	    if (remoteSDP != null) {
		// Only the first media line of the offer is answered.
		ItemMedia remoteMedia = (ItemMedia)remoteSDP.FindItem('m', 1);

		Tokenizer tok = new Tokenizer(remoteMedia.fmts);
		while (tok.HasMore) {
		    // A format with an rtpmap is matched by encoding name. One without is read as a static
		    // payload number, and non-numeric tokens are logged and skipped. Either way the local
		    // AVP type, not the remote number, is offered.
		    string fmt = tok.Next(' ');
		    ItemAttribute.AttrRtpmap attr = remoteSDP.FindMediaRTPMapAttr(remoteMedia, fmt);
		    if (attr != null) {
			config.Lock();
			RTP.AVP avp = config.FindAVP(attr.encoding);
			if (avp != null) {
			    sdp += " " + avp.type;
			    attributes += "a=rtpmap:" + avp.type + " " + avp.name + "/" + avp.freq + "\r\n";
			}
			// The lock is taken and released per format so the config is not held across the whole
			// loop.
			config.Unlock();
		    } else {
			config.Lock();
			try {
			    RTP.AVP avp = config.FindAVP(Int32.Parse(fmt));
			    if (avp != null) {
				sdp += " " + avp.type;
				attributes += "a=rtpmap:" + avp.type + " " + avp.name + "/" + avp.freq + "\r\n";
			    }
			} catch (FormatException) {
			    Logger.Log(LogLevel.NOTICE, "Invalid RTP/AVP codec: " + fmt);
			}
			config.Unlock();
		    }
		}
		// Ends the m= line and then appends one rtpmap line per offered codec.
		sdp += "\r\n" + attributes;
	    } else {
		config.Lock();
		// With no offer to answer, the full configured codec list and its rtpmap lines are used.
		sdp = sdp + " " + config.CodecTypeString() + "\r\n";
		sdp += config.CodecSDPMapString();
		config.Unlock();

	    }
	    return Encoding.ASCII.GetBytes(sdp);
	}

	/* We were the UAS and have a call established */
	public void Connected(int transId)
	{
	    Call call = FindCallByTransaction(transId);
	    if (call == null) {
		Logger.Debug("Connected unknown call with transaction id " + transId);
		return;
	    }
	    Connected(call);
	}

	public void Connected(Call call)
	{
	    call.connected = true;
	    // A call that connects after Stop is hung up at once instead of being reported to the UI.
	    if (running) {
		uiCallback.Connected(call);
	    } else {
		uac.HangUp(call);
		RemoveCall(call);
	    }
	}

	public bool Ring(Call call)
	{
	    // A stopped agent reports that it is not ringing; otherwise the UI decides.
	    if (!running) {
		return false;
	    }
	    return uiCallback.Ring(call);
	}

	public void RemoteHangup(Call call)
	{
	    // The call leaves the list before the UI is told, so lookups during the callback no longer
	    // find it.
	    RemoveCall(call);
	    call.End();
	    if (running) {
		uiCallback.Hangup(call);
	    }
	}

	public bool UpdateRTP(Call call, SIP.SDP.Message sdp)
	{
	    // The SDP is stored before it is checked, so callers testing remoteSDP for null treat even
	    // a rejected SDP as already seen.
	    call.remoteSDP = sdp;
	    ItemConnectionData conn = (ItemConnectionData)sdp.FindItem('c', 1);
	    ItemMedia media = (ItemMedia)sdp.FindItem('m', 1);

	    if (conn == null || media == null) {
		Logger.Log(LogLevel.NOTICE, "Missing connection data or media in SDP");
		return false;
	    }
	    try {
		Logger.Debug("Updating RTP variables");
		// Points the RTP channel at the remote c= address and the m= port. A non-numeric port
		// rejects the SDP.
		call.rtpChannel.UpdateRemote(conn.addr, Int32.Parse(media.port));
	    } catch (FormatException) {
		Logger.Log(LogLevel.NOTICE, "Invalid remote media port: " + media.port);
		return false;
	    }

	    // Each format with an rtpmap whose encoding is configured locally is mapped so outgoing
	    // audio uses the remote payload number. Formats without an rtpmap are not mapped here.
	    Tokenizer tok = new Tokenizer(media.fmts);
	    while (tok.HasMore) {
		string format = tok.Next(' ');
		ItemAttribute.AttrRtpmap attr = sdp.FindMediaRTPMapAttr(media, format);
		if (attr != null) {
		    config.Lock();
		    RTP.AVP avp = config.FindAVP(attr.encoding);
		    if (avp != null) {
			try {
			    call.rtpChannel.MapOutboundCodec(avp, Int32.Parse(format));
			} catch (FormatException) {
			    Logger.Log(LogLevel.NOTICE, "Invalid rtpmap for codec format " + attr.encoding);
			}
		    }
		    config.Unlock();
		}
	    }
	    return true;
	}

	public void OutboundProceeding(int transId, ResponseMessage res)
	{
	    Call call = FindCallByTransaction(transId);
	    if (call == null) {
		Logger.Debug("Outbound proceeding on unknown call");
		return;
	    }
	    // The remote tag is learnt from the first response that carries one and then kept.
	    if (call.dialog.RemoteTag == null) {
		ToHeader toHeader = (ToHeader)res.FindHeader(Header.HeaderType.To, 1);
		call.dialog.RemoteTag = toHeader.tag;
	    }
	    ContactHeader contact = (ContactHeader)res.FindHeader(Header.HeaderType.Contact, 1);
	    if (contact != null && contact.contacts.Length > 0) {
		call.contact = contact.contacts[0].contact.uri;
	    }
	    // Early-media SDP is applied once. A failed update suppresses the UI notice.
	    if (call.remoteSDP == null && res.sdp != null && !UpdateRTP(call, res.sdp)) {
		return;
	    }
	    if (running) {
		uiCallback.OutboundProceeding(call, res);
	    }
	}

	public void OutboundConnected(int transId, ResponseMessage res)
	{
	    Call call = FindCallByTransaction(transId);
	    if (call == null) {
		Logger.Debug("Outbound connect on unknown call");
		return;
	    }
	    if (call.canceled) {
		Logger.Debug("Outbound connect on canceled call");
		return;
	    }
	    /* Terminating setup message if remote didn't give us
	     * a To tag while proceeding */	
	    if (call.dialog.RemoteTag == null) {
		ToHeader toHeader = (ToHeader)res.FindHeader(Header.HeaderType.To, 1);
		call.dialog.RemoteTag = toHeader.tag;
	    }
	    ContactHeader contact = (ContactHeader)res.FindHeader(Header.HeaderType.Contact, 1);
	    if (contact != null && contact.contacts.Length > 0) {
		call.contact = contact.contacts[0].contact.uri;
	    }

	    int i = 1;
	    RecordRouteHeader route;
	    // Route headers are walked in order and each URI is pushed to the front, so headers A then
	    // B give the route B, A, the reverse of Record-Route.
	    while ((route = (RecordRouteHeader)res.FindHeader(Header.HeaderType.RecordRoute, i)) != null) {
		for (int j = 0; j < route.routes.Count; j++) {
		    call.AddRouteFirst((URI)route.routes[j]);
		}
		i++;
	    }
	    // Marks the route set as fixed for the rest of the dialog.
	    call.RouteFinal = true;

	    if (call.remoteSDP == null && res.sdp != null && !UpdateRTP(call, res.sdp)) {
		return;
	    }
	    // The call is marked connected only after any SDP update succeeded.
	    call.connected = true;

	    if (running) {
		uiCallback.OutboundConnected(call);
	    }
	}

	public void OutboundTimeout(int transId)
	{
	    Call call = FindCallByTransaction(transId);
	    if (call == null) {
		return;
	    }
	    // A call the user already canceled times out silently.
	    if (call.canceled) {
		Logger.Debug("Canceled call timed out");
		return;
	    }
	    // Timeouts cancel the call on the wire; CancelCall does nothing if the agent has stopped.
	    CancelCall(call);
	    if (running) {
		uiCallback.OutboundTimeout(call);
	    }
	}

	public void OutboundCompleted(int transId, ResponseMessage res)
	{
	    Call call = FindCallByTransaction(transId);
	    if (call == null) {
		Logger.Debug("Outbound completed on unknown call, (transaction ID " + transId);
		return;
	    }
	    // Canceled calls are still ended and removed here; only the log message marks them.
	    if (call.canceled) {
		Logger.Debug("Canceled call completed");
	    }
	    call.End();
	    RemoveCall(call);
	    if (running) {
		uiCallback.OutboundCompleted(call, res);
	    }
	}

	public void RegisterCompleted(UACTrans trans, ResponseMessage res)
	{
	    Registration reg;

	    // Default lifetime used when neither the request nor the reply gives one.
	    int expires = 3600;
	    ContactHeader cHdr = (ContactHeader)trans.initReq.FindHeader(Header.HeaderType.Contact, 1);
	    if (cHdr == null) {
		Logger.Log(LogLevel.ERROR, "REGISTER request without initial Contact header");
		return;
	    }
	    ContactHeader resContact = (ContactHeader)res.FindHeader(Header.HeaderType.Contact, 1);
	    ToHeader to = (ToHeader)trans.initReq.FindHeader(Header.HeaderType.To, 1);
	    if (to == null) {
		Logger.Log(LogLevel.ERROR, "REGISTER request without To header");
		return;
	    }
	    reg = regs.Find(to.to.uri);
	    if (reg == null) {
		Logger.Log(LogLevel.NOTICE, "REGISTER response to unknown URI");
		return;
	    }
	    if (res.status.Equals("200")) {
		reg.state = 1;
		if (reg.registrations == 0) {
		    reg.first = DateTime.Now;
		    reg.last = reg.first;
		} else {
		    reg.last = DateTime.Now;
		}
		reg.registrations++;

		// A request Contact with expires=0 was an un-REGISTER, so its success removes the
		// registration. Otherwise the reply Contact's expires value is used if present and
		// numeric.
		HeaderParam expParam = cHdr.contacts[0].FindParam("expires");
		if (expParam != null && expParam.val.Equals("0")) {
		    expires = 0;
		} else if (resContact != null) {
		    expParam = resContact.contacts[0].FindParam("expires");
		    if (expParam != null) {
			try {
			    expires = Int32.Parse(expParam.val);
			} catch (FormatException) {
			    Logger.Log(LogLevel.NOTICE, "Invalid expires parameter: " + expParam.val);
			}
		    }
		}
		if (expires == 0) {
		    Logger.Debug("Removing registration for " + reg.uri);
		    RemoveRegistration(reg);
		} else {
		    // Lifetimes below 10 s are raised to 10. The refresh is scheduled at half the
		    // lifetime: 3600 gives a new REGISTER 1800 s after the last success.
		    if (expires < 10) {
			expires = 10;
		    }
		    reg.next = reg.last.AddSeconds(expires/2);
		    Logger.Debug("Next registration: " + reg.next);
		    reg.schedId = sched.ScheduleEvent(reg.next, new ReRegister(), reg);
		}
	    } else if (expires > 0) {
		int delay = expires;
		if (delay > 20) {
		    delay = 20;
		}
		reg.registrations = 0;
		/* retry */
		reg.schedId = sched.ScheduleEvent(DateTime.Now.AddSeconds(delay), new ReRegister(), reg);
	    }
	    // During shutdown the UI is not notified, and the agent stops once nothing remains.
	    if (shutdown) {
		TryShutdown();
		return;
	    }
	    // The UI hears about failures and the first success only; later refreshes are silent.
	    if (!res.status.Equals("200") || reg.registrations == 1) {
		uiCallback.RegisterCompleted(to.to.uri, res);
	    }
	}

	public void OptionsCompleted(ResponseMessage res)
	{
	    uiCallback.OptionsCompleted(res);
	}

	/* Transaction request timed out */
	public void RequestTimeout(UACTrans trans)
	{
	    switch (trans.initReq.method) {
	    case "REGISTER":
		ToHeader to = (ToHeader)trans.initReq.FindHeader(Header.HeaderType.To, 1);
		if (to == null) {
		    Logger.Debug("Missing To header in REGISTER request");
		    return;
		}
		Registration reg = regs.Find(to.to.uri);

		if (reg == null) {
		    Logger.Debug("No registration for timed out user " + to.to.uri);
		    return;
		}
		Logger.Debug("Will retry registration in 10 seconds");
		// The count is reset so the retry's success is reported, and the retry runs 10 s later
		// regardless of the configured lifetime.
		reg.registrations = 0;
		reg.schedId = sched.ScheduleEvent(DateTime.Now.AddSeconds(10), new ReRegister(), reg);
		uiCallback.RegisterTimeout(to.to.uri);
		break;
	    default:
		Logger.Debug("Nothing to do on " + trans.initReq.method + " timeout");
		break;
	    }
	}

	public void Canceled(Call call)
	{
	    // Repeated cancel events are ignored after the first.
	    if (call.canceled) {
		return;
	    }
	    call.canceled = true;
	    call.End();
	    RemoveCall(call);
	    if (running) {
		uiCallback.Canceled(call);
	    }
	}

	public bool AcceptCall(Call call)
	{
	    if (!running) {
		return false;
	    }
	    // Accepting needs the server transaction that carried the INVITE; without it the call
	    // cannot be answered.
	    UASTrans uasTrans = transactions.FindUASTrans(call.transactionId);
	    if (uasTrans == null) {
		return false;
	    }
	    return uas.AcceptCall(call, uasTrans);
	}

	public bool RejectCall(Call call)
	{
	    if (!running) {
		return false;
	    }
	    return uas.RejectCall(call);
	}

	public bool HangUp(Call call)
	{
	    // Removal comes first so that Stop's hang-up loop advances. The inbound RTP stream is
	    // stopped before the BYE or CANCEL goes out.
	    RemoveCall(call);
	    call.rtpChannel.inStream.Stop();
	    return uac.HangUp(call);
	}

	public Call StartCall(string remoteAddr)
	{
	    if (!running) {
		return null;
	    }
	    return uac.StartCall(remoteAddr);
	}

	public bool CancelCall(Call call)
	{
	    if (!running) {
		return false;
	    }
	    // The call is ended and removed locally even if the CANCEL cannot be sent.
	    call.End();
	    RemoveCall(call);
	    return uac.CancelCall(call);
	}

	public bool SendIM(string uri, string message)
	{
	    // IM is refused when disabled in config, matching the Allow header.
	    if (!running || !config.allowIM) {
		return false;
	    }
	    return uac.SendIM(uri, message);
	}

	public void SendIMCompleted(ResponseMessage res)
	{
	    uiCallback.SendIMCompleted(res);
	}

	public int Register(string addr)
	{
	    if (!running) {
		return -1;
	    }
	    int result;

	    // Each Register call draws a fresh Call-ID and CSeq.
	    uint seq = Util.RandomUint16();
	    string callId = CreateCallId(addr);

	    Registration reg = regs.Add(addr, callId, seq);
	    // A registration with state 0 (sent) or 1 (confirmed) is not sent again, and 0 is
	    // returned. Only an entry whose state is still negative goes out.
	    if (reg.state >= 0) {
		Logger.Debug("Active registration already exists");
		return 0;
	    }

	    result = uac.Register(reg, config.regTimeout);
	    if (result < 0) {
		RemoveRegistration(reg);
	    }
	    reg.state = 0;
	    return result;
	}

	public int UnRegister(string addr)
	{
	    Registration reg = regs.Find(addr);
	    if (reg == null) {
		return 0;
	    }
	    // Sends the existing registration with expiry 0. An unknown address counts as already
	    // unregistered and returns 0.
	    return uac.Register(reg, 0);
	}

	public bool QueryOptions(string addr)
	{
	    if (!running) {
		return false;
	    }
	    // Always reports true once running; the reply arrives later through OptionsCompleted.
	    uac.QueryOptions(addr);
	    return true;
	}

    }
}
