/*
 * Converts between 16-bit PCM and G.711 µ-law at one byte per sample. ToLinear inverts the byte
 * and rebuilds the value around the 0x84 bias. FromLinear scales, clips, biases and searches for
 * the segment.
 */
namespace RTP.Codecs
{
	/// <summary>
	/// G.711 µ-law, 160 samples (20 ms) a frame.
	/// </summary>
	public class PCMU : AudioCodec
	{
		public override short[] ToLinear(byte[] data)
		{
			short[] pcm = new short[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				int u = ~data[i];
				int t = (((u & 0x0f) << 3) + 0x84) << ((u & 0x70) >> 4);
				pcm[i] = (short)((u & 0x80) != 0 ? 0x84 - t : t - 0x84);
			}
			return pcm;
		}

		public override byte[] FromLinear(short[] data)
		{
			byte[] enc = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				int pcm = data[i] >> 2;
				int mask = 0xff;
				if (pcm < 0)
				{
					pcm = -pcm;
					mask = 0x7f;
				}
				if (pcm > 8158)
					pcm = 8158;	// top of the last segment
				// This adds the bias on the 14-bit scale. Example: input 0 gives pcm 33, segment 0
				// and mantissa 0, so with mask 0xff the byte is 0xFF, which ToLinear turns back
				// into 0.
				pcm += 0x84 >> 2;
				int seg = 0;
				while ((0x40 << seg) - 1 < pcm)
					seg++;
				enc[i] = (byte)(((seg << 4) | ((pcm >> (seg + 1)) & 0x0f)) ^ mask);
			}
			return enc;
		}

		public override int EncoderFrameSize()
		{
			return 160;
		}

		public override int ConvertedSize(int len)
		{
			return len;
		}
	}
}
