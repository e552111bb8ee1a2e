/*
 * Turns linear PCM written through the Stream interface into RTP packets sent on an RTPChannel.
 * Write appends bytes to an 8000-byte ring buffer. While a whole encoder frame is buffered,
 * TransmitChunk drains one frame, encodes it with the channel's outbound codec and sends it. The
 * SSRC, sequence number and timestamp start from random values and advance per packet, shared with
 * SendDTMF's telephone-event packets. The ring buffer, counters and sequence number are updated
 * while holding the lock on this instance.
 */
using System;
using System.IO;

namespace RTP
{
	public class RTPOutStream : Stream
	{
		/// <summary>
		/// Ring buffer state: cur is the read index, write the write index and count the bytes
		/// held; both indices wrap at buffer.Length.
		/// </summary>
		int cur;
		uint ssrc;
		uint seq;
		uint timestamp;
		int write;
		int count;
		int txPackets;
		int txBytes;
		byte[] buffer;
		RTPChannel chan;

		bool telephoneEvent;
		bool outboundWarn;
		string latestCodec = "none";

		public RTPOutStream(RTPChannel chan)
		{
			this.chan = chan;
			buffer = new byte[8000];
			cur = write = count = 0;
			telephoneEvent = false;
			outboundWarn = false;
			txPackets = 0;
			txBytes = 0;

			byte[] data = new byte[4];
			System.Security.Cryptography.RNGCryptoServiceProvider rnd = new System.Security.Cryptography.RNGCryptoServiceProvider();
			rnd.GetBytes(data);
			// Builds a little-endian value from four random bytes; the mask keeps it within 31
			// bits.
			ssrc = (uint) (data[3]<<24)+(uint)(data[2]<<16)+(uint)(data[1]<<8)+(uint)data[0];
			ssrc &= 0x7fffffff;	// SSRC shouldn't have high bit set
			rnd.GetBytes(data);
			// Only two bytes are used, so the start is below 65536; the ushort cast at send time
			// wraps the counter into the 16-bit field.
			seq = (uint) (data[1]<<8)+(uint)data[0];
			rnd.GetBytes(data);
			timestamp = (uint) (data[3]<<24)+(uint)(data[2]<<16)+(uint)(data[1]<<8)+(uint)data[0];
			timestamp &= 0x7fffffff;
		}

		public void EnableTelephoneEvent(bool enable)
		{
			telephoneEvent = enable;
		}

		/*
		//	Stream stuff
		*/

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override long Length
		{
			get
			{
				// Reports the bytes waiting in the ring buffer, not the total written.
				return count;
			}
		}
		public override long Position
		{
			get
			{
				return 0;
			}

			set
			{
				// NOP
			}
		}
		public override void Flush()
		{
			// NOP
		}

		private void TransmitChunk( RTPCodec codec )
		{
			RTPPacket rtp = new RTPPacket();
			rtp.pad = false;
			rtp.ext = false;
			rtp.cc = 0;
			rtp.mark = false;
			rtp.type = (uint) codec.outboundType;
			rtp.timestamp = timestamp;
			// Advances by samples per frame even when the packet is dropped below, e.g. a
			// 160-sample frame adds 160.
			timestamp += (uint) codec.codec.EncoderFrameSize();
			rtp.ssrc = ssrc;
			rtp.csrc = null;

			// Takes two bytes of linear input per sample, so a 160-sample frame consumes 320
			// bytes.
			byte[] data = Consume(codec.codec.EncoderFrameSize()*2);
			rtp.payload = codec.codec.FromLinear(data);
			if (!chan.up)
			{
				// Drop packet if channel has gone down while processing
				return;
			}
			rtp.seq = (ushort) seq++;	// Assign RTP sequence number just before transmission: packets
										// may get transmitted via other paths.
			txPackets++;
			txBytes += rtp.payload.Length;
			chan.SendRTP(rtp.Assemble());
		}
		private byte[] Consume( int size )
		{
		byte[] chunk = new byte[size];
			// Uses the same lock as Push; once count reaches zero, the rest of the chunk is
			// zero-filled, so the result always has size bytes.
			lock( this )
			{
				for( int i = 0; i < size; ++i )
				{
					if( count == 0 )
						chunk[ i ] = 0;	// padding when buffer empty
					else
					{
						chunk[i] = buffer[cur++];
						cur %= buffer.Length;
						count--;
					}
				}
			}
			return chunk;
		}

		private void Push(byte[] data, int offset, int length)
		{
		int i;

			lock( this )
			{
				for( i = offset; i < offset + length; ++i )
				{
					if( count == buffer.Length )
					{	// Buffer full
						// When the buffer is full, the oldest byte is dropped by advancing the
						// read index, so new data overwrites old.
						cur++;
						count--;
						cur %= buffer.Length;
					}
					buffer[write++] = data[i];
					write %= buffer.Length;
					count++;
				}
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
		// Translate linear PCM data into available codec format
		// and call RTPChannel.SendRTP()
			RTPCodec codec;

			if ((codec = chan.OutboundCodec()) == null)
			{
				if (!outboundWarn)
				{
					SIP.Logger.Debug("Could not find outbound codec");
					outboundWarn = true;
				}
				return;
			}
			Push(buffer, offset, count);

		int size;
			lock(this)
			{
				size = codec.codec.EncoderFrameSize()*2;
				// Sends as many whole frames as are buffered and leaves the remainder for the next
				// Write; e.g. 320-byte frames with 500 bytes buffered send one packet and keep
				// 180. Consume re-enters this lock on the same thread.
				while (this.count >= size)
				{
					latestCodec = codec.name;
					TransmitChunk(codec);
				}
			}
		}

		public void SendDTMF( char key, int duration )
		{
			string keys = "0123456789*#ABCD";
			RTPCodec telephone;

			if ((telephone = chan.SpecificCodec("telephone-event")) == null)
			{
				SIP.Logger.Debug("Could not find codec for telephone-events");
				return;
			}
			// At 8000 samples per second, 100 ms becomes 800, stored big-endian in payload bytes 2
			// and 3 as 0x03, 0x20.
			duration = duration * (8000/1000);	// convert milliseconds to samples

			RTPPacket rtp = new RTPPacket();
			rtp.pad = false;
			rtp.ext = false;
			rtp.cc = 0;
			rtp.mark = true;
			rtp.type = (uint) telephone.outboundType;
			rtp.timestamp = timestamp-2;	// restart timestamp
											// Linphone seems to choke when end of DTMF falls after next timestamp :-(
			rtp.ssrc = ssrc;
			rtp.csrc = null;

			rtp.payload = new byte[4];
			// The event code is the key's position in keys, e.g. '*' gives 10 and 'D' gives 15.
			rtp.payload[0] = (byte) keys.IndexOf(key);
			rtp.payload[1] = 0x20;	// Volume : -32 db, End: false
			rtp.payload[2] = (byte) ((duration >> 8)&0xff);
			rtp.payload[3] = (byte) (duration&0xff);
			// Both packets are sent while holding this stream's lock and the channel's lock, so no
			// audio packet takes a sequence number between them.
			lock( this )
			{
				lock( chan )
				{
					if (chan.up)
					{
						rtp.seq = (ushort) seq++;
						txPackets++;
						txBytes += rtp.payload.Length;
						chan.SendRTP(rtp.Assemble());

						// Repeat start packet
						rtp.timestamp+=1;
						// The second packet is one timestamp unit later, keeps the marker bit and
						// sets the end flag.
						rtp.seq = (ushort) seq++;
						rtp.payload[1] = 0xa0;	// Volume : -32 db, End: true
						txPackets++;
						txBytes += rtp.payload.Length;
						chan.SendRTP(rtp.Assemble());
						SIP.Logger.Debug("DTMF packet sent");
					}
				}
			}
		}
		public override int Read(byte[] buf, int offset, int length)
		{
			throw new System.NotSupportedException ();
		}

		public override long Seek(long pos, System.IO.SeekOrigin orig)
		{
			throw new System.NotSupportedException ();
		}

		/// <summary>
		/// Ignored; Length keeps reporting the buffered byte count.
		/// </summary>
		public override void SetLength(long len)
		{

		}

		public string Status
		{
			get
			{
				string st;
				st = "Packets sent: " + txPackets + "\n"; 
				// Above 100000 bytes the count is shown in kB, e.g. 150000 bytes gives 146 kB.
				if (txBytes > 100000)
					st += "Bytes sent: " + (txBytes/1024) + " kB\n";
				else
					st += "Bytes sent: " + txBytes + " B\n";
				st += "SSRC: " + ssrc + "\n";
				st += "Sequence: " + seq + "\n";
				st += "Latest codec: " + latestCodec + "\n";
				return st;
			}
		}

		public string LatestCodec
		{
			get
			{
				string l;
				lock(this)
				{
					l = latestCodec;
				}
				return l;
			}
		}
	}
}
