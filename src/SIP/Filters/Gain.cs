namespace SIP.Filters
{
	/// <summary> Filter that changes the gain of a signal.
	/// This is a linear gain, so for each sample S(i) the resulting
	/// sample S'(i) is gain * S(i)
	/// </summary>
	public class Gain: Filter
	{
		/// <summary> Apply the gain to a byte array.
		/// Change the gain on the whole byte array "samples".
		/// </summary>
		/// <param name="samples">
		/// The byte array that contains the 16 bit linear
		/// signal samples.
		/// </param>
		public void  Apply(byte[] samples)
		{
			// Holds the product as an int so values outside the 16-bit range can be clamped. A
			// trailing odd byte is never visited and stays unchanged.
			int overflow;   // Overflow after multiplying
			
			// Since we have a 2 byte (16 bit) sample,
			// We run down the sample array and merge two
			// values at a time before processing
			for (int i = 0; i < (samples.Length / 2); i++)
			{
				
				// Create the signed short
				// from two bytes:
				// First byte is lower 8 bit
				// Second byte is upper 8 bit.
				short val = (short) (((samples[i * 2 + 1] << 8) & 0xFF00) + samples[i * 2]);
				
				// Change the value
				overflow = (int) (val * gain);
				
				// Cropping
				if (overflow > 32767)
				{
					// Clamp to the short range, e.g. 20000 at gain 2.0 gives 40000, stored as
					// 32767. The int cast truncates toward zero.
					val = 32767;
				}
				else if (overflow < - 32768)
				{
					val = - 32768;
				}
				else
				{
					val = (short) overflow;
				}
				
				// Written back low byte first, matching the read order.
				samples[i * 2 + 1] = (byte) ((val >> 8) & 0xFF);
				samples[i * 2] = (byte) (val & 0xFF);
			}
		}
		
		/// <summary> Same as above, short version.
		/// Modifies the entire buffer.
		/// </summary>
		/// <param name="samples">
		/// The short array to be modified. The entire
		/// contents will be changed.
		/// </param>
		public void  Apply(short[] samples)
		{
			int overflow;
			
			for (int i = 0; i < samples.Length; i++)
			{
				// Same truncation and clamping as the byte version, applied in place.
				overflow = (int) (samples[i] * gain);
				
				if (overflow > 32767)
				{
					samples[i] = 32767;
				}
				else if (overflow < - 32768)
				{
					samples[i] = - 32768;
				}
				else
				{
					samples[i] = (short) overflow;
				}
			}
		}
		
		/// <summary> default 1.0</summary>
		public double Current
		{
			get
			{
				return gain;
			}
			
			set
			{
				this.gain = value;
			}
			
		}
		
		/// <summary> We build a neutral filter.</summary>
		public Gain():this(1.0)
		{
		}
		
		/// <summary> Build the filter.
		/// 
		/// </summary>
		/// <param name="gain">how much we up/down the input signal
		/// </param>
		public Gain(double gain)
		{
			this.gain = gain;
		}
		
		/// <summary> gain used in multiplication (org)
		/// default: 1 (does nothing)
		/// </summary>
		private double gain;
	}
}
