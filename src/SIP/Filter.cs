/*
 * Processes a block of samples given either as bytes or as 16-bit values; nothing is returned.
 */
namespace SIP
{
	public interface Filter
	{
		void Apply(byte[] samples);

		void Apply(short[] samples);
	}
}
