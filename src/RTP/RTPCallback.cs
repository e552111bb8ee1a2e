/*
 * Takes playout frames, which may adjust the ref nominal value, and reports buffer size, delay and
 * playback state.
 */
namespace RTP
{
	public interface RTPCallback
	{
		int DataDelivery(PlayoutFrame frame, ref long nominal);

		int BufferSize();

		int BufferDelay();

		bool Playing();
	}
}
