using System;

namespace RTP.Codecs
{
	/// <summary>
	/// 16-bit linear PCM as the audio capture writes it (bytes, host order) to samples.
	/// </summary>
	internal class Pcm16
	{
		public static short[] Samples(byte[] data)
		{
			short[] samples = new short[data.Length / 2];
			Buffer.BlockCopy(data, 0, samples, 0, samples.Length * 2);
			return samples;
		}
	}
}
