/*
 * Builds and sends the user agent's outgoing SIP requests: INVITE, CANCEL, BYE, MESSAGE, REGISTER
 * and OPTIONS. Each public method parses the target and decides whether to advertise the NAT
 * address (doNAT). It then creates a UACTrans and inserts it into ua.transactions before sending,
 * because responses can arrive asynchronously. It builds the message with a private Build helper
 * and passes it to LocalRequest, removing the transaction again if that fails. BYE instead goes
 * through ua.transactions.HandleLocalMessage.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SIP
{
	/**
	 * Handles UA Client components (builds and sends messages)
	 */

	public class UAC
	{
		public UA           ua;
		
		public UAC(UA ua)
		{
			this.ua = ua;
		}

		/**
		 * Starts an outbound call to remoteAddr
		 * Requires exclusive access to UA
		 */
		public Call StartCall(string remoteAddr)
		{
			UACTrans t = new UACTrans(ua);
			Call c;
			RequestMessage req;
			string tag, callId;
			int seq;
			// NAT stays on unless the resolved target is a local address. It also turns off when
			// the target resolves to the configured natIP and carries an internal host, in which
			// case that internal host replaces the public one.
			bool doNAT = true;

			// Handle local -> local address so 127.0.0.1 works
			Address r;
			try {
				r = Address.Parse(remoteAddr);
				// A null lookup result leaves doNAT true and the address unchanged.
				IPAddress addrIP = ua.SRVLookup(r.host, r.transport);

				if (addrIP != null) {
					if (Network.AddrIsLocal(addrIP))
						doNAT = false;
				
					// Handle NAT'ed address, where UA is local (like vpn)
					if (r.intern != null && ua.config.natIP!=null) {
						// An unparsable natIP raises FormatException, which is swallowed, so the
						// call proceeds with NAT on.
						try {
							IPAddress natIP = IPAddress.Parse(ua.config.natIP);
							if (natIP.Equals(addrIP)) {
								doNAT = false;
								r.host = r.intern;
							}
						} catch (FormatException) { }
					}
				
				}
			} catch (AddressException) {
				// A bad address returns null, whereas a send failure below throws.
				return null;
			}

			// Must intert before sending, pkts can arrive async

			ua.transactions.Insert(t);

			// Identify the transaction for matching responses

			tag = ua.CreateTag();
			callId = ua.CreateCallId(remoteAddr);
			seq = (int)ua.CreateSeq();
			req = BuildInvite(r.PlainURI, t, callId, seq, tag, doNAT);

			// Create data structures for handling call
		
			ua.config.Lock();

			// The call is created with the INVITE transaction's id, the same tag and Call-ID as
			// the request, and the even-adjusted RTP port range from the config.
			c = new Call(t.id,ua.config.address.uri,tag,r.PlainURI,callId,seq);
			c.rtpChannel.localPortLow = ua.config.RtpPortLow;
			c.rtpChannel.localPortHigh = ua.config.RtpPortHigh;
			c.inbound = false;
		
			// Add preferred encodings

			System.Collections.IEnumerator e = ua.config.GetCodecs();
			// The codec list is read while the config lock is held. Each entry becomes an RTPCodec
			// carrying its native codec from AVP.GetCodec, in priority order.
			while (e.MoveNext()) {
				RTP.AVP avp = ((UAConfigCodec)e.Current).codec;
				RTP.RTPCodec enc = new RTP.RTPCodec(avp.name,avp.type,-1,RTP.AVP.GetCodec(avp.type),avp.name,avp.freq,avp.channels);
				c.rtpChannel.AddCodec(enc);
			}

			ua.config.Unlock();
			
			// The call is started and registered with the UA before BuildSDP, which reads the call
			// to produce the offer body.
			c.Start();

			ua.AddCall(c);

			// Build INIVTE request message
		
			req.AddHeaderLast(Header.Parse("Content-Type: application/sdp"));
			req.body = ua.BuildSDP(c, doNAT);
			c.invite = req;
			c.doNAT = doNAT;
			
			// Send
		
			if (!t.LocalRequest(req)) {
				c.End();
				ua.RemoveCall(c);
				ua.transactions.Remove(t);
				throw new TransportException("Transport Failure");
			}

			return c;
		}

		/**
		 * Cancels the specified call on the hooked instance
		 * Requires exclusive access to UA
		 */
		public bool CancelCall(Call call)
		{
			// The call is marked ended and canceled before the transaction lookup, so it stays
			// ended even when false is returned.
			call.End();
			call.canceled = true;

			RequestMessage req = BuildCancel(call);

			UACTrans t = ua.transactions.FindUACTrans(call.transactionId);
			if (t == null) {
				Logger.Debug("CANCEL on invalid transaction");
				return false;
			}
			
			// While the INVITE is still being retransmitted, the CANCEL waits on that transaction
			// for the first provisional response, then goes out in a transaction of its own.
			if (t.state == UACTrans.State.Calling) {
				t.cancel = req;
				t.CancelRetransmit();
			} else {
				// spawn a new transaction for cancel
				t = new UACTrans(ua);
				ua.transactions.Insert(t);
				t.LocalRequest(req);
			}

			return true;
		}

		/**
		 * Send to URI
		 */
		public bool SendIM(string uri, string message) {
			// This transaction is inserted only after the recipient parses; a parse failure
			// returns false without inserting it.
			UACTrans t = new UACTrans(ua);
			bool doNAT = true;
			
			Address r;
			
			try {
				// Handle local -> local address so 127.0.0.1 works
				r = Address.Parse(uri);
				IPAddress addrIP = ua.SRVLookup(r.host, r.transport);

				if (addrIP != null) {
					if (Network.AddrIsLocal(addrIP))
						doNAT = false;

					// Handle NAT'ed address, where UA is local (like vpn)
					if (r.intern != null && ua.config.natIP!=null) {
						try {
							IPAddress natIP = IPAddress.Parse(ua.config.natIP);
							if (natIP.Equals(addrIP)) {
								doNAT = false;
								r.host = r.intern;
							}
						} catch (FormatException) { }
					}

				}
			} catch (AddressException e) {
				Logger.Log(LogLevel.NOTICE, "Invalid URI as message recipient: " + e.Message);
				return false;
			}

			ua.transactions.Insert(t);

			string tag, callId;
			int seq;
			
			// Identify the transaction for matching responses

			tag = ua.CreateTag();
			// The Call-ID seed combines the URI and the message text.
			callId = ua.CreateCallId(uri + message);
			seq = (int)ua.CreateSeq();
			
			RequestMessage req = BuildMessage(r, message, callId, tag, seq, doNAT);			
			
			// Build request message
			req.AddHeaderLast(Header.Parse("Content-Type: text/plain"));
			// The body is the UTF-8 encoding of the text, sent as text/plain with no charset
			// parameter.
			req.body = Encoding.UTF8.GetBytes(message);
			
			// Send
			
			if (!t.LocalRequest(req)) {
				ua.transactions.Remove(t);
				throw new TransportException("Transport Failure");
			}
				
			return true;
		}			
		
		/**
		 * Hangup up the specifed call, sending Bye if connected otherwise
		 * sending Cancel
		 * Requires exclusive access to UA
		 */
		public bool HangUp(Call call)
		{
			// A call that never connected is canceled instead, and CancelCall's result is
			// returned.
			if (!call.connected) {
				Logger.Debug("Call not connected, canceling");
				return CancelCall(call);
			}

			call.End();

			RequestMessage req = BuildBye(call);
			// The BYE is handed to the transaction layer, which creates its own transaction;
			// HangUp returns true either way.
			ua.transactions.HandleLocalMessage(req);
			return true;
		}

		// Requires exlusive access to UA
		public int Register(Registration reg, int expires) {
			UACTrans t = new UACTrans(ua);
			string tag;
			uint seq;
			RequestMessage req;

			Address addr;
			try {
				addr = Address.Parse(reg.uri);
			} catch (AddressException) {
				Logger.Log(LogLevel.NOTICE, "Unparsable address: '" + reg.uri + "'");
				return -1;
			}
			// Here ShouldNAT decides NAT from the host and transport, unlike the inline checks in
			// StartCall and SendIM.
			bool doNAT = ua.ShouldNAT(addr.host, addr.transport);

			// Must intert before sending, pkts can arrive async
			
			ua.transactions.Insert(t);
			
			tag = ua.CreateTag();
			
			// The CSeq and Call-ID come from the Registration object rather than from new UA
			// values.
			seq = reg.NextCSeq;
	
			// Create registration request
			
			req = BuildRegister(addr.original, reg.callId, tag, seq, expires, doNAT);

			if (req == null) {
				Logger.Debug("Failed to build REGISTER packet");
				ua.transactions.Remove(t);
				return -1;
			}

			if (!t.LocalRequest(req)) {
				Logger.Debug("Failed to process local REGISTER request");
				ua.transactions.Remove(t);
				return -1;
			}
			
			// Returns the transaction id, or -1 on any failure.
			return t.id;
		}
		
		public bool QueryOptions(string addr) {
			UACTrans t = new UACTrans(ua);
			string tag;
			int seq;
			RequestMessage req;

			Address remote;
			try {
				remote = Address.Parse(addr);
			} catch (AddressException) {
				Logger.Log(LogLevel.NOTICE, "Unparsable address: '" + addr + "'");
				return false;
			}
			bool doNAT = ua.ShouldNAT(remote.host, remote.transport);

			// Must intert before sending, pkts can arrive async
			ua.transactions.Insert(t);
			
			tag = ua.CreateTag();
			seq = (int)ua.CreateSeq();
			
			// Create options request
			
			string callid = ua.CreateCallId(addr);
			// Same flow as Register, but with a new Call-ID and CSeq from the UA; reports success
			// as a bool.
			req = BuildOptions(remote.original, callid, tag, seq, doNAT);
			
			if (req == null) {
				Logger.Debug("Failed to build OPTIONS packet");
				ua.transactions.Remove(t);
				return false;
			}

			if (!t.LocalRequest(req)) {
				ua.transactions.Remove(t);
				return false;
			}
			
			return true;
		}
		
		/**
		 * Internal packet building routines
		 */


		private RequestMessage BuildInvite(string remoteAddr, UACTrans trans,
				string callId, int seq, string tag, bool doNAT)
		{
			// Only the rport flag is read under the config lock; it adds ";rport" to the Via.
			string rport = "";
			ua.config.Lock();
			if (ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			RequestMessage req = new RequestMessage("INVITE",remoteAddr,"SIP/2.0");
			// The branch is the fixed z9hG4bK prefix plus a GUID derived from the Call-ID, target
			// and local tag.
			req.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + 
					ua.AdvertiseAddress(doNAT) + ";branch=z9hG4bK" + 
					Util.GenerateGUID(callId + remoteAddr + tag) + rport));
			req.AddHeaderLast(Header.Parse("From: " + ua.config.address.uri + ";tag=" + tag));
			// The To header carries no tag; the remote tag comes back in the responses.
			req.AddHeaderLast(Header.Parse("To: <" + remoteAddr + ">"));
			req.AddHeaderLast(Header.Parse("CSeq: " + seq + " INVITE"));
			req.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			// The INVITE, CANCEL and BYE pass false as BuildContact's last argument; REGISTER and
			// OPTIONS pass true.
			req.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(ua.config.address, doNAT, false) + ">"));
			req.AddHeaderLast(Header.Parse(ua.AllowHeader));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			return req;
		}
		
		private RequestMessage BuildRegister(string addr, string callId,
				string tag, uint seq, int expires, bool doNAT)
		{
			string rport = "";

			Address local;
			Address remote;
			try {
				remote = Address.Parse(addr);
			} catch (AddressException e) {
				Logger.Log(LogLevel.NOTICE, "Can not register address: " + e.Message);
				return null;
			}
			ua.config.Lock();
			local = ua.config.address;
			if (ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			// The request URI is "sip:" plus the registrar host only, while To carries the full
			// address.
			RequestMessage req = new RequestMessage("REGISTER", "sip:" + remote.host);
			req.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + ua.AdvertiseAddress(doNAT) +
					";branch=z9hG4bK" + Util.GenerateGUID(callId + addr + tag) + rport));
			req.AddHeaderLast(Header.Parse("From: " + local.ToString() + ";tag=" + tag));
			req.AddHeaderLast(Header.Parse("To: <" + addr + ">"));
			req.AddHeaderLast(Header.Parse("CSeq: " + seq + " REGISTER"));
			req.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			// The expiry is sent as a Contact parameter.
			req.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(local, doNAT, true)
					+ ">;expires=" + expires));
			req.AddHeaderLast(Header.Parse(ua.AllowHeader));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			return req;
		}

		private RequestMessage BuildCancel(Call call)
		{
			// The CANCEL reuses the INVITE's first Via, Call-ID, From and To, plus its CSeq number
			// with the method changed, so it refers to the same INVITE. The remote tag is added to
			// To once the dialog knows it.
			CSeqHeader invite_seq = (CSeqHeader)call.invite.FindHeader(Header.HeaderType.CSeq,1);
			ViaHeader invite_via = (ViaHeader)call.invite.FindHeader(Header.HeaderType.Via,1);
			ToHeader invite_to = (ToHeader)call.invite.FindHeader(Header.HeaderType.To,1);
			if (call.dialog.RemoteTag != null)
				invite_to.tag = call.dialog.RemoteTag;
			RequestMessage req = new RequestMessage("CANCEL", call.invite.reqURI);
			// A route header, when present, is added before every other header.
			if (call.HasRoute) 
				req.AddHeaderLast(Header.Parse(call.RouteHeader));
			req.AddHeaderLast(invite_via);
			req.AddHeaderLast(call.invite.FindHeader(Header.HeaderType.CallId,1));
			req.AddHeaderLast(invite_to);
			req.AddHeaderLast(Header.Parse("CSeq: " + invite_seq.seq + " CANCEL"));
			req.AddHeaderLast(call.invite.FindHeader(Header.HeaderType.From,1));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			req.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(ua.config.address, call.doNAT, false) + ">"));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			return req;
		}
		
		private RequestMessage BuildBye(Call call)
		{
			string rport = "";
			ua.config.Lock();
			if (ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			
			RequestMessage req;
			
			// get the contact header to send the BYE message to the correct contact
			if (call.contact != null) {
				// The BYE goes to the remote Contact when one is known, otherwise to the original
				// remote address.
				req = new RequestMessage("BYE", call.contact);
			} else {
				req = new RequestMessage("BYE", call.remoteAddr);
			}
			if (call.HasRoute)
				req.AddHeaderLast(Header.Parse(call.RouteHeader));

			req.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + ua.AdvertiseAddress(call.doNAT) +
					";branch=z9hG4bK" + Util.GenerateGUID(call.remoteAddr + call.dialog.LocalTag + call.dialog.CallId + call.dialog.RemoteTag) + rport));
			req.AddHeaderLast(Header.Parse("From: " + ua.config.address.uri + ";tag=" + call.dialog.LocalTag));
			req.AddHeaderLast(Header.Parse("To: <" + call.remoteAddr + ">;tag=" + call.dialog.RemoteTag));
			// Unlike the other requests, the BYE takes both tags from the dialog and its CSeq from
			// the call.
			req.AddHeaderLast(Header.Parse("CSeq: " + call.IncLocalSeq() + " BYE"));
			req.AddHeaderLast(Header.Parse("Call-ID: " + call.dialog.CallId));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			
			req.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(ua.config.address, call.doNAT, false) + ">"));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			
			// If server required proxyAuthenticate when calling
			if (call.srvProxyAuth) {
				ua.AddProxyAuthenticate(call, req);
			}
			
			// If server required wwwAtuhenticate when calling
			if (call.srvWWWAuth) {
				ua.WWWAuthenticate(call, req);
			}
			
			return req;
		}
		
		private RequestMessage BuildOptions(string addr, string callId, string tag, int seq, bool doNAT) {
			string rport = "";
			ua.config.Lock();
			Address local = ua.config.address;
			if (ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			RequestMessage req = new RequestMessage("OPTIONS",addr);
			req.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + ua.AdvertiseAddress(doNAT) +
					";branch=z9hG4bK" + Util.GenerateGUID(callId + addr + tag) + rport));
			req.AddHeaderLast(Header.Parse("From: " + local.ToString() + ";tag=" + tag));
			req.AddHeaderLast(Header.Parse("To: <" + addr + ">"));
			req.AddHeaderLast(Header.Parse("CSeq: " + seq + " OPTIONS"));
			req.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			// Like REGISTER, OPTIONS passes true for the Contact, and it sends no Allow header.
			req.AddHeaderLast(Header.Parse("Contact: <" + ua.BuildContact(local, doNAT, true) + ">"));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			return req;
		}
		
		private RequestMessage BuildMessage(Address recipient, string message, string callId, string tag, int seq, bool doNAT)
		{
			string rport = "";
			ua.config.Lock();
			Address local = ua.config.address;
			if (ua.config.rport) {
				rport = ";rport";
			}
			ua.config.Unlock();
			// The request URI and To both use the recipient's PlainURI. A MESSAGE carries no
			// Contact header.
			RequestMessage req = new RequestMessage("MESSAGE",recipient.PlainURI);
			req.AddHeaderLast(Header.Parse("Via: SIP/2.0/UDP " + ua.AdvertiseAddress(doNAT) +
					";branch=z9hG4bK" + Util.GenerateGUID(callId + recipient.PlainURI + tag) + rport));
			req.AddHeaderLast(Header.Parse("From: " + local.ToString() + ";tag=" + tag));
			req.AddHeaderLast(Header.Parse("To: <" + recipient.PlainURI + ">"));
			req.AddHeaderLast(Header.Parse("CSeq: " + seq + " MESSAGE"));
			req.AddHeaderLast(Header.Parse("Call-ID: " + callId));
			req.AddHeaderLast(Header.Parse("Max-Forwards: 70"));
			req.AddHeaderLast(Header.Parse(ua.AllowHeader));
			req.AddHeaderLast(Header.Parse("User-Agent: " + ua.config.userAgent));
			return req;
		}
	}
	
		
}
