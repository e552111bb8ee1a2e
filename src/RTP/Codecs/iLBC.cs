using System;
using System.Runtime.InteropServices;

namespace RTP.Codecs
{
	/// <summary>
	/// iLBC in 30 ms mode (240 samples to a 50-byte frame) through the native libilbc. Where that
	/// library is missing, creating the codec throws DllNotFoundException and UAConfig.AddCodec
	/// leaves iLBC out of the offer.
	/// </summary>
	public class iLBC : AudioCodec
	{
		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_EncoderCreate(out IntPtr enc);

		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_EncoderInit(IntPtr enc, short frameLen);

		[DllImport("ilbc")]
		static extern int WebRtcIlbcfix_Encode(IntPtr enc, short[] speech, IntPtr len, byte[] encoded);

		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_EncoderFree(IntPtr enc);

		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_DecoderCreate(out IntPtr dec);

		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_DecoderInit(IntPtr dec, short frameLen);

		[DllImport("ilbc")]
		static extern int WebRtcIlbcfix_Decode(IntPtr dec, byte[] encoded, IntPtr len, short[] decoded, out short speechType);

		[DllImport("ilbc")]
		static extern short WebRtcIlbcfix_DecoderFree(IntPtr dec);

		IntPtr encoder;
		IntPtr decoder;

		public iLBC()
		{
			WebRtcIlbcfix_EncoderCreate(out encoder);
			WebRtcIlbcfix_EncoderInit(encoder, 30);
			WebRtcIlbcfix_DecoderCreate(out decoder);
			WebRtcIlbcfix_DecoderInit(decoder, 30);
		}

		~iLBC()
		{
			// Nothing was made when the library is missing
			if (encoder != IntPtr.Zero)
				WebRtcIlbcfix_EncoderFree(encoder);
			if (decoder != IntPtr.Zero)
				WebRtcIlbcfix_DecoderFree(decoder);
		}

		public override short[] ToLinear(byte[] data)
		{
			short[] pcm = new short[ConvertedSize(data.Length)];
			short speechType;
			int n = WebRtcIlbcfix_Decode(decoder, data, new IntPtr(data.Length), pcm, out speechType);
			// A payload that does not decode plays as silence
			if (n < 0)
				return new short[pcm.Length];
			return pcm;
		}

		public override byte[] FromLinear(short[] data)
		{
			byte[] enc = new byte[data.Length / 240 * 50];
			WebRtcIlbcfix_Encode(encoder, data, new IntPtr(data.Length / 240 * 240), enc);
			return enc;
		}

		public override int EncoderFrameSize()
		{
			return 240;
		}

		public override int ConvertedSize(int len)
		{
			return len / 50 * 240;
		}
	}
}
