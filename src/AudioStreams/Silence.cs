/*
 * Produces an endless, read-only stream of little-endian 16-bit samples, either zero or random
 * within plus or minus the noise level. The seek, length, position, set-length and write members
 * all throw NotSupportedException.
 */
using System;
using System.IO;

namespace AudioStreams
{
	/// <summary>
	/// An endless stream of 16-bit samples: silence, or random noise within +/- NoiseLevel.
	/// </summary>
	public class Silence : Stream
	{
		private int noiseLevel;
		private Random random = new Random();

		public int NoiseLevel
		{
			get { return noiseLevel; }
			set { noiseLevel = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Fills whole two-byte samples only; with count 5 it writes bytes 0 to 3, and the
			// odd-count step below writes byte 4.
			for (int i = 0; i + 1 < count; i += 2)
			{
				// Next's upper bound is exclusive, hence the plus one: a level of 3 gives values
				// from -3 to 3. A zero or negative level gives silence.
				short sample = (short)(noiseLevel > 0 ? random.Next(-noiseLevel, noiseLevel + 1) : 0);
				// Low byte first: -2 (0xFFFE) is written as FE, then FF.
				buffer[offset + i] = (byte)(sample & 0xFF);
				buffer[offset + i + 1] = (byte)((sample >> 8) & 0xFF);
			}
			if (count % 2 != 0)
			{
				buffer[offset + count - 1] = 0;
			}
			// Always reports the full count, so a reader never reaches end of stream.
			return count;
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return false; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}
	}
}
