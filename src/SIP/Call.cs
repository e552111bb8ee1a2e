/*
 * Holds the SIP dialog state, routing, authentication challenge data and RTP channel for one call.
 * The first constructor builds an inbound call from a received INVITE. It takes the local address
 * from To, the remote address and tag from From, plus the Call-ID, the remote CSeq, a contact URI
 * and the RTP destination from the SDP. The second constructor sets up an outbound call from a
 * transaction id, local tag and Call-ID. Start and End open and close the RTP channel, and DTMF is
 * sent only while the call is active.
 */
using System;
using RTP;

namespace SIP
{
	/* Note, must only change state of calls while within a lock (SIPStack.GetCalls())!
	 * And preferably always within a lock!
	 * Even reading information must preferably be done within the lock!
	 */ 
	public class Call
	{
		public Call(RequestMessage invite)
		{
			// To, From, Call-ID, CSeq and an SDP with c and m items must all be present, or a
			// dereference below throws; a non-numeric media port makes Int32.Parse throw.
			ToHeader to = (ToHeader)invite.FindHeader(Header.HeaderType.To, 1);
			FromHeader from = (FromHeader)invite.FindHeader(Header.HeaderType.From, 1);
			CallIdHeader callId = (CallIdHeader)invite.FindHeader(Header.HeaderType.CallId, 1);
			CSeqHeader cseq = (CSeqHeader)invite.FindHeader(Header.HeaderType.CSeq, 1);
			ContactHeader contact = (ContactHeader)invite.FindHeader(Header.HeaderType.Contact, 1);
			
			// The local sequence starts at a random 16-bit value, while the remote one comes from
			// the INVITE's CSeq.
			localSeq = Util.RandomUint16();
			remoteSeq = cseq.seq;
			id = -1;
			transactionId = -1;
			dialog = new Dialog(null, from.tag, callId.callId);

			localAddr = to.to.uri;
			remoteAddr = from.from.uri;
			redirect = 0;
			accepted = false;
			canceled = false;
			active = false;
			inbound = false;
			connected = false;
			srvProxyAuth = false;
			srvWWWAuth = false;
			srvNonce = null;
			srvAlg = null;
			srvQop = null;
			srvRealm = null;
			this.secure = false;
			this.doNAT = false;
			// The first Contact entry is preferred; without one, the From URI is used.
			if ((contact != null) && (contact.contacts.Length > 0))
			{
				this.contact = contact.contacts[0].contact.uri;
			}
			else
			{
				this.contact = from.from.uri;
			}
			this.remoteSDP = invite.sdp;
			SDP.ItemConnectionData connection = (SDP.ItemConnectionData)invite.sdp.FindItem('c', 1);
			SDP.ItemMedia media = (SDP.ItemMedia)invite.sdp.FindItem('m', 1);
			// RTP is aimed at the SDP connection address and the first media line's port.
			this.rtpChannel = new RTPChannel(0, 0, connection.addr, Int32.Parse(media.port));
			this.invite = invite;
			routeSet = new RouteSet();
		}

		public Call(int transactionId, String localAddr, String localTag, String remoteAddr, String callId, int localSeq)
		{
			this.remoteSeq = -1;
			this.id = -1;
			this.transactionId = transactionId;
			this.localAddr = localAddr;
			this.remoteAddr = remoteAddr;
			this.contact = remoteAddr;
			this.dialog = new Dialog(localTag, null, callId);
			this.localSeq = localSeq;
			this.remoteSDP = null;
			this.canceled = false;
			this.active = false;
			this.inbound = false;
			this.connected = false;
			this.contact = null;
			this.srvProxyAuth = false;
			this.srvWWWAuth = false;
			this.srvNonce = null;
			this.srvAlg = null;
			this.srvQop = null;
			this.srvRealm = null;
			this.accepted = false;
			this.secure = false;
			this.doNAT = false;
			this.rtpChannel = new RTPChannel(0, 0, "0.0.0.0", 0);
			routeSet = new RouteSet();
		}

		public void AddRouteLast(URI route)
		{
			// Once the route set is final, additions are logged and dropped.
			if (routeSet.Final)
			{
				Logger.Debug("Tried to change finalized route");
				return;
			}
			routeSet.AddLast(route);
		}

		public void AddRouteFirst(URI route)
		{
			if (routeSet.Final)
			{
				Logger.Debug("Tried to change finalized route");
				return;
			}
			routeSet.AddFirst(route);
		}

		public bool HasRoute
		{
			get { return (routeSet.Count!=0); }
		}

		public String RouteHeader
		{
			get { return routeSet.Header; }
		}

		public bool RouteFinal
		{
			get { return routeSet.Final; }
			set { routeSet.Final = value; }
		}

		public int IncLocalSeq()
		{
			lock (this)
			{
				// Pre-increments under the lock, so each caller gets a distinct value and the
				// first one is the initial sequence plus 1.
				return ++localSeq;	
			}
		}

		public void Start()
		{
			lock (this)
			{
				// The active flag means repeated Start calls start the RTP channel only once; End
				// stops it regardless of the flag.
				if (!active)
				{
					this.active = true;
					rtpChannel.Start();
				}
			}
		}

		public void End()
		{
			lock (this)
			{
				rtpChannel.Stop();
				this.active = false;
			}
		}

		public void SendDTMF(char key, int duration)
		{
			lock (this)
			{
				if (active) 
				{
					rtpChannel.SendDTMF(key, duration);
				}				
			}
		}

		public String LatestTxCodec
		{
			get 
			{
				lock (this)
				{
					// Both constructors set rtpChannel, so "none" covers only a later null
					// assignment through the public field.
					if (rtpChannel != null)
					{
						return rtpChannel.LatestTxCodec;
					}
					else
					{
						return "none";
					}
				}
			}
		}
		
		public String LatestRxCodec
		{
			get 
			{
				lock (this)
				{
					if (rtpChannel != null)
					{
						return rtpChannel.LatestRxCodec;
					}
					else
					{
						return "none";
					}
				}
			}
		}
		
		public int id;
		public int transactionId;
		public RequestMessage invite;
		public RTPChannel rtpChannel;
		public Dialog dialog;
		public bool canceled;
		public String remoteAddr;
		public String contact;
		public String localAddr;
		private int localSeq;
		public int remoteSeq;
		public SDP.Message remoteSDP;
		public bool active;
		public bool inbound;
		public bool connected;
		public int redirect;
		public bool accepted;

		// NAT and security stuff
		public bool secure;
		public bool doNAT;
		public bool srvProxyAuth;
		public bool srvWWWAuth;
		public String srvNonce;
		public String srvAlg;
		public String srvQop;
		public String srvRealm;
		private RouteSet routeSet;
	}
}
