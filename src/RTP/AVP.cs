using System;
using System.Collections;

namespace RTP
{
	/// <summary>
	/// An RTP/AVP payload type the program offers: its number, its rtpmap name and clock rate.
	/// </summary>
	public class AVP
	{
		public static readonly AVP PCMU = new AVP("PCMU", 0, 8000, 1, true, null);
		public static readonly AVP GSM = new AVP("GSM", 3, 8000, 1, true, null);
		public static readonly AVP PCMA = new AVP("PCMA", 8, 8000, 1, true, null);
		public static readonly AVP iLBC = new AVP("iLBC", 97, 8000, 1, true, "97 mode=30");
		// DTMF (RFC 2833): no audio codec, RTPOutStream builds its packets
		public static readonly AVP TelephoneEvent = new AVP("telephone-event", 101, 8000, 1, false, "101 0-15");

		static AVP[] all = { PCMU, GSM, PCMA, iLBC, TelephoneEvent };

		public string name;
		public int type;
		public int freq;
		public int channels;
		public bool audio;
		string fmtp;

		AVP(string name, int type, int freq, int channels, bool audio, string fmtp)
		{
			this.name = name;
			this.type = type;
			this.freq = freq;
			this.channels = channels;
			this.audio = audio;
			this.fmtp = fmtp;
		}

		/// <summary>
		/// The a=fmtp text, payload number first.
		/// </summary>
		public string Fmtp
		{
			get
			{
				return fmtp;
			}
		}

		public bool HasFmtp
		{
			get
			{
				return fmtp != null;
			}
		}

		/// <summary>
		/// The a=rtpmap text, e.g. "0 PCMU/8000".
		/// </summary>
		public string GetString()
		{
			return type + " " + name + "/" + freq;
		}

		public static AVP GetAVP(int type)
		{
			foreach (AVP avp in all)
			{
				if (avp.type == type)
					return avp;
			}
			return null;
		}

		/// <summary>
		/// A new codec for the payload type; null for telephone-event and unknown types.
		/// Throws DllNotFoundException when the codec's native library is missing.
		/// </summary>
		public static Codecs.Codec GetCodec(int type)
		{
			switch (type)
			{
				case 0:
					return new Codecs.PCMU();
				case 3:
					return new Codecs.GSM();
				case 8:
					return new Codecs.PCMA();
				case 97:
					return new Codecs.iLBC();
			}
			return null;
		}
	}
}
