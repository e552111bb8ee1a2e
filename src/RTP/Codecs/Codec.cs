/*
 * Converts audio between encoded bytes and 16-bit linear samples, and reports frame size,
 * converted length and direction.
 */
namespace RTP.Codecs
{
	public interface Codec
	{
		short[] ToLinear(byte[] data);

		byte[] FromLinear(short[] data);

		byte[] FromLinear(byte[] data);

		int EncoderFrameSize();

		int ConvertedSize(int len);

		bool Outbound();

		bool Inbound();

		bool Audio();
	}
}
