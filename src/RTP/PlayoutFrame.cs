using System;

namespace RTP
{
	/// <summary>
	/// Decoded 16-bit audio and the time (ms) it is due for playout.
	/// </summary>
	public class PlayoutFrame
	{
		short[] data;
		long delivery;
		bool silence;

		/// <summary>
		/// A frame of silence, samples long.
		/// </summary>
		public PlayoutFrame(long delivery, int samples, int rate)
		{
			this.data = new short[samples];
			this.delivery = delivery;
			this.silence = true;
		}

		public PlayoutFrame(short[] data, long delivery)
		{
			this.data = data;
			this.delivery = delivery;
			this.silence = false;
		}

		public short[] Data
		{
			get
			{
				return data;
			}
		}

		public long Delivery
		{
			get
			{
				return delivery;
			}
		}

		public int Size
		{
			get
			{
				return data.Length;
			}
		}

		public bool IsSilence
		{
			get
			{
				return silence;
			}
		}

		public int MaxAmplitude
		{
			get
			{
				int max = 0;
				foreach (short s in data)
				{
					if (Math.Abs((int)s) > max)
						max = Math.Abs((int)s);
				}
				return max;
			}
		}

		/// <summary>
		/// Drops the first -samples samples (the delivery thread passes the samples it owes as a
		/// negative count).
		/// </summary>
		public void Clip(int samples)
		{
			short[] rest = new short[data.Length + samples];
			Array.Copy(data, -samples, rest, 0, rest.Length);
			data = rest;
		}

		/// <summary>
		/// Raises the gain from 0 by step per sample at the start of the frame.
		/// </summary>
		public void FadeIn(double step)
		{
			for (int i = 0; i < data.Length && i * step < 1.0; i++)
				data[i] = (short)(data[i] * i * step);
		}

		/// <summary>
		/// Lowers the gain to 0 by step per sample at the end of the frame.
		/// </summary>
		public void FadeOut(double step)
		{
			for (int i = 0; i < data.Length && i * step < 1.0; i++)
				data[data.Length - 1 - i] = (short)(data[data.Length - 1 - i] * i * step);
		}
	}
}
