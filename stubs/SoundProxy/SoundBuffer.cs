// Stands in for SoundProxy.SoundBuffer, the player of short sounds (button clicks, rings): it keeps
// the sound's bytes and whether it plays and loops; no sound card is driven.
using System;
using System.IO;

namespace SoundProxy
{
	public class SoundBuffer
	{
		private byte[] data;
		private bool playing;
		private bool looping;

		public SoundBuffer(byte[] data)
		{
			this.data = data;
		}

		public SoundBuffer(Stream stream)
		{
			MemoryStream bytes = new MemoryStream();
			byte[] chunk = new byte[4096];
			int n;
			while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
			{
				bytes.Write(chunk, 0, n);
			}
			data = bytes.ToArray();
		}

		public bool Playing { get { return playing; } }

		public bool Looping { get { return looping; } }

		public void Play(int priority, bool loop)
		{
			playing = true;
			looping = loop;
		}

		public void Stop()
		{
			playing = false;
			looping = false;
		}
	}
}
