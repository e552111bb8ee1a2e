using System;
using System.Runtime.InteropServices;

namespace BelbeVo
{
	/// <summary>
	/// The master volume of the sound output (winmm), on a 0..65535 scale.
	/// </summary>
	public class SpeakerCtrl
	{
		[DllImport("winmm.dll")]
		static extern int waveOutSetVolume(IntPtr device, uint volume);

		[DllImport("winmm.dll")]
		static extern int waveOutGetVolume(IntPtr device, out uint volume);

		/// <summary>
		/// Sets both channels to volume.
		/// </summary>
		public static void SetVolume(int volume)
		{
			waveOutSetVolume(IntPtr.Zero, (uint)volume << 16 | (uint)volume);
		}

		/// <summary>
		/// The left channel's volume.
		/// </summary>
		public static int GetVolume()
		{
			uint volume;
			waveOutGetVolume(IntPtr.Zero, out volume);
			return (int)(volume & 0xffff);
		}
	}
}
