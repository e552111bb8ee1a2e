/*
 * Tracks one server-side SIP transaction. RemoteRequest receives each matching incoming request:
 * the first goes to a UAS handler, and later ones are handled by state as retransmits, ACKs or
 * CANCELs. LocalResponse receives each response a handler produces, moves the state from Start
 * through Proceeding or Trying to Completed, and sends it through SendMessage, which routes by the
 * top Via. Final responses start events on the UA scheduler: a retransmit loop for INVITE finals
 * and a delayed removal from the transaction list, with their ids kept so they can be cancelled.
 */
using System;
using System.Security;
using System.Threading;
using System.Net.Sockets;

namespace SIP
{
    /// <summary>
    /// Each instance takes a new id from the UA's transaction list at construction; UAS stores that
    /// id on a Call to find this transaction again.
    /// </summary>
    public class UASTrans
    {
        //
        // SchedCallback classes
        //

        // TerminateTimer is used if the transaction needs to be scheduled for destruction,
        //                but after some timeout.  
        public class TerminateTimer : SchedCallback
        {
            /// <summary>
            /// Runs after ScheduleTerminate's delay. terminateId is cleared first because the event
            /// has already fired and CancelTerminate must not cancel it again. The transaction is
            /// then marked Terminated and removed from the list, and any pending retransmit is
            /// cancelled so resends stop.
            /// </summary>
            public void Callback(object obj, Scheduler scheduler)
            {
                UASTrans      trans = (UASTrans)obj;

                trans.terminateId = -1;
                trans.state = State.Terminated;

                trans.ua.transactions.Remove(trans);

                if (trans.retransmitId >= 0)
                {
                    scheduler.Cancel(trans.retransmitId);
                }

                Logger.Debug("Terminated transaction "+trans.id);
            }
        }

        // RetransmitTimer resends the last final response until it expires
        public class RetransmitTimer : SchedCallback
        {
            /// <summary>
            /// Each firing resends retransmitMsg. After a successful send it schedules itself again
            /// at the timer's next time unless the timer reports Expired. A failed send, including
            /// a missing message, ends the loop with retransmitId cleared, leaving only the
            /// terminate event pending.
            /// </summary>
            public void Callback(object obj, Scheduler scheduler)
            {
                UASTrans         trans = (UASTrans)obj;

                if (trans.Retransmit())
                {
                    // reschedule ourselfs
                    if (trans.retransmitTimer.Expired)
                    {
                        trans.retransmitId = -1;
                        return;
                    }

                    trans.retransmitId = trans.ua.sched.ScheduleEvent(trans.retransmitTimer.Next,
                                                                      new RetransmitTimer(), trans);
                }
                else
                {
                    trans.retransmitId = -1;
                    Logger.Log(LogLevel.NOTICE, "Retransmit of message failed: Transport error");
                }
            }
        }

        /// <summary>
        /// ms is relative to now; the event id is kept so CancelTerminate or Terminate can stop it.
        /// </summary>
        public void ScheduleTerminate(int ms)
        {
            terminateId = ua.sched.ScheduleEvent(DateTime.Now.AddMilliseconds(ms), new TerminateTimer(), this);
            Logger.Debug("Terminate in "+ms+" ms");
        }

        /// <summary>
        /// Both retransmit schedulers store the message and the timer that RetransmitTimer uses,
        /// and schedule the first resend at the timer's first Next. They differ only in the timer
        /// class built from the two arguments.
        /// </summary>
        public void ScheduleRetransmit(int start, int expire, ResponseMessage msg)
        {
            retransmitTimer = new ExpExpireTimer(start, expire);
            retransmitMsg = msg;
            retransmitId = ua.sched.ScheduleEvent(retransmitTimer.Next, new RetransmitTimer(), this);
        }

        public void ScheduleNonExpireRetransmit(int start, int roof, ResponseMessage msg)
        {
            retransmitTimer = new ExpNonExpireTimer(start, roof);
            retransmitMsg = msg;
            retransmitId = ua.sched.ScheduleEvent(retransmitTimer.Next, new RetransmitTimer(), this);
        }

        /// <summary>
        /// Does nothing when no retransmit is pending; otherwise it cancels the event and clears
        /// the id, so repeated calls are no-ops.
        /// </summary>
        public void CancelRetransmit()
        {
            if (retransmitId < 0)
            {
                return;
            }

            ua.sched.Cancel(retransmitId);
            retransmitId = -1;
        }

        public void CancelTerminate()
        {
            if (terminateId < 0)
            {
                return;
            }

            ua.sched.Cancel(terminateId);
            terminateId = -1;
        }

        /// <summary>
        /// Stops both scheduled events and removes the transaction from the UA list at once;
        /// HandleAck uses this to end an INVITE transaction whose 200 was acknowledged.
        /// </summary>
        public void Terminate()
        {
            CancelTerminate();
            CancelRetransmit();

            state = State.Terminated;
            ua.transactions.Remove(this);

            if (retransmitId >= 0)
            {
                ua.sched.Cancel(retransmitId);
            }
        }

        /// <summary>
        /// Returns false when there is no message to resend.
        /// </summary>
        public bool Retransmit()
        {
            if (retransmitMsg == null)
            {
                return false;
            }

            return SendMessage(retransmitMsg);
        }

        /// <summary>
        /// Sends a response to where the top Via points. The status must parse as an integer and is
        /// stored as responseStatus. The transport is looked up by the Via's transport name in
        /// lower case, or udp if it is absent. The host is the received parameter if it has a
        /// value, else the Via host, resolved with ResolveA, and the first address is used. Any
        /// failure logs and returns false without sending.
        /// </summary>
        public bool SendMessage(ResponseMessage msg)
        {
            ViaHeader             via;
            string                tport;
            Transport             transport;
            int                   port = 5060;

            try
            {
                responseStatus = Int32.Parse(msg.status);
            }
            catch (FormatException)
            {
                Logger.Log(LogLevel.ERROR, "Invalid response status "+msg.status);
                return false;
            }

            via = (ViaHeader)msg.FindHeader(Header.HeaderType.Via, 1);
            if (via.entries[0].trans != null)
            {
                tport = via.entries[0].trans.ToLower();
            }
            else
            {
                tport = "udp";
            }

            transport = ua.FindTransport(null, 0, tport);
            if (transport == null)
            {
                Logger.Debug("Could not find transport for message");
                return false;
            }

            // The port starts at 5060, is replaced by the Via port, then by an rport with a value.
            // Via port 5070 with rport=6123 sends to 6123; port 5070 with a bare rport sends to
            // 5070; with neither, 5060.
            if (via.entries[0].hostPort != null)
            {
                try
                {
                    port = Int32.Parse(via.entries[0].hostPort);
                }
                catch (FormatException)
                {
                    Logger.Log(LogLevel.NOTICE, "Invalid Via port "+via.entries[0].hostPort);
                    return false;
                }
            }

            // lastRes is set here, before address resolution, so even a response that then fails
            // to send becomes the one used to answer retransmitted requests.
            lastRes = msg;

            HeaderParam rcv = via.entries[0].FindParameter("received");
            System.Net.IPHostEntry host;
        
            if (rcv != null && rcv.val != null)
            {
                host = ua.resolver.ResolveA(rcv.val);
            }
            else
            {
                host = ua.resolver.ResolveA(via.entries[0].host);
            }
            if (host == null || host.AddressList.Length == 0)
            {
                if (rcv != null && rcv.val != null)
                {
                    Logger.Log(LogLevel.NOTICE, "Failed to resolve '"+rcv.val);
                }
                else
                {
                    Logger.Log(LogLevel.NOTICE, "Failed to resolve '"+via.entries[0].host);
                }
                return false;
            }

            System.Net.IPAddress ipaddr = host.AddressList[0];

            HeaderParam rport = via.entries[0].FindParameter("rport");
            if (rport != null && rport.val != null)
            {
                try
                {
                    port = Int32.Parse(rport.val);
                }
                catch (FormatException)
                {
                    Logger.Log(LogLevel.NOTICE, "Invalid rport "+rport.val);
                    return false;
                }
            }

            // NOTE initial responses are to the SOURCE of the request, not the via,
            //      respect rport though.

            if (transport.Send(ipaddr, port, msg))
            {
                ua.LogSent(msg);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A request also needs the same request URI as the first request.
        /// </summary>
        public bool Matches(RequestMessage msg)
        {
            if (initReq == null)
            {
                return false;
            }

            if (!msg.reqURI.Equals(initReq.reqURI))
            {
                return false;
            }

            return Matches((Message)msg);
        }

        public bool Matches(ResponseMessage msg)
        {
            if (initReq == null)
            {
                return false;
            }

            return Matches((Message)msg);
        }

        /// <summary>
        /// A message matches when its Call-ID and CSeq number equal those of the first request, the
        /// CSeq methods agree, and the From tags are both absent or equal. A message or first
        /// request without CSeq never matches.
        /// </summary>
        public bool Matches(Message msg)
        {
            if (initReq == null)
            {
                return false;
            }

            CallIdHeader callid = (CallIdHeader)msg.FindHeader(Header.HeaderType.CallId,1);
            CallIdHeader icallid = (CallIdHeader)initReq.FindHeader(Header.HeaderType.CallId,1);
            if (!callid.callId.Equals(icallid.callId))
            {
                return false;
            }

            CSeqHeader cseq = (CSeqHeader)msg.FindHeader(Header.HeaderType.CSeq,1);
            CSeqHeader icseq = (CSeqHeader)initReq.FindHeader(Header.HeaderType.CSeq,1);
            if (cseq == null || icseq == null)
            {
                return false;
            }

            if (cseq.seq != icseq.seq)
            {
                return false;
            }

            // CANCEL request can have the same cseq is the INVITE, because
            // it's supposed to be the same.  However we need to make sure
            // the methods don't match or we'll match the CANCEL to the
            // INVITE transaction too
            //
            // Method CANCEL, initReq method INVITE, should match
            // Method INVITE, initReq method INVITE should match
            // Method INVITE, initReq method CANCEL, should NOT
            if ((!cseq.method.Equals("ACK") || !icseq.method.Equals("INVITE")) &&
                !cseq.method.Equals(icseq.method))
            {
                // Methods pass when they are equal, or when an ACK meets an INVITE transaction.
                // Traced through the condition: ACK against INVITE makes the first part false and
                // passes, while CANCEL against INVITE makes both parts true and returns false
                // here.
                return false;
            }

            FromHeader from = (FromHeader)msg.FindHeader(Header.HeaderType.From,1);
            FromHeader ifrom = (FromHeader)initReq.FindHeader(Header.HeaderType.From,1);
            // One tag present and the other missing is a mismatch, while two missing tags match.
            if ((from.tag == null && ifrom.tag != null) ||
                (from.tag != null && ifrom.tag == null))
            {
                return false;
            }
            if (from.tag != null && !from.tag.Equals(ifrom.tag))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when processing should stop: a malformed INVITE, an unknown method, or any
        /// request after the transaction is Confirmed. Otherwise it returns true.
        /// </summary>
        public bool RemoteRequest(RequestMessage req)
        {
            int       seq = ((CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1)).seq;

            switch (state)
            {
                case State.Start:
                    // The first request fixes the transaction: its top Via branch, if any, becomes
                    // branch, and the request itself becomes initReq.
                    ViaHeader    via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
                    HeaderParam  branch = via.entries[0].FindParameter("branch");
                    if (branch != null)
                    {
                        this.branch = branch.val;
                    }

                    initReq = req;

                    switch (req.method)
                    {
                        // INVITE moves to Proceeding before HandleInvite runs, so the 100, 180 and
                        // final responses it sends go through LocalResponse's INVITE path.
                        // remoteSeq keeps the CSeq number used to recognise retransmits.
                        case "INVITE":
                            state = State.Proceeding;
                            invite = true;

                            remoteSeq = seq;
                            try
                            {
                                ua.uas.HandleInvite(req, this);
                            }
                            catch (InvalidMessageException)
                            {
                                Logger.Log(LogLevel.NOTICE, "Invalid INVITE message");
                                // An InvalidMessageException from HandleInvite drops the
                                // transaction without sending any response.
                                ua.transactions.Remove(this);
                                return false;
                            }
                            break;

                        case "REGISTER":
                            // REGISTER moves to Trying with no handler and no response.
                            state = State.Trying;
                            break;

                        case "OPTIONS":
                            state = State.Trying;
                            ua.uas.HandleOptions(req, this);
                            break;

                        case "CANCEL":
                            state = State.Trying;
                            ua.uas.HandleCancel(req, this);
                            break;

                        case "BYE":
                            state = State.Trying;
                            remoteSeq = seq;
                            ua.uas.HandleBye(req, this);
                            break;

                        case "MESSAGE":
                            state = State.Trying;
                            if (ua.config.allowIM)
                            {
                                ua.uas.HandleMessage(req, this);
                            }
                            else
                            {
                                ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
                            }
                            break;

                        case "REFER":
                            state = State.Trying;
                            ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
                            break;

                        case "INFO":
                            state = State.Trying;
                            ua.uas.HandleUnsupported(req, this, "405", "Method Not Allowed");
                            break;

                        // Unknown methods get 501 and return false.
                        default:
                            state = State.Trying;
                            ua.uas.HandleUnsupported(req, this, "501", "Not Implemented");
                            return false;
                    }
                    break;

                // resend response
                case State.Proceeding:
                    Logger.Debug("Transaction in proceeding state");

                    switch (req.method)
                    {
                        // A CANCEL matched to this transaction runs HandleCancel with this
                        // transaction, so its responses go through this object's LocalResponse.
                        case "CANCEL":
                            ua.uas.HandleCancel(req, this);
                            break;

                        case "INVITE":
                            // A retransmitted INVITE with the stored CSeq gets the last
                            // provisional response again, such as the 180. A different CSeq, or no
                            // response yet, is ignored.
                            if (seq != remoteSeq || lastRes == null)
                            {
                                break;
                            }

                            SendMessage(lastRes);

                            break;
                    }
                    break;

                case State.Trying:
                    Logger.Debug("Transaction in trying state");

                    if (req.method.Equals("CANCEL"))
                    {
                        ua.uas.HandleCancel(req, this);
                    }
                    break;

                // resend last response
                // this will also handle retrans of non-INVITE responses
                // and retrans of ACK on 2xx INVITE responses (in-dialog ACK)
                case State.Completed:
                    Logger.Debug("Transaction in completed state");

                    switch (req.method)
                    {
                        // ACK for the final response moves to Confirmed, stops the retransmit loop
                        // and schedules removal after T4.
                        case "ACK":
                            Logger.Debug("Got ACK, terminating transaction");
                            state = State.Confirmed;
                            CancelRetransmit();
                            ScheduleTerminate(Timer.T4);
                            break;

                        case "INVITE":
                            if (seq != remoteSeq || lastRes == null)
                            {
                                break;
                            }

                            // this will resend last message if it's a non-2xx
                            SendMessage(lastRes);
                            break;

                        default:
                            // Other requests matching a completed non-INVITE transaction get its
                            // final response again.
                            if (lastRes != null)
                            {
                                SendMessage(lastRes);
                            }
                            break;
                    }
                    break;

                // just swallow all requests
                case State.Confirmed:
                    Logger.Debug("Transaction in confirmed state");
                    // termSchedule ensures the delayed termination, four times T4, is scheduled
                    // only once however many requests arrive.
                    if (!termSchedule)
                    {
                        ScheduleTerminate(Timer.T4*4);
                        termSchedule = true;
                    }
                    return false;

                // shoudn't happen, non existant UAS transactions are created
                // when invite comes in
                case State.Terminated:
                    Logger.Debug("Packet in terminated state, should not happen");
                    break;
            }

            return true;
        }

        /// <summary>
        /// Sends a handler's response and advances the state. It returns false only when
        /// SendMessage fails. Responses the state does not send still return true: those in Start
        /// or Terminated, and those in Completed for methods other than CANCEL and OPTIONS.
        /// </summary>
        public bool LocalResponse(ResponseMessage res)
        {
            Logger.Debug("Response "+res.status+" "+res.reason);
            Logger.Debug("State: "+state);

            switch (state)
            {
                case State.Start:
                    Logger.Debug("UAS response in Start state");
                    break;

                case State.Proceeding:
                    // a non-invite's responses go as in Trying: a final one completes it
                    if (!invite)
                    {
                        goto case State.Trying;
                    }

                    // we're in proceeding for provisional as well as re-invite,
                    // don't retrans 1xx, we still detect new retrans since the
                    // INVITE will still match this transaction
                    if (res.status[0] == '1')
                    {
                        lastRes = res;
                    }
                    else
                    {
                        // A final INVITE response, 2xx or not, is retransmitted starting at T1
                        // with T2 as the second timer value. Removal is scheduled for 64 times T1
                        // unless an ACK or Terminate comes first.
                        ScheduleNonExpireRetransmit(Timer.T1, Timer.T2, res);
                        ScheduleTerminate(Timer.T1*64);
                        state = State.Completed;

                        // only non-1xx messages are resent
                        lastRes = res;
                    }

                    if (!SendMessage(res))
                    {
                        return false;
                    }
                    break;

                case State.Trying:
                    if (invite)
                    {
                        // Should not happen, go immediately to Proceeding state on invite
                        break;
                    }

                    // A non-INVITE provisional moves the transaction to Proceeding. A final one
                    // moves it to Completed and schedules removal after 64 times T1 without a
                    // retransmit loop; repeated requests are answered from lastRes instead.
                    if (res.status[0] == '1')
                    {
                        state = State.Proceeding;

                        if (!SendMessage(res))
                        {
                            return false;
                        }
                        break;
                    }

                    state = State.Completed;
                    ScheduleTerminate(Timer.T1*64);

                    if (!SendMessage(res))
                    {
                        return false;
                    }
                    break;

                case State.Completed:
                    // CANCEL responses don't replace the last final response
                    CSeqHeader cseq = (CSeqHeader)res.FindHeader(Header.HeaderType.CSeq, 1);
                    if (cseq.method.Equals("CANCEL"))
                    {
                        // SendMessage overwrites lastRes, so the final INVITE response is saved
                        // and restored to remain the one that is resent.
                        ResponseMessage savedRes = lastRes;

                        if (!SendMessage(res))
                        {
                            return false;
                        }

                        lastRes = savedRes;
                        break;
                    }
                    else if (cseq.method.Equals("OPTIONS"))
                    {
                        if (!SendMessage(res))
                        {
                            return false;
                        }

                        break;
                    }
                    break;

                case State.Terminated:
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// INVITE transactions go Start, Proceeding, Completed, Confirmed; other requests go Start,
        /// Trying, possibly Proceeding, then Completed. Terminated is set by Terminate or by the
        /// terminate event.
        /// </summary>
        public enum State
        {
            Start,
            Proceeding,
            Trying,
            Completed,
            Confirmed,
            Terminated
        };

        /// <summary>
        /// The first request received; every Matches overload returns false until it is set.
        /// </summary>
        public RequestMessage   initReq;

        private int             id;
        /// <summary>
        /// CSeq number of the INVITE or BYE, -1 before one arrives; a retransmitted INVITE must
        /// carry it to be answered again.
        /// </summary>
        private int             remoteSeq;
        private string          branch;

        private bool            invite;
        /// <summary>
        /// Status of the last response SendMessage parsed, 0 before any.
        /// </summary>
        private int             responseStatus;
        /// <summary>
        /// Last response passed to SendMessage; it is resent for retransmitted requests.
        /// </summary>
        private ResponseMessage lastRes;

        private State           state;
        /// <summary>
        /// Scheduler event id of the pending removal, or -1 when none is pending.
        /// </summary>
        private int             terminateId;

        /// <summary>
        /// Same convention for the retransmit loop; retransmitTimer and retransmitMsg are set
        /// together with it by both retransmit schedulers.
        /// </summary>
        private int             retransmitId;
        private Timer           retransmitTimer;
        private ResponseMessage retransmitMsg;

        private UA              ua;
        /// <summary>
        /// Set once the Confirmed state has scheduled its termination.
        /// </summary>
        private bool            termSchedule;

        /// <summary>
        /// Starts in Start with both event ids at -1 and takes its id from the UA's transaction
        /// list, which must therefore exist before any UASTrans is built.
        /// </summary>
        public UASTrans(UA ua)
        {
            this.ua = ua;

            invite = false;
            state = State.Start;
            initReq = null;
            remoteSeq = -1;
            terminateId = -1;
            retransmitId = -1;

            id = ua.transactions.NextTransId();
            branch = null;
            termSchedule = false;
            responseStatus = 0;
        }

        public string Branch
        {
            get { return branch; }
            set { branch = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool Invite
        {
            get { return invite; }
            set { invite = value; }
        }

        public int ResponseStatus
        {
            get { return responseStatus; }
            set { responseStatus = value; }
        }
    }
}
