/*
 * Runs the client side of one SIP transaction: LocalRequest sends the first request from Start,
 * and RemoteResponse then moves the state through Calling or Trying, Proceeding and Completed as
 * responses arrive, reporting results to the UA. Retransmission and the final timeout run as
 * events on the UA's scheduler, handled by the two nested callbacks. Those callbacks share
 * retransmitId and terminateId with the Cancel methods, where -1 means nothing is pending.
 * SendMessage chooses the destination, resolves it, stamps the top Via with the chosen transport
 * and sends. LocalRequest must run first, because it sets initReq, which Matches, SendAck and
 * RemoteResponse read.
 */
using System;
using System.Net;
using SIP.DNS;


namespace SIP
{
	public class UACTrans
	{
		/// <summary>
		/// Taken from the transaction list when constructed; it identifies the call in the UA's
		/// Outbound* callbacks.
		/// </summary>
		public int id;
		/// <summary>
		/// Copy of id made at construction; nothing in this class changes either value afterwards.
		/// </summary>
		public int origId;
		/// <summary>
		/// Set true only by LocalRequest for INVITE. It picks the Calling or Trying path, decides
		/// whether Completed re-sends ACK, and chooses which timeout callback runs.
		/// </summary>
		public bool invite;
		public RequestMessage initReq;
		public RequestMessage retransmitMsg;
		/// <summary>
		/// While set, a 2xx or 3xx received in Calling resets this transaction and sends this
		/// request through it instead of reporting the response. After a provisional response in
		/// Calling it is handed to the transaction layer and cleared.
		/// </summary>
		public RequestMessage cancel; // cancel to send upon completion (2xx INVITE)
		public State state;

		/// <summary>
		/// Scheduler event ids; -1 means no event is pending, so the Cancel methods can be called
		/// any number of times.
		/// </summary>
		private int retransmitId;
		private int terminateId;
		private UA ua;

		/// <summary>
		/// Copied from the branch parameter of the first Via entry when the first request is sent;
		/// it stays null if that parameter is absent.
		/// </summary>
		public string branch;
		public bool termSchedule;

		/// <summary>
		/// Supplies the next fire time (Next) and the end of retransmission (Expired); each
		/// Schedule*Retransmit call replaces it.
		/// </summary>
		public Timer retransmitTimer;

		public UACTrans (UA ua)
		{
		        this.ua = ua;
			invite = false;
			state = State.Start;
			initReq = null;
			retransmitId = -1;
			terminateId = -1;
			id = ua.transactions.NextTransId ();
			origId = id;
			branch = null;
			termSchedule = false;
			retransmitMsg = null;
			retransmitTimer = null;
			cancel = null;
		}
		
		/// <summary>
		/// Cancels both pending events before returning to Start, so stale callbacks cannot act on
		/// the reused object. id, initReq and branch are kept until LocalRequest overwrites them.
		/// </summary>
		public void Reset ()
		{
		        CancelTerminate ();
		        CancelRetransmit ();
			state = State.Start;
			invite = false;
			retransmitMsg = null;
			cancel = null;
		}

		/// <summary>
		/// Overwrites terminateId, so any earlier pending event must be cancelled first or it can
		/// no longer be cancelled; RemoteResponse calls CancelTerminate before rescheduling.
		/// </summary>
		public void ScheduleTerminate (int ms)
		{
		        terminateId = ua.sched.ScheduleEvent (DateTime.Now.AddMilliseconds (ms), new TerminateTimer (), this);
		}

		/// <summary>
		/// Schedules only the first retransmit; RetransmitTimer schedules each further one from
		/// retransmitTimer.Next until Expired is true.
		/// </summary>
		public void ScheduleRetransmit (int start, int expire, RequestMessage msg)
		{
		        retransmitTimer = new ExpExpireTimer (start, expire);
		        retransmitMsg = msg;
		        retransmitId = ua.sched.ScheduleEvent (retransmitTimer.Next, new RetransmitTimer (), this);
		}

		/// <summary>
		/// INVITE variant. The chain ends when the state leaves Calling, a send fails,
		/// CancelRetransmit runs, or Expired reports true.
		/// </summary>
		public void ScheduleNonExpireRetransmit (int start, int roof, RequestMessage msg)
		{
		        retransmitTimer = new ExpNonExpireTimer (start, roof);
		        retransmitMsg = msg;
		        retransmitId = ua.sched.ScheduleEvent (retransmitTimer.Next, new RetransmitTimer (), this);
			Logger.Debug ("Retransmit ID: " + retransmitId);
		}

		public void CancelRetransmit ()
		{
		        if (retransmitId < 0) {
		                return;
		        }

		        ua.sched.Cancel (retransmitId);
		        retransmitId = -1;
		}

		public void CancelTerminate ()
		{
		        if (terminateId < 0) {
		                return;
		        }

		        ua.sched.Cancel (terminateId);
		        terminateId = -1;
		}

		public bool SendMessage (RequestMessage msg)
		{
		        Transport trans;
		        IPAddress addr;
		        string name;
		        string destUri = msg.reqURI;
		        string proto = "udp";
		        int port = 5060;
		        URI uri;

		        try {
		                uri = URI.Parse (destUri);
		        } catch (URIException e) {
		                Logger.Log (LogLevel.NOTICE, "Invalid Request URI '" + destUri + "' in message: " + e.Message);
		                return false;
		        }

		        RouteHeader rh = (RouteHeader)msg.FindHeader (Header.HeaderType.Route, 1);
		        if (rh != null && rh.routes.Count > 0) {
		                Logger.Debug ("Using first record route as destination");
		                uri = (URI)rh.routes [0];
		                name = uri.Host;
		                if (uri.Port >= 0) {
		                        port = uri.Port;
		                }

		                URI.Param param;
		                if (uri.FindParameter ("transport", out param) && param.Value != null) {
		                        proto = param.Value;
		                }
		        } else if (ua.config.ForceProxy || (ua.config.UseProxy && (!Util.IsIPv4 (uri.Host) || !Network.AddrIsLocal (IPAddress.Parse (uri.Host))))) {
		                // The proxy is used when ForceProxy is set, or when UseProxy is set and
		                // the URI host is not an IPv4 literal or not a local address. name becomes
		                // the first A address as text, so the SRV step below is skipped, and the
		                // transport stays udp.
		                Logger.Debug ("Using proxy as destination");
		                IPHostEntry entry = ua.resolver.ResolveA (ua.config.proxy.host);
		                if (entry == null || entry.AddressList.Length == 0) {
		                        return false;
		                }
		                name = entry.AddressList [0].ToString ();
		                port = ua.config.proxy.port;
		        } else {
		                Logger.Debug ("Using URI as destination");
		                name = uri.Host;
		                if (uri.Port > 0) {
		                        port = uri.Port;
		                }

		                URI.Param param;
		                if (uri.FindParameter ("transport", out param) && param.Value != null) {
		                        proto = param.Value;
		                }
		        }

		        // For a host name, the first SRV record that has an address supplies both the
		        // address and the port. Otherwise the first A address is used and the port is left
		        // unchanged. If neither lookup gives an address, the send fails.
		        if (!Util.IsIPv4 (name)) {
		                SRVInfo[] srv = ua.resolver.ResolveSRV ("_sip._" + proto + "." + name);
		                addr = null;
		                if (srv != null && srv.Length > 0) {
		                        for (int i = 0; i < srv.Length; i++) {
		                                if (srv [i].addr != null) {
		                                        addr = srv [i].addr;
		                                        port = srv [i].port;
		                                        break;
		                                }
		                        }
		                }

		                if (addr == null) {
		                        IPHostEntry entry = ua.resolver.ResolveA (name);
		                        if (entry == null || entry.AddressList.Length <= 0) {
		                                return false;
		                        }
		                        addr = entry.AddressList [0];
		                }
		        } else {
		                addr = IPAddress.Parse (name);
		        }

		        trans = ua.FindTransport (addr, port, proto);

		        if (trans != null) {
		                // The Via header object is changed in place, so later retransmits and an
		                // ACK built from initReq carry the same transport and port.
		                ViaHeader vh = (ViaHeader)msg.FindHeader (Header.HeaderType.Via, 1);
		                vh.entries [0].trans = trans.Protocol.ToUpper ();
		                vh.entries [0].hostPort = trans.LocalPort.ToString ();
		                if (trans.Send (addr, port, msg)) {
		                        ua.LogSent (msg);
		                        return true;
		                }
		        }

		        return false;
		}

		/// <summary>
		/// Builds the ACK from initReq's request URI, CSeq number, Call-ID, From and Via, plus the
		/// response's To header. It returns false if the request URI does not parse as an Address
		/// or if the send fails.
		/// </summary>
		public bool SendAck (ResponseMessage res)
		{
		        RequestMessage ack;
		        Address contact;

		        try {
		                contact = Address.Parse (initReq.reqURI);
		        } catch (AddressException) {
		                return false;
		        }

		        // The NAT decision comes from the request URI's host and transport, and it only
		        // affects the Contact built below.
		        bool nat = ua.ShouldNAT (contact.host, contact.transport);

		        CSeqHeader cseq = (CSeqHeader)initReq.FindHeader (Header.HeaderType.CSeq, 1);
		        CallIdHeader callId = (CallIdHeader)initReq.FindHeader (Header.HeaderType.CallId, 1);
		        FromHeader from = (FromHeader)initReq.FindHeader (Header.HeaderType.From, 1);
		        ToHeader to = (ToHeader)res.FindHeader (Header.HeaderType.To, 1);
		        ViaHeader via = (ViaHeader)initReq.FindHeader (Header.HeaderType.Via, 1);

		        ack = new RequestMessage ("ACK", initReq.reqURI, "SIP/2.0");

		        RouteHeader mr = (RecordRouteHeader)res.FindHeader (Header.HeaderType.RecordRoute, 1);
		        string route = "";
		        bool first = true;
		        // FindHeader's index is 1-based; header 1 is already fetched, so the loop
		        // continues from 2 until no Record-Route header is left.
		        int j = 2;
		        // Record-Route entries are prepended, so the resulting Route list is the reverse
		        // of the order in the response. For Record-Route A, B the header becomes
		        // "<B>,<A>"; each further Record-Route header gives a Route header in front.
		        while (mr != null) {
		                foreach (URI u in mr.routes) {
		                        string comma = "";
		                        if (first) {
		                                first = false;
		                        } else {
		                                comma += ",";
		                        }

		                        route = "<" + u + ">" + comma + route;
		                }

		                ack.AddHeaderFirst (Header.Parse ("Route: " + route));
		                route = "";
		                first = true;
		                mr = (RecordRouteHeader)res.FindHeader (Header.HeaderType.RecordRoute, j++);
		        }

		        // The same Via object as the INVITE is reused, so the ACK keeps its branch.
		        ack.AddHeaderLast (via);
		        ack.AddHeaderLast (Header.Parse ("CSeq: " + cseq.seq + " ACK"));
		        ack.AddHeaderLast (callId);
		        ack.AddHeaderLast (from);
		        ack.AddHeaderLast (to);

		        ack.AddHeaderLast (Header.Parse ("Max-Forwards: 70"));
		        ack.AddHeaderLast (Header.Parse ("Contact: <" + ua.BuildContact (ua.config.address, nat, false) + ">"));

		        if (!SendMessage (ack)) {
		                return false;
		        }

		        return true;
		}

		/// <summary>
		/// Returns false when nothing is stored; RetransmitTimer treats that like a transport
		/// failure and stops retransmitting.
		/// </summary>
		public bool Retransmit ()
		{
		        if (retransmitMsg == null) {
		                return false;
		        }

		        return SendMessage (retransmitMsg);
		}

		public bool Matches (ResponseMessage msg)
		{
		        return Matches ((Message)msg);
		}

		/// <summary>
		/// Requests must also have the same request URI before the shared header checks run.
		/// </summary>
		public bool Matches (RequestMessage msg)
		{
		        if (initReq == null) {
		                return false;
		        }

		        if (!msg.reqURI.Equals (initReq.reqURI)) {
		                return false;
		        }

		        return Matches ((Message)msg);
		}

		/// <summary>
		/// Compares Call-ID, CSeq number and method, and the From tag. Example: initReq CSeq "1
		/// INVITE" matches "1 ACK" because of the ACK/INVITE exception, but "1 BYE" fails on the
		/// method.
		/// </summary>
		public bool Matches (Message msg)
		{
		        CallIdHeader rId, lId;
		        CSeqHeader rIseq, lIseq;
		        FromHeader rFrom, lFrom;

		        if (initReq == null) {
		                return false;
		        }

		        /* Check call ID */
		        rId = (CallIdHeader)msg.FindHeader (Header.HeaderType.CallId, 1);
		        lId = (CallIdHeader)initReq.FindHeader (Header.HeaderType.CallId, 1);
		        if (!rId.callId.Equals (lId.callId)) {
		                return false;
		        }

		        /* Check CSeq header */
		        rIseq = (CSeqHeader)msg.FindHeader (Header.HeaderType.CSeq, 1);
		        lIseq = (CSeqHeader)initReq.FindHeader (Header.HeaderType.CSeq, 1);
		        if (rIseq.seq != lIseq.seq || ((!rIseq.method.Equals ("ACK") || !lIseq.method.Equals ("INVITE")) && !rIseq.method.Equals (lIseq.method))) {
		                return false;
		        }

		        rFrom = (FromHeader)msg.FindHeader (Header.HeaderType.From, 1);
		        lFrom = (FromHeader)initReq.FindHeader (Header.HeaderType.From, 1);
		        // The From tags must both be absent, or both present and equal.
		        if ((rFrom.tag == null && lFrom.tag != null) || (rFrom.tag != null && lFrom.tag == null)) {
		                return false;
		        }

		        if (rFrom.tag != null && !rFrom.tag.Equals (lFrom.tag)) {
		                return false;
		        }

		        return true;
		}

		/// <summary>
		/// A response is classed by the first character of its status. 401 and 407 go to the
		/// matching authenticate call first, and the transaction reports completion only when that
		/// call returns false. The method always returns true.
		/// </summary>
		public bool RemoteResponse (ResponseMessage res)
		{
		        switch (state) {
				case State.Start:
						Logger.Debug ("Response in UAC start state, should not happen");
						break;
				// Trying is only entered for non-INVITE requests. The terminate event stays
				// scheduled, so it later removes the transaction without a timeout, because the
				// state is then Completed.
				case State.Trying:
						Logger.Debug ("Response in trying");
						if (res.status [0] == '1') {
								state = State.Proceeding;
						} else {
								state = State.Completed;
								CancelRetransmit ();
								if (res.status.Equals ("407")) {
										if (!ua.ProxyAuthenticate (this, res) && initReq.method.Equals ("REGISTER")) {
												ua.RegisterCompleted (this, res);
										}
								} else if (res.status.Equals ("401")) {
										if (!ua.WWWAuthenticate (this, res) && initReq.method.Equals ("REGISTER")) {
												ua.RegisterCompleted (this, res);
										}
								} else if (initReq.method.Equals ("REGISTER")) {
										ua.RegisterCompleted (this, res);
								} else if (initReq.method.Equals ("OPTIONS")) {
										ua.OptionsCompleted (res);
								} else if (initReq.method.Equals ("MESSAGE")) {
										ua.SendIMCompleted(res);
								}
						}
						break;
				// Every final response is ACKed, including 2xx, and the terminate event is
				// rescheduled 32000 ms later so that retransmitted finals still reach Completed.
				case State.Calling:
						Logger.Debug ("Response in calling");
						if (res.status [0] == '1') {
								state = State.Proceeding;
								CancelRetransmit ();
								ua.OutboundProceeding (id, res);
						} else {
								CancelRetransmit ();
								CancelTerminate ();
								state = State.Completed;

								SendAck (res);
								ScheduleTerminate (32000);
								if (res.status [0] == '2') {
										if (cancel != null) {
												Reset ();
												LocalRequest (cancel);
										} else
												ua.OutboundConnected (id, res);
								} else if (res.status [0] == '3') {
										if (cancel != null) {
												Reset ();
												LocalRequest (cancel);
										} else
												ua.OutboundRedirect (this, res);
								} else if (res.status.Equals ("407")) {
										if (!ua.ProxyAuthenticate (this, res))
												ua.OutboundCompleted (id, res);
								} else if (res.status.Equals ("401")) {
										if (!ua.WWWAuthenticate (this, res))
												ua.OutboundCompleted (id, res);
								} else
										ua.OutboundCompleted (id, res);
						}
						// Reset clears cancel, so after a final response this only runs for a
						// provisional response, which sends the pending CANCEL once.
						if (cancel != null && state == State.Proceeding) {
								RequestMessage cmsg = cancel;
								cancel = null;
								ua.transactions.HandleLocalMessage (cmsg);
						}
						break;
				// An INVITE reports each further provisional response. A non-INVITE ignores
				// provisionals and, on a final response, waits Timer.T4 before termination. The
				// cancel field is not checked in this state.
				case State.Proceeding:
						Logger.Debug ("Response in proceeding: " + res.status);
						if (invite) {
								if (res.status [0] == '1')
										ua.OutboundProceeding (id, res);
								else {
										CancelRetransmit ();
										CancelTerminate ();
										state = State.Completed;
										SendAck (res);
										ScheduleTerminate (32000);
										if (res.status [0] == '2') {
												ua.OutboundConnected (id, res);
										} else if (res.status [0] == '3') {
												ua.OutboundRedirect (this, res);
										} else if (res.status.Equals ("407")) {
												if (!ua.ProxyAuthenticate (this, res))
														ua.OutboundCompleted (id, res);
										} else if (res.status.Equals ("401")) {
												if (!ua.WWWAuthenticate (this, res))
														ua.OutboundCompleted (id, res);
										} else
												ua.OutboundCompleted (id, res);
								}
						} else {
								if (res.status [0] != '1') {
										state = State.Completed;
										CancelRetransmit ();
										CancelTerminate ();
										ScheduleTerminate (Timer.T4);

										if (res.status.Equals ("407")) {
												// break skips the completion report when the
												// authenticate call returns true.
												if (ua.ProxyAuthenticate (this, res))
														break;
										} else if (res.status.Equals ("401")) {
												if (ua.WWWAuthenticate (this, res))
														break;
										}

										if (initReq.method.Equals ("REGISTER")) {
												ua.RegisterCompleted (this, res);
										} else if (initReq.method.Equals ("OPTIONS")) {
												ua.OptionsCompleted (res);
										} else if (initReq.method.Equals ("MESSAGE")) {
												ua.SendIMCompleted (res);
										}
								}
						}
						break;
				// A final response retransmitted to an INVITE gets another ACK; for other methods
				// it is absorbed.
				case State.Completed:
						Logger.Debug ("Response in completed");
						if (invite) {
								SendAck (res);
						}
						break;
				case State.Terminated:
						break;
		        }
			return true;
		}

		/// <summary>
		/// Acts only in Start; in any other state it returns true without sending. Methods not
		/// listed set initReq but send nothing and leave the state at Start. If the send fails, it
		/// returns false after the state has changed but before any event is scheduled.
		/// </summary>
		public bool LocalRequest (RequestMessage req)
		{
		        switch (state) {
		        case State.Start:
		                ViaHeader vh = (ViaHeader)req.FindHeader (Header.HeaderType.Via, 1);
		                HeaderParam param = vh.entries [0].FindParameter ("branch");
		                if (param != null) {
		                        branch = param.val;
		                }

		                initReq = req;
		                switch (req.method) {
		                case "INVITE":
		                        invite = true;
		                        state = State.Calling;
		                        if (!SendMessage (req)) {
		                                return false;
		                        }

		                        ScheduleNonExpireRetransmit (Timer.T1, Timer.T2, req);
		                        ScheduleTerminate (Timer.T1 * 64);
		                        break;
		                case "BYE":
		                case "CANCEL":
		                case "REGISTER":
		                case "OPTIONS":
		                case "MESSAGE":
		                        state = State.Trying;
		                        if (!SendMessage (req)) {
		                                return false;
		                        }

		                        ScheduleRetransmit (Timer.T1, Timer.T2, req);
		                        ScheduleTerminate (Timer.T1 * 64);
		                        break;
		                }
		                break;
		        }
		        return true;
		}

		/// <summary>
		/// Runs 64*T1 after the first send, or after the shorter wait set on completion. It reports
		/// a timeout only when no final response arrived, then always marks the transaction
		/// Terminated and removes it from the transaction list.
		/// </summary>
		public class TerminateTimer : SchedCallback
		{
		        #region SchedCallback implementation

		        public void Callback (object obj, Scheduler scheduler)
		        {
		                UACTrans uac = (UACTrans)obj;

		                uac.CancelRetransmit ();

		                // The event has already fired, so its id is cleared to stop a later
		                // CancelTerminate from cancelling a reused id.
		                uac.terminateId = -1;

		                // A transaction in completed or terminated signifies that a response has been received, and therefore don't need to timeout
		                if (uac.state != State.Completed && uac.state != State.Terminated) {
		                        if (uac.invite) {
		                                uac.ua.OutboundTimeout (uac.id);
		                        } else {
		                                uac.ua.RequestTimeout (uac);
		                        }
		                }
		                uac.state = State.Terminated;
		                uac.ua.transactions.Remove (uac);
		        }

		        #endregion
		}

		/// <summary>
		/// Re-sends retransmitMsg and schedules the next attempt, for as long as the transaction is
		/// still in its initial sending state.
		/// </summary>
		public class RetransmitTimer : SchedCallback
		{
		        #region SchedCallback implementation

		        public void Callback (object obj, Scheduler scheduler)
		        {
		                UACTrans uac = (UACTrans)obj;
		                // A response may change the state after this event was queued, and in that
		                // case nothing is sent.
		                if ((uac.invite && uac.state != State.Calling) || (!uac.invite && uac.state != State.Trying)) {
		                        Logger.Debug ("State changed before retransmit");
		                        return;
		                }

		                Logger.Debug ("Retransmitting");
		                if (uac.Retransmit ()) {
		                        if (uac.retransmitTimer.Expired) {
		                                uac.retransmitId = -1;
		                        } else {
		                                uac.retransmitId = uac.ua.sched.ScheduleEvent (uac.retransmitTimer.Next, new RetransmitTimer (), uac);
		                        }
		                } else {
		                        uac.retransmitId = -1;
		                        Logger.Log (LogLevel.NOTICE, "Retransmit of message failed: Transport error");
		                }
		        }

		        #endregion
		}

		/// <summary>
		/// INVITE uses Calling and other requests use Trying until the first response arrives.
		/// </summary>
		public enum State
		{
		        Start,
		        Calling,
		        Trying,
		        Proceeding,
		        Completed,
		        Terminated
		}

	}
}
