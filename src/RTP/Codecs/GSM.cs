/*
 * Wraps libgsm's native GSM 06.10 coder: the constructor creates one encoder state and one decoder
 * state, which the finalizer frees. Each conversion copies one frame at a time through scratch
 * arrays into or out of the native calls. Input that does not fill a whole frame is dropped at the
 * end.
 */
using System;
using System.Runtime.InteropServices;

namespace RTP.Codecs
{
	/// <summary>
	/// GSM 06.10 full rate through libgsm: 160 samples (20 ms) to a 33-byte frame.
	/// </summary>
	public class GSM : AudioCodec
	{
		[DllImport("gsm")]
		static extern IntPtr gsm_create();

		[DllImport("gsm")]
		static extern void gsm_destroy(IntPtr g);

		[DllImport("gsm")]
		static extern void gsm_encode(IntPtr g, short[] source, byte[] frame);

		[DllImport("gsm")]
		static extern int gsm_decode(IntPtr g, byte[] frame, short[] target);

		/// <summary>
		/// There are separate native states for each direction because gsm_encode and gsm_decode
		/// each update the state they are given from frame to frame.
		/// </summary>
		IntPtr encoder;
		IntPtr decoder;

		public GSM()
		{
			encoder = gsm_create();
			decoder = gsm_create();
		}

		~GSM()
		{
			// Nothing was made when the library is missing
			if (encoder != IntPtr.Zero)
				gsm_destroy(encoder);
			if (decoder != IntPtr.Zero)
				gsm_destroy(decoder);
		}

		public override short[] ToLinear(byte[] data)
		{
			// Example: a 70-byte payload gives 2 frames and 320 samples, and its last 4 bytes are
			// never decoded; ConvertedSize(70) gives the same 320.
			int frames = data.Length / 33;
			short[] pcm = new short[frames * 160];
			byte[] frame = new byte[33];
			short[] block = new short[160];
			for (int i = 0; i < frames; i++)
			{
				Array.Copy(data, i * 33, frame, 0, 33);
				// A frame that does not decode plays as silence
				if (gsm_decode(decoder, frame, block) == 0)
					Array.Copy(block, 0, pcm, i * 160, 160);
			}
			return pcm;
		}

		public override byte[] FromLinear(short[] data)
		{
			int frames = data.Length / 160;
			byte[] enc = new byte[frames * 33];
			byte[] frame = new byte[33];
			short[] block = new short[160];
			for (int i = 0; i < frames; i++)
			{
				Array.Copy(data, i * 160, block, 0, 160);
				gsm_encode(encoder, block, frame);
				Array.Copy(frame, 0, enc, i * 33, 33);
			}
			return enc;
		}

		public override int EncoderFrameSize()
		{
			return 160;
		}

		public override int ConvertedSize(int len)
		{
			return len / 33 * 160;
		}
	}
}
