/*
 * Answers incoming SIP requests on the server side of a user agent. Each handler reads headers
 * from the request, decides the outcome and passes a response to the UASTrans it was given, whose
 * LocalResponse sends it and advances its state. Every response starts from BuildResponse, which
 * copies the request's Via chain and dialog headers. An INVITE is checked in a fixed order; a
 * re-INVITE is then answered at once, while a new one becomes a Call that stores its transaction
 * id and rings. AcceptCall or RejectCall later finishes that transaction, and HandleAck ties the
 * ACK back to the call.
 */
using System;
using System.Text;
using RTP;
using SIP.SDP;

namespace SIP
{
    /// <summary>
    /// Holds no state besides the shared UA reference, from which every handler takes calls,
    /// codecs, transports and transactions.
    /// </summary>
    public class UAS
    {
        //
        // Variables
        //

        public UA       ua;

        //
        // Constructors
        //

        public UAS(UA ua)
        {
            this.ua = ua;
        }

        //
        // Instance Methods
        //

        public ResponseMessage BuildResponse(string status, string reason, RequestMessage req)
        {
            // Builds a response without a body; the two trailing nulls fill the content-type and
            // content parameters of the full overload.
            return BuildResponse(status, reason, req, null, null);
        }

        /// <summary>
        /// Builds the response header set from the request in a fixed order: every Via, then the
        /// first To, From, Call-ID and CSeq, then Max-Forwards 70 and a Server header from the
        /// configured user agent string. Callers add any body and its Content-Type header
        /// afterwards, as the 200 OK paths do.
        /// </summary>
        public ResponseMessage BuildResponse(string status, string reason,
                                RequestMessage req, string contentType, byte[] content)
        {
            ResponseMessage       res = new ResponseMessage("SIP/2.0", status, reason);
            Header                orig;
            int                   index = 1;

            // FindHeader is 1-based and returns null past the last Via, so the loop copies every
            // Via in its original order, topmost first, letting the response retrace the request's
            // path.
            while ((orig = req.FindHeader(Header.HeaderType.Via, index)) != null)
            {
                res.AddHeaderLast(orig);
                index++;
            }

            // The To header is taken from the request as it stands, so it must already carry a tag
            // for the response to have one; AcceptCall sets the tag on the stored INVITE before
            // building its 200.
            res.AddHeaderLast(req.FindHeader(Header.HeaderType.To, 1));
            res.AddHeaderLast(req.FindHeader(Header.HeaderType.From, 1));
            res.AddHeaderLast(req.FindHeader(Header.HeaderType.CallId, 1));
            res.AddHeaderLast(req.FindHeader(Header.HeaderType.CSeq, 1));

            res.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
            res.AddHeaderLast(Header.Parse("Server: "+ua.config.userAgent));

            return res;
        }

        //
        // Request Handlers
        //

        public void HandleInvite(RequestMessage req, UASTrans trans)
        {
            // Screens an INVITE in a fixed order and sends at most one error response, returning
            // at the first failed check: Require, dialog lookup, Content-Type, the first media
            // line, connection data, then a shared audio codec. A missing Content-Type or body
            // throws InvalidMessageException instead; RemoteRequest catches it and drops the
            // transaction without answering.
            CallIdHeader    callid = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
            FromHeader      from = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
            ToHeader        to = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
            CSeqHeader      cseq = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);
            ViaHeader       via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
            SubjectHeader   subject = (SubjectHeader)req.FindHeader(Header.HeaderType.Subject, 1);
            TimestampHeader timestamp = (TimestampHeader)req.FindHeader(Header.HeaderType.Timestamp, 1);
            ContactHeader   contact = (ContactHeader)req.FindHeader(Header.HeaderType.Contact, 1);
            ContentTypeHeader contenttype = (ContentTypeHeader)req.FindHeader(Header.HeaderType.ContentType, 1);
            RequireHeader   require = (RequireHeader)req.FindHeader(Header.HeaderType.Require, 1);
            Call            call = null;
            bool            reinvite = false;
            ResponseMessage res;

            if (contenttype == null)
            {
                throw new InvalidMessageException("Missing content-type in INVITE");
            }

            // Any Require option is rejected with 420; the loop returns on its first pass, so the
            // Unsupported header names only the first option listed.
            if (require != null)
            {
                foreach (string option in require.options)
                {
                    res = BuildResponse("420", "Bad Extension", req);
                    res.AddHeaderLast(Header.Parse("Unsupported: "+option));
                    trans.LocalResponse(res);
                    return;
                }
            }
            // Both tags present marks an in-dialog request, which must match an existing call
            // under this Call-ID and tag pair or gets 481. If either tag is missing, the request
            // is handled as a new call.
            if (to.tag != null && from.tag != null)
            {
                call = ua.FindCall(callid.callId, from.tag, to.tag );
                if (call == null)
                {
                    res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
                    res.AddHeaderLast(Header.Parse(ua.AllowHeader));
                    trans.LocalResponse(res);
                    return;
                }

                Logger.Debug("Got REINVITE");
                reinvite = true;
            }

            // Check that we can handle the content type
            if (contenttype.content.ToLower().CompareTo("application/sdp") != 0)
            {
                res = BuildResponse("415", "Unsupported Media Type", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                trans.LocalResponse(res);
                return;
            }

            if (req.body == null)
            {
                throw new InvalidMessageException("Missing body in INVITE message");
            }

            // The body is decoded as ASCII and only the first m= line is examined.
            SIP.SDP.Message sdp = SIP.SDP.Message.Parse(Encoding.ASCII.GetString(req.body));
            ItemMedia audio = (ItemMedia)sdp.FindItem('m', 1);

            if (audio == null)
            {
                res = BuildResponse("606", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: Missing media item ('m') in SDP"));
                trans.LocalResponse(res);
                return;
            }

            // Check that the transport of the media is RTP/AVP
            if (audio.transport.ToLower().CompareTo("rtp/avp") != 0)
            {
                res = BuildResponse("488", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: Only supported SDP media type is RTP/AVP"));
                trans.LocalResponse(res);
                return;
            }

            ItemConnectionData conn = (ItemConnectionData)sdp.FindItem('c', 1);
            if (conn == null)
            {
                res = BuildResponse("606", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: Missing connection item ('c') in SDP"));
                trans.LocalResponse(res);
                return;
            }

            // Address type and network type are compared case-insensitively, so IP4 and IN in
            // upper case also pass.
            if (!conn.addrType.ToLower().Equals("ip4"))
            {
                res = BuildResponse("606", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: Unsupported SDP connetion ('c') address type"));
                trans.LocalResponse(res);
                return;
            }

            if (!conn.netType.ToLower().Equals("in"))
            {
                res = BuildResponse("606", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: Unsupported connection ('c') net type"));
                trans.LocalResponse(res);
                return;
            }

            //
            // Check that we have this payload and that it's audio
            //

            Tokenizer toks = new Tokenizer(audio.fmts);
            // Walks the space-separated payload numbers of the m= line; for fmts "0 8 101" it
            // tries 0, then 8, then 101. A number counts only if it has an rtpmap attribute whose
            // encoding names a configured AVP marked audio. Payloads without rtpmap are skipped,
            // and the first match ends the search.
            bool      found = false;

            while (toks.HasMore)
            {
                string str = toks.Next(' ');
                ItemAttribute.AttrRtpmap rtpmap = sdp.FindMediaRTPMapAttr(audio, str);

                if (rtpmap != null)
                {
                    AVP avp = ua.config.FindAVP(rtpmap.encoding);
                    if (avp != null && avp.audio)
                    {
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                Logger.Debug("No common codec");
                res = BuildResponse("488", "Not Acceptable Here", req);
                res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
                res.AddHeaderLast(Header.Parse("Warning: No common codecs for session"));
                trans.LocalResponse(res);
                return;
            }

            // If it's a re-INVITE then skip notifiying ui that we're ringing
            // Create the call later when we know we're going to accept it.
            if (reinvite)
            {
                // call is non-null here because reinvite is set only after FindCall succeeded; the
                // first Contact URI replaces the call's stored contact.
                if (contact != null && contact.contacts.Length > 0)
                {
                    call.contact = contact.contacts[0].contact.uri;
                }

                // NAT handling is assumed when there is no usable Contact; otherwise the UA
                // decides from the first contact's host and transport.
                bool nat = contact == null || contact.contacts.Length == 0 ||
                           ua.ShouldNAT(contact.contacts[0].contact.host,
                                        contact.contacts[0].contact.transport);

                res = BuildResponse("200", "OK", req);
                if (call.HasRoute)
                {
                    res.AddHeaderLast(Header.Parse(call.RouteHeader));
                }

                // With an offer in the request, the answer is built against that offer and
                // labelled application/sdp. The other branch builds SDP from the call alone and
                // adds no Content-Type.
                if (req.body == null || req.body.Length == 0)
                {
                    res.body = ua.BuildSDP(call, nat);
                }
                else
                {
                    res.body = ua.BuildSDP(SIP.SDP.Message.Parse(System.Text.Encoding.ASCII.GetString(req.body)),
                                                                 call, nat);
                    res.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
                }

                // add all the codecs to our channel
                System.Collections.IEnumerator iter = ua.config.GetCodecs();
                // Every configured codec is added to the call's RTP channel as a new RTPCodec
                // before UpdateRTP applies the remote SDP; AcceptCall repeats the same loop for a
                // new call.
                AVP avp;
                RTPCodec codec;

                while (iter.MoveNext())
                {
                    avp = ((UAConfigCodec) iter.Current).codec;
                    codec = new RTPCodec(avp.name, avp.type, -1, AVP.GetCodec(avp.type), avp.name, avp.freq, avp.channels);
                    call.rtpChannel.AddCodec(codec);
                }

                ua.UpdateRTP(call, sdp);
                
                // The 200 goes out on the same INVITE transaction; a re-INVITE creates no Call and
                // does not ring.
                trans.LocalResponse(res);
                return;
            }

            // The 100 Trying is sent before any call state exists. LocalResponse keeps it as the
            // last response, so a retransmitted INVITE routed to this transaction is answered with
            // it while the call is set up.
            res = BuildResponse("100", "Trying", req);
            if (timestamp != null)
            {
                TimeSpan diff;
    
                // req.received is the arrival time. Only the whole-seconds component of the
                // difference is used, so 2.7 s elapsed gives a delay of 2, and under one second
                // the delay is not assigned.
                diff = DateTime.Now.Subtract(req.received);
                if (diff.Seconds > 0)
                {
                    timestamp.delay = diff.Seconds;
                }

                res.AddHeaderLast(timestamp);
                // reset the delay to default so we don't send it on retrans
                timestamp.delay = -1;
            }
            res.AddHeaderLast(Header.Parse(ua.AllowHeader));
            res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
            trans.LocalResponse(res);

            // The Call is created only once the offer is acceptable. It takes the local RTP port
            // range from config, is marked inbound and gets a fresh local tag before it is
            // registered with the UA, so later requests on this dialog can find it.
            call = new Call(req);

            call.rtpChannel.localPortLow = ua.config.RtpPortLow;
            call.rtpChannel.localPortHigh = ua.config.RtpPortHigh;

            call.inbound = true;
            call.dialog.LocalTag = ua.CreateTag();
            ua.AddCall(call);

            /*
             * Save the transaction id away in case we want to take the
             * call later and need to send a response later.
             */
            call.transactionId = trans.Id;
            // The INVITE is kept because AcceptCall builds its 200 from it, and RejectCall reaches
            // this transaction through transactionId.
            call.invite = req;

            Address otheruri = null;

            // The call is marked secure only when the request arrived over TLS and its request URI
            // has the sips scheme; a plain sip URI over TLS stays non-secure.
            if (req.tls)
            {
                otheruri = Address.Parse(req.reqURI);
                if (otheruri.type.Equals("sips"))
                {
                    call.secure = true;
                }
            }

            if (contact != null && contact.contacts.Length > 0)
            {
                call.contact = contact.contacts[0].contact.uri;
            }

            // Record-Route entries are appended in the order they appear, header by header and
            // then entry by entry within each header, before RouteFinal is set to true.
            RecordRouteHeader rr;
            int rridx = 1;

            while ((rr = (RecordRouteHeader)req.FindHeader(Header.HeaderType.RecordRoute, rridx)) != null)
            {
                for (int idx = 0; idx < rr.routes.Count; idx++)
                {
                    call.AddRouteLast((URI)rr.routes[idx]);
                }

                rridx++;
            }
            call.RouteFinal = true;

            // Ring returning false is answered with 486 Busy Here; by this point the Call has
            // already been added to the UA.
            if (!ua.Ring(call))
            {
                res = BuildResponse("486", "Busy Here", req);
                res.AddHeaderLast(Header.Parse(ua.AllowHeader));
                trans.LocalResponse(res);
                return;
            }

            // On success the transaction stays in Proceeding with the 180 as its last response,
            // and the final answer comes later from AcceptCall or RejectCall.
            res = BuildResponse("180", "Ringing", req);
            res.AddHeaderLast(Header.Parse(ua.AllowHeader));
            res.AddHeaderLast(Header.Parse("Accept: application/sdp"));
            trans.LocalResponse(res);

            /* 200 OK will be sent by call when the ua or service accepts/rejects the call.
               This is not the case for re-INVITE, where we always send at least some
               SDP answer in the 200 OK */
        }

        /// <summary>
        /// Answers OPTIONS with 200 and a Contact built from the configured address. NAT is assumed
        /// when the request has no Contact; otherwise it is decided from the first contact's host
        /// and transport.
        /// </summary>
        public void HandleOptions(RequestMessage req, UASTrans trans)
        {
            ResponseMessage     res;
            string              contact;
            ContactHeader       c = (ContactHeader)req.FindHeader(Header.HeaderType.Contact, 1);

            if (c != null && c.contacts.Length > 0)
            {
                Address             addr = c.contacts[0].contact;
                bool                nat = ua.ShouldNAT(addr.host, addr.transport);

                contact = ua.BuildContact(ua.config.address, nat, false);
            }
            else
            {
                contact = ua.BuildContact(ua.config.address, true, false);
            }

            res = BuildResponse("200", "OK", req);
            res.AddHeaderLast(Header.Parse("Contact: "+contact));
            trans.LocalResponse(res);
        }

        /// <summary>
        /// Ends a dialog found by Call-ID and both tags, or answers 481 if there is none. The 200,
        /// with the call's route header if it has one, is sent before RemoteHangup tears the call
        /// down.
        /// </summary>
        public void HandleBye(RequestMessage req, UASTrans trans)
        {
            Call                call;
            ResponseMessage     res;
            FromHeader          from = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
            ToHeader            to = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
            CallIdHeader        callid = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);

            call = ua.FindCall(callid.callId, from.tag, to.tag);
            if (call == null)
            {
                res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
                trans.LocalResponse(res);
                return;
            }

            res = BuildResponse("200", "OK", req);
            if (call.HasRoute)
            {
                res.AddHeaderLast(Header.Parse(call.RouteHeader));
            }
            trans.LocalResponse(res);

            ua.RemoteHangup(call);
        }

        /// <summary>
        /// ACK arrives without a transaction and never receives a response.
        /// </summary>
        public void HandleAck(RequestMessage req)
        {
            Call         call;
            FromHeader   from = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
            ToHeader     to = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
            CallIdHeader callid = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);

            call = ua.FindCall(callid.callId, from.tag, to.tag);
            if (call == null)
            {
                // Assume maybe it's an ACK for 486 Busy and the transaction
                // is handling it
                return;
            }

            UASTrans        trans;

            // Until the call is connected, the ACK closes the INVITE transaction stored on the
            // call. Terminate cancels its pending terminate and retransmit events and removes it
            // from the list, which stops resends of the 200. If that transaction cannot be found,
            // the method returns before ua.Connected.
            if (!call.connected)
            {
                trans = ua.transactions.FindUASTrans(call.transactionId);
                if (trans == null)
                {
                    Logger.Debug("Could not find UAS transaction\n");
                    return;
                }
                trans.Terminate();
            }

            // Only a call that AcceptCall marked accepted is reported connected; an ACK for any
            // other final response ends here.
            if (call.accepted)
            {
                ua.Connected(call);
            }
        }

        /// <summary>
        /// CANCEL is answered on its own transaction, while the matching INVITE transaction gets a
        /// 487 built from its own initial request.
        /// </summary>
        public void HandleCancel(RequestMessage req, UASTrans trans)
        {
            CallIdHeader    callid = (CallIdHeader)req.FindHeader(Header.HeaderType.CallId, 1);
            FromHeader      from = (FromHeader)req.FindHeader(Header.HeaderType.From, 1);
            ToHeader        to = (ToHeader)req.FindHeader(Header.HeaderType.To, 1);
            CSeqHeader      cseq = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);
            ViaHeader       via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
            ResponseMessage res;
            Call            call;
            UASTrans        cancelTrans;
            HeaderParam     param = null;
            bool            draftBranch = false;

            // A top-Via branch starting with the SIP magic cookie z9hG4bK allows lookup by branch
            // value. A branch shorter than seven characters or with any other prefix falls back to
            // matching on the request's fields.
            if (via != null)
            {
                param = via.entries[0].FindParameter("branch");
                if (param != null && param.val != null && param.val.Length >= 7 &&
                    param.val[0] == 'z' && param.val[1] == '9' && param.val[2] == 'h' &&
                    param.val[3] == 'G' && param.val[4] == '4' && param.val[5] == 'b' &&
                    param.val[6] == 'K')
                {
                    draftBranch = true;
                }
            }

            cseq = (CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1);

            // find by branch param of our via and request-uri to find transaction
            if (draftBranch)
            {
                cancelTrans = ua.transactions.FindUASTrans(param.val, "INVITE");
            }
            else
            {
                // old style, no branch match CANCEL,callid,requri,fromtag
                cancelTrans = ua.transactions.FindUASTrans(req);
            }

            // No matching transaction gives 481 on the CANCEL's own transaction.
            if (cancelTrans == null)
            {
                res = BuildResponse("481", "Transaction Does Not Exist", req);
                trans.LocalResponse(res);
                return;
            }

            // find invite by transaction
            if (cancelTrans.initReq.method.Equals("INVITE"))
            {
                // The call is found through the transaction id saved in call.transactionId when
                // the INVITE arrived.
                call = ua.FindCallByTransaction(cancelTrans.Id);
                if (call == null)
                {
                    res = BuildResponse("481", "Call/Transaction Does Not Exist", req);
                    trans.LocalResponse(res);
                    return;
                }

                if (call != null)
                {
                    // The 487 is sent first on the INVITE transaction, which moves it to Completed
                    // and starts its retransmission. The CANCEL then gets 200, and only after that
                    // is the UA told the call was canceled.
                    res = BuildResponse("487", "Request Terminated", cancelTrans.initReq);

                    if (call.HasRoute)
                    {
                        res.AddHeaderLast(Header.Parse(call.RouteHeader));
                    }

                    cancelTrans.LocalResponse(res);

                    res = BuildResponse("200", "OK", req);
                    if (call.HasRoute)
                    {
                        res.AddHeaderLast(Header.Parse(call.RouteHeader));
                    }

                    trans.LocalResponse(res);

                    ua.Canceled(call);
                    return;
                }
            }
            else
            {
                // A transaction found for any method other than INVITE gets 405 with an Allow
                // header.
                res = BuildResponse("405", "Method Not Allowed", req);
                res.AddHeaderLast(Header.Parse(ua.AllowHeader));
                res.AddHeaderLast(Header.Parse("Warning: CANCEL only supported on INVITE requests"));
                trans.LocalResponse(res);
                return;
            }
        }

        /// <summary>
        /// Hands the request to the UI callback first, then answers 200 on the same transaction.
        /// </summary>
        public void HandleMessage(RequestMessage req, UASTrans trans)
        {
            ua.uiCallback.InboundIM(req);
            ResponseMessage res = BuildResponse("200", "OK", req);
            trans.LocalResponse(res);
        }

        /// <summary>
        /// Status and reason come from the caller: RemoteRequest passes 405 for REFER, INFO and
        /// MESSAGE with IM disabled, and 501 for unknown methods. The Allow header lists what the
        /// UA does accept.
        /// </summary>
        public void HandleUnsupported(RequestMessage req, UASTrans trans, string status, string reason)
        {
            ResponseMessage     res = BuildResponse(status, reason, req);

            res.AddHeaderLast(Header.Parse(ua.AllowHeader));

            if (status.Equals("405"))
            {
                res.AddHeaderLast(Header.Parse(ua.AllowHeader));
            }

            trans.LocalResponse(res);
        }

        /// <summary>
        /// Completes an inbound INVITE with 200 OK. If the saved contact does not parse as an
        /// Address, it returns false without sending anything; otherwise the answer is sent and
        /// true is returned.
        /// </summary>
        public bool AcceptCall(Call call, UASTrans trans)
        {
            ResponseMessage res;
            bool            nat;
            Address addr = null;

            try
            {
                addr = Address.Parse(call.contact);
            }
            catch (AddressException)
            {
                return false;
            }

            nat = ua.ShouldNAT(addr.host, addr.transport);

            // The local tag chosen in HandleInvite is written into the stored INVITE's To header,
            // so the 200 built from that INVITE carries it.
            ToHeader to = (ToHeader)call.invite.FindHeader(Header.HeaderType.To, 1);
            to.tag = call.dialog.LocalTag;

            res = BuildResponse("200", "OK", call.invite);
            if (call.HasRoute)
            {
                res.AddHeaderLast(Header.Parse(call.RouteHeader));
            }

            call.Start();
            if (call.invite.body == null || call.invite.body.Length == 0)
            {
                res.body = ua.BuildSDP(call, nat);
            }
            else
            {
                res.body = ua.BuildSDP(SIP.SDP.Message.Parse(System.Text.Encoding.ASCII.GetString(call.invite.body)),
                                                             call, nat);
                res.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
            }

            // add all the codecs to our channel
            System.Collections.IEnumerator iter = ua.config.GetCodecs();
            AVP avp;
            RTPCodec codec;

            while (iter.MoveNext())
            {
                avp = ((UAConfigCodec) iter.Current).codec;
                codec = new RTPCodec(avp.name, avp.type, -1, AVP.GetCodec(avp.type), avp.name, avp.freq, avp.channels);
                call.rtpChannel.AddCodec(codec);
            }

            ua.UpdateRTP(call, call.remoteSDP);
            // accepted is set before the 200 is sent, so the ACK for it reaching HandleAck reports
            // the call connected.
            call.accepted = true;

            trans.LocalResponse(res);

            return true;
        }

        /// <summary>
        /// Declines a ringing call with 603 on the INVITE transaction found by the id saved on the
        /// call, and returns false when that transaction is not found.
        /// </summary>
        public bool RejectCall(Call call)
        {
            ResponseMessage res;
            UASTrans        trans = ua.transactions.FindUASTrans(call.transactionId);

            if (trans == null)
            {
                Logger.Debug("Reject on unknown transaction");
                return false;
            }

            res = BuildResponse("603", "Decline", trans.initReq);
            if (call.HasRoute)
            {
                res.AddHeaderLast(Header.Parse(call.RouteHeader));
            }

            trans.LocalResponse(res);

            return true;
        }

        // connected is called when we get an ack
        public void Connected(UASTrans trans)
        {
            // Forwards this transaction's id to the UA's Connected overload.
            ua.Connected(trans.Id);
        }
    }
}
