/*
 * Follows the smoothed difference between two timestamps and returns a step of plus or minus
 * threshold each time that estimate moves more than threshold away from the last settled value.
 */
namespace RTP
{
	public class Skew
	{
		bool first;
		long delayEstimate;
		long activeDelay;
		int threshold;

		public Skew(int threshold)
		{
			this.first = true;
			this.threshold = threshold;
		}

		public int Update(uint s, uint r)
		{
			long d = s - r;
			int corr = 0;

			if (first)
			{
				delayEstimate = d;
				activeDelay = d;
				first = false;
			}
			else
			{
				// New samples get weight 1/32; for example, an estimate of 100 with d = 132 gives
				// (3100 + 132) / 32 = 101.
				delayEstimate = (31 * delayEstimate + d) / 32;
			}

			if (activeDelay - delayEstimate > threshold)
			{
				corr = threshold;
				activeDelay = delayEstimate;
			}
			else if (activeDelay - delayEstimate < -threshold)
			{
				corr = -threshold;
				activeDelay = delayEstimate;
			}
			return corr;
		}
	}
}
