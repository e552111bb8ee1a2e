/*
 * Converts between 16-bit PCM and G.711 A-law at one byte per sample, so both conversions return
 * arrays of the input's length and ConvertedSize returns len unchanged.
 */
namespace RTP.Codecs
{
	/// <summary>
	/// G.711 A-law, 160 samples (20 ms) a frame.
	/// </summary>
	public class PCMA : AudioCodec
	{
		public override short[] ToLinear(byte[] data)
		{
			short[] pcm = new short[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				int a = data[i] ^ 0x55;
				int seg = (a & 0x70) >> 4;
				int t = (a & 0x0f) << 4;
				if (seg == 0)
					t += 8;
				else
					t = (t + 0x108) << (seg - 1);
				pcm[i] = (short)((a & 0x80) != 0 ? t : -t);
			}
			return pcm;
		}

		public override byte[] FromLinear(short[] data)
		{
			byte[] enc = new byte[data.Length];
			for (int i = 0; i < data.Length; i++)
			{
				int pcm = data[i] >> 3;
				int mask = 0xd5;
				if (pcm < 0)
				{
					pcm = -pcm - 1;
					mask = 0x55;
				}
				int seg = 0;
				// The segment is the smallest seg for which pcm fits under (0x20 << seg) - 1.
				// Example: pcm 100 stops at seg 2 (limit 127), so a = 0x20 | (100 >> 2 & 0x0f) =
				// 0x29, and with the positive mask the byte is 0xFC.
				while ((0x20 << seg) - 1 < pcm)
					seg++;
				int a = seg << 4 | ((pcm >> (seg < 2 ? 1 : seg)) & 0x0f);
				enc[i] = (byte)(a ^ mask);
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
