/*
 * Holds the user agent's server and client transactions and routes each received or outgoing
 * message to the matching one. HandleRemoteMessage logs an incoming message and looks up a server
 * transaction for a request or a client transaction for a response. It creates a server
 * transaction for an unmatched request that is not an ACK. HandleLocalMessage does the mirror
 * image for outgoing traffic and creates client transactions for new requests. Lookup uses the top
 * Via branch plus the CSeq method when the branch has the seven-character prefix, and otherwise
 * falls back to each transaction's own Matches test.
 */
using System;
using System.Collections;

namespace SIP {
	public class Transactions {
	    // properties
	    private int id;
	    private ArrayList uasTrans;
	    private ArrayList uacTrans;
	    private UA ua;

	    public Transactions(UA ua) {
		this.ua = ua;
		this.id = 0;
		uasTrans = new ArrayList();
		uacTrans = new ArrayList();
	    }

	    public void Dump() {
	    }
	    
	    /// <summary>
	    /// Reports only the sizes of the two lists.
	    /// </summary>
	    public string Status {
		get {
		    string ret = "Server transactions: " + uasTrans.Count + "\n";
		    ret += "Client transactions: " + uacTrans.Count + "\n";
		    return ret;
		}
	    }

	    /// <summary>
	    /// Post-increment, so the first id handed out is 0.
	    /// </summary>
	    public int NextTransId() {
		return id++;
	    }

	    public void Remove(UASTrans trans) {
		uasTrans.Remove(trans);
	    }

	    public void Remove(UACTrans trans) {
		uacTrans.Remove(trans);
	    }
	    
	    public void Insert(UASTrans trans) {
		uasTrans.Add(trans);
	    }

	    public void Insert(UACTrans trans) {
		uacTrans.Add(trans);
	    }

	    public UASTrans FindUASTrans(int id) {
		for (int i=0; i<uasTrans.Count; i++) {
		    UASTrans trans = (UASTrans)uasTrans[i];
		    if (trans.Id == id) {
			return trans;
		    }
		}
		return null;
	    }

	    /// <summary>
	    /// An ACK matches a transaction whose initial request was INVITE, and any other method must
	    /// equal the initial request's method exactly; the first match in insertion order wins.
	    /// </summary>
	    public UASTrans FindUASTrans(string branch, string method) {
		for (int i=0; i<uasTrans.Count; i++) {
		    UASTrans trans = (UASTrans)uasTrans[i];
		    if (trans.Branch != null && branch.Equals(trans.Branch)) {
			if ( (!method.Equals("ACK") && trans.initReq.method.Equals(method)) ||
			     (method.Equals("ACK") && trans.initReq.method.Equals("INVITE"))) {
			    return trans;
			}
		    }
		}
		return null;
	    }

	    /// <summary>
	    /// Without a usable branch, each transaction decides through its own Matches overload for
	    /// the request or the response.
	    /// </summary>
	    public UASTrans FindUASTrans(Message msg) {
		UASTrans trans;
		
		if (msg.type == Message.MessageType.Request) {
		    for (int i=0; i<uasTrans.Count; i++) {
			trans = (UASTrans)uasTrans[i];
			if (trans.Matches((RequestMessage)msg)) {
			    return trans;
			}
		    }
		}
		else {
		    for (int i=0; i<uasTrans.Count; i++) {
			trans = (UASTrans)uasTrans[i];
			if (trans.Matches((ResponseMessage)msg)) {
			    return trans;
			}
		    }
		}
		return null;
	    }

	    public UACTrans FindUACTrans(int id) {
		for (int i=0; i<uacTrans.Count; i++) {
		    UACTrans trans = (UACTrans)uacTrans[i];
		    if (trans.id == id) {
			return trans;
		    }
		}
		return null;
	    }
	    
	    public UACTrans FindUACTrans(ResponseMessage msg) {
		for (int i=0; i<uacTrans.Count; i++) {
		    UACTrans trans = (UACTrans)uacTrans[i];
		    if (trans.Matches(msg)) {
			return trans;
		    }
		}
		return null;
	    }

	    public UACTrans FindUACTrans(RequestMessage msg) {
		for (int i=0; i<uacTrans.Count; i++) {
		    UACTrans trans = (UACTrans)uacTrans[i];
		    if (trans.Matches(msg)) {
			return trans;
		    }
		}
		return null;
	    }

	    /// <summary>
	    /// Same branch and method rule as the server-side lookup by branch.
	    /// </summary>
	    public UACTrans FindUACTrans(string branch, string method) {
		for (int i=0; i<uacTrans.Count; i++) {
		    UACTrans trans = (UACTrans)uacTrans[i];
		    if (trans.branch != null && branch.Equals(trans.branch)) {
			if ( (!method.Equals("ACK") && trans.initReq.method.Equals(method)) ||
			     (method.Equals("ACK") && trans.initReq.method.Equals("INVITE"))) {
			    return trans;
			}
		    }
		}
		return null;
	    }

	    public void HandleRemoteMessage(Message msg) {
		ua.LogReceived(msg);
		
		// Only the first Via header and the first entry in it are examined.
		ViaHeader via = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
		HeaderParam param = null;
		bool compliant = false; // RFC3261 compliant branch
		if (via != null) {
		    // Indexing entries[0] requires the Via header to hold at least one entry.
		    param = via.entries[0].FindParameter("branch");
		    if (param != null && param.val != null &&
			param.val.Length >= 7 &&
			param.val[0] == 'z' &&
			param.val[1] == '9' &&
			param.val[2] == 'h' &&
			param.val[3] == 'G' &&
			param.val[4] == '4' &&
			param.val[5] == 'b' &&
			param.val[6] == 'K') {
			compliant = true;
		    }
		}
		CSeqHeader cseq = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);
		if (cseq == null || cseq.method == null) {
		    // branch lookup needs the CSeq method, match by message instead
		    compliant = false;
		}

		// used by request or response
		if (msg.type == Message.MessageType.Request) {
		    if (!ua.running) {
			Logger.Debug("UA not running");
			// we don't want responses so just discard the message
			return;
		    }
		    RequestMessage rmsg = (RequestMessage)msg;
		    UASTrans trans = null;
		    if (compliant) {
			trans = FindUASTrans(param.val, cseq.method);
		    }
		    else {
			trans = FindUASTrans(msg);
		    }
		    
		    // ACK is special
		    if (rmsg.method.Equals("ACK")) {
			Logger.Debug("ACK request");

			// if request received, handle and return
			if (trans != null) {
			    // An ACK goes to its transaction only when that transaction is not an INVITE or
			    // its status is not 200. An ACK to a 200, and an ACK with no transaction, falls
			    // through to the UAS, which handles it outside any transaction.
			    if (!trans.Invite || trans.ResponseStatus != 200) {
				Logger.Debug("ACK to transaction");
				trans.RemoteRequest(rmsg);
				return;
			    }
			}

			// ack to 200
			Logger.Debug("ACK to UAS");
			ua.uas.HandleAck(rmsg);
		    }
		    // retransmission
		    else {
			if (trans != null) {
			    trans.RemoteRequest(rmsg);
			    return;
			}
			// An unmatched request that is not an ACK starts a new server transaction, which is
			// inserted before it processes the request so that later copies of the same request
			// find it.
			trans = new UASTrans(ua);
			Insert(trans);
			trans.RemoteRequest(rmsg);
			return;
		    }
		}
		// response message
		else {
		    UACTrans trans = null;
		    if (compliant) {
			trans = FindUACTrans(param.val, cseq.method);
		    }
		    else {
			trans = FindUACTrans((ResponseMessage)msg);
		    }
		    // A response with no client transaction is dumped and dropped.
		    if (trans == null) {
			msg.Dump();
			return;
		    }
		    trans.RemoteResponse((ResponseMessage)msg);
		}
	    }

	    public void HandleLocalMessage(Message msg) {
		// find trans
		ViaHeader via = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
		// The message must carry a Via header with at least one entry, because the header is
		// dereferenced without a null check.
		HeaderParam param = via.entries[0].FindParameter("branch");
		bool compliant = false;
		if (param != null && param.val != null && param.val.Length >= 7 &&
		    param.val[0] == 'z' &&
		    param.val[1] == '9' &&
		    param.val[2] == 'h' &&
		    param.val[3] == 'G' &&
		    param.val[4] == '4' &&
		    param.val[5] == 'b' &&
		    param.val[6] == 'K') {
		    compliant = true;
		}
		CSeqHeader cseq = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq, 1);

		// request
		if (msg.type == Message.MessageType.Request) {
		    
		    UACTrans trans = null;

		    if (compliant) {
			trans = FindUACTrans(param.val, cseq.method);
		    }
		    else {
			trans = FindUACTrans((RequestMessage)msg);
		    }
		    
		    // doesnt exist locally, create new
		    if (trans == null) {
			// A request with no matching client transaction, such as a new request, gets a fresh
			// one.
			trans = new UACTrans(ua);
			Insert(trans);
		    }
		    // A failed send removes the transaction, whether it was just created or already found.
		    if (!trans.LocalRequest((RequestMessage)msg)) {
			// remove
			Remove(trans);
			Logger.Log(LogLevel.NOTICE, "Could not send request: Transport failure");
		    }
		}
		else {
		    // find uas trans
		    UASTrans trans = null;
		    if (compliant) {
			trans = FindUASTrans(param.val, cseq.method);
		    }
		    else {
			trans = FindUASTrans((ResponseMessage)msg);
		    }
		    if (trans == null) {
			msg.Dump();
			Logger.Debug("Local response message to unknown transaction, discarding");
			return;
		    }
		    // Likewise, a failed response send removes the server transaction.
		    if (!trans.LocalResponse((ResponseMessage)msg)) {
			// remove
			Remove(trans);
			Logger.Log(LogLevel.NOTICE, "Could not send response: Transport failure");
		    }
		}
	    }
	}
}
