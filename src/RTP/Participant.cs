using System;
using System.Collections;

namespace RTP
{
	/// <summary>
	/// One remote source (SSRC) of a channel: decodes its packets into a jitter buffer ordered by
	/// sequence number, each frame due at its timestamp plus the buffer's delay.
	/// </summary>
	public class Participant
	{
		// Playout delay of the jitter buffer, and the drift Skew lets pass before it corrects
		const int Delay = 60;
		const int SkewThreshold = 20;

		class Entry
		{
			public ushort seq;
			public PlayoutFrame frame;
		}

		RTPChannel chan;
		public uint ssrc;
		ArrayList buffer;
		Skew skew;
		bool first;
		bool played;
		ushort lastPlayed;
		uint firstTimestamp;
		long firstArrival;
		long offset;
		int received;
		int late;
		int lost;

		public Participant(RTPChannel chan, uint ssrc)
		{
			this.chan = chan;
			this.ssrc = ssrc;
			buffer = new ArrayList();
			skew = new Skew(SkewThreshold);
			first = true;
			played = false;
		}

		public void Process(RTPPacket pkt)
		{
			RTPCodec codec = chan.InboundCodec((int)pkt.type);
			// telephone-event and other payloads without audio are not played
			if (codec == null || codec.codec == null || !codec.codec.Audio())
				return;
			short[] data = codec.codec.ToLinear(pkt.payload);
			long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
			int rate = codec.freq > 0 ? codec.freq : 8000;

			lock (this)
			{
				received++;
				if (first)
				{
					firstTimestamp = pkt.timestamp;
					firstArrival = now;
					offset = now + Delay;
					first = false;
				}
				// Media time and arrival time in ms since the first packet
				long media = (long)(pkt.timestamp - firstTimestamp) * 1000 / rate;
				offset += skew.Update((uint)(media + 0x40000000), (uint)(now - firstArrival));

				if (played && (short)(pkt.seq - lastPlayed) <= 0)
				{
					late++;
					return;
				}
				Entry e = new Entry();
				e.seq = pkt.seq;
				e.frame = new PlayoutFrame(data, offset + media);
				int i;
				for (i = buffer.Count; i > 0; i--)
				{
					short diff = (short)(pkt.seq - ((Entry)buffer[i - 1]).seq);
					if (diff == 0)
						return;	// duplicate
					if (diff > 0)
						break;
				}
				buffer.Insert(i, e);
			}
		}

		/// <summary>
		/// The next frame due by playout (ms), or null.
		/// </summary>
		public PlayoutFrame GetFrame(long playout)
		{
			lock (this)
			{
				if (buffer.Count == 0)
					return null;
				Entry e = (Entry)buffer[0];
				if (e.frame.Delivery > playout)
					return null;
				buffer.RemoveAt(0);
				if (played)
					lost += (ushort)(e.seq - lastPlayed) - 1;
				lastPlayed = e.seq;
				played = true;
				return e.frame;
			}
		}

		public string Status()
		{
			lock (this)
			{
				return "SSRC: " + ssrc + "\nReceived: " + received + "\nLost: " + lost
					+ "\nLate: " + late + "\nBuffered: " + buffer.Count + "\n";
			}
		}
	}
}
