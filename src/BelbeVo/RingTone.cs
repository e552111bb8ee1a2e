using System;
using SoundProxy;

namespace BelbeVo
{
	/// <summary>
	/// A ring of the softphone: a generated tone, on and off, played in a loop until stopped.
	/// </summary>
	internal class RingTone
	{
		private SoundBuffer sound;

		public RingTone(int frequency, int onMs, int offMs)
		{
			// 16-bit mono PCM at 8000 Hz: the tone, then silence.
			byte[] pcm = new byte[(onMs + offMs) * 16];
			for (int i = 0; i < onMs * 8; i++)
			{
				short s = (short)(8000 * Math.Sin(2 * Math.PI * frequency * i / 8000));
				pcm[i * 2] = (byte)(s & 0xFF);
				pcm[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
			}
			sound = new SoundBuffer(pcm);
		}

		public void Ring()
		{
			sound.Play(0, true);
		}

		public void StopRing()
		{
			sound.Stop();
		}
	}
}
