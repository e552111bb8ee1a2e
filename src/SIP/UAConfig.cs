/*
 * Holds the user agent's settings: local address, proxy, codec list, credentials by realm, NAT
 * address, RTP port range and assorted flags. Callers take the shared mutex through Lock and
 * Unlock around reads, as the UAC request builders do for the rport flag and the codec list.
 * Codecs stay sorted by ascending priority, and the offer strings are built in that order.
 */
using System;
using System.Net;
using System.Collections;
using RTP;

namespace SIP
{
	/// <summary>
	/// Pairs a codec with its priority; a lower number sorts earlier in the list.
	/// </summary>
	public class UAConfigCodec
	{
		public RTP.AVP codec;
		public int priority;

		public UAConfigCodec(RTP.AVP codec, int priority)
		{
			this.codec  = codec;
			this.priority = priority;
		}		
	}
	
	public class UAConfig
	{
		public Address address;
		public string userAgent;
		public Proxy proxy;
		public ArrayList codecs;
		public ArrayList auths;
		/// <summary>
		/// Created unowned; Lock and Unlock wrap WaitOne and ReleaseMutex, so Unlock must run on
		/// the thread that called Lock.
		/// </summary>
		public System.Threading.Mutex mutex;
		public string natIP;
		private ushort rtpPortLow;
		private ushort rtpPortHigh;
		public bool rport;
		public int regTimeout;
		public string logMessages;
		public string logFile;
		public bool internalReg;
		public bool allowIM;

		// If true, use outbound proxy for ALL calls (send all to proxy)
		private bool forceProxy;

		public UAConfig()
		{
			address    = null;
			codecs     = new ArrayList();
			auths		= new ArrayList();
			mutex      = new System.Threading.Mutex(false);
			proxy      = null;
			natIP      = null;
			rtpPortLow = 0;
			rtpPortHigh= 0;
			rport = false;
			regTimeout = 3600;
			logMessages = null;
			logFile = null;
			internalReg = false;
			allowIM=false;
			forceProxy = false;
		}

		public void Lock()
		{
			mutex.WaitOne();
		}

		public void Unlock()
		{
			mutex.ReleaseMutex();
		}

		// Both of these two are from use on outbound calls (through proxy)
		public bool UseProxy {
			get {
				return (proxy != null);
			}
		}

		// Should all request go to the proxy?
		public bool ForceProxy {
			get {
				return forceProxy;
			}
			set {
				forceProxy = value;
			}
		}

		public ushort RtpPortLow {
			get {
				return rtpPortLow;
			}
			// Must Be Even - So fix up if it isn't
			set
			{
				// An odd value rounds up to the next even port, so 5001 becomes 5002; 65535 wraps
				// to 0 through the ushort cast.
				rtpPortLow = (value % 2==1? (ushort)(value+1): value);
			}
		}

		public ushort RtpPortHigh {
			get {
				return rtpPortHigh;
			}
			// Must Be Even - So fiddle if isn't
			set {
				// An odd value rounds down, so 5001 becomes 5000 and the range never passes the
				// caller's upper bound.
				rtpPortHigh = ( value % 2==1? (ushort)(value-1): value);
			}
		}

		public void SetAddress(string address) {
			this.address = Address.Parse(address);
		}

		public void AddCodec(RTP.AVP codec, int priority) {
			// Probes for the codec's native library; if it is missing, the codec is logged and
			// skipped. Other exceptions propagate.
			try {
				AVP.GetCodec(codec.type);
			} catch (System.DllNotFoundException) {
				Logger.Log(LogLevel.ERROR, "Could not find dll for codec " + codec.name);
				return;
			}
			
			UAConfigCodec newcodec = new UAConfigCodec(codec,priority);

			UAConfigCodec conf;
			int n;
			// Inserts before the first entry with a strictly higher priority number, so equal
			// priorities keep insertion order. With [1,3], adding 2 gives [1,2,3], and adding 3
			// appends after the existing 3.
			for (n = 0; n < codecs.Count; n++) {
				conf = (UAConfigCodec)codecs[n];
				if (newcodec.priority < conf.priority) {
					codecs.Insert(n,newcodec);
					return;
				}
			}
			codecs.Add(newcodec);
		}

		public void RemoveCodec(RTP.AVP codec) {
			foreach (UAConfigCodec c in codecs) {
				// Removes only the first match. The break right after Remove stops the enumerator
				// from advancing over the modified list.
				if (c.codec == codec) {
					codecs.Remove(c);
					break;
				}
			}
		}

		public void DumpCodecs() {
		}

		public IEnumerator GetCodecs() {
			return codecs.GetEnumerator();
		}

		public AVP FindAVP(string codec) {
			foreach(UAConfigCodec c in codecs) {
				// Matches case-insensitively and returns the first hit in priority order, or null.
				if (c.codec.name.ToLower().Equals(codec.ToLower()))
					return c.codec;
			}
			return null;
		}

		public AVP FindAVP(int codec) {
			foreach(UAConfigCodec c in codecs) {
				if (c.codec.type == codec)
					return c.codec;
			}
			return null;
		}

		/**
		 * Returns a list of codec types for the offer seperated with whitespace
		 */
		public string CodecTypeString() {
			string str = "";
			// Types 0, 8 and 101 give "0 8 101"; an empty list gives "".
			for (int i = 0; i < codecs.Count; i++) {
				if (i>0)
					str = str + " ";
				str = str + ((UAConfigCodec)codecs[i]).codec.type;
			}
			return str;
		}

		public string CodecSDPMapString() {
			string str = "";
			foreach (UAConfigCodec c in codecs) {
				// Looks the AVP up again by type. Each codec emits one rtpmap line plus an fmtp
				// line when it has one, each ending in CRLF.
				AVP codec = AVP.GetAVP(c.codec.type);
				str = str + "a=rtpmap:"+codec.GetString() + "\r\n";
				if (codec.HasFmtp)
					str = str + "a=fmtp:" + codec.Fmtp + "\r\n";
			}
			return str;
		}

		public void AddAuthorization(string realm, string username, string passphrase)
		{
			// Duplicates are not checked, so FindAuthorization returns the first entry added for a
			// realm.
			Authorization auth = new Authorization(realm,username,passphrase);
			auths.Add(auth);
		}

		public Authorization FindAuthorization(string realm)
		{
			foreach (Authorization auth in auths)
			{
				// The realm match is an exact, case-sensitive string comparison; null when nothing
				// matches.
				if (auth.realm == realm)
					return auth;
			}
			return null;
		}
	}
}
