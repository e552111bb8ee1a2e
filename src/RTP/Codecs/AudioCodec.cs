using System;

namespace RTP.Codecs
{
	/// <summary>
	/// What the audio codecs share: they work both ways and take the capture's 16-bit PCM as
	/// bytes (host order) too.
	/// </summary>
	public abstract class AudioCodec : Codec
	{
		public abstract short[] ToLinear(byte[] data);

		public abstract byte[] FromLinear(short[] data);

		public byte[] FromLinear(byte[] data)
		{
			short[] samples = new short[data.Length / 2];
			Buffer.BlockCopy(data, 0, samples, 0, samples.Length * 2);
			return FromLinear(samples);
		}

		public abstract int EncoderFrameSize();

		/// <summary>
		/// Samples that len payload bytes decode to.
		/// </summary>
		public abstract int ConvertedSize(int len);

		public bool Outbound()
		{
			return true;
		}

		public bool Inbound()
		{
			return true;
		}

		public bool Audio()
		{
			return true;
		}
	}
}
