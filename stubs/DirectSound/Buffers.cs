// Stands in for Managed DirectX DirectSound's full-duplex device and its buffers: rings in memory
// whose cursor moves with the clock at the buffer's format. Capture fills the ring from the 16-bit
// 8 kHz mono PCM file named by DIRECTSOUND_CAPTURE_FILE (silence when unset); playback appends what
// the play cursor passes to the file named by DIRECTSOUND_PLAYBACK_FILE (nothing when unset).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
	public abstract class MemoryBuffer : IDisposable
	{
		protected byte[] ring;
		private int bytesPerSecond;
		private int blockAlign;
		private int position;
		private long startTicks;
		private long passed;
		private bool running;
		private bool looping;
		private System.Threading.Timer timer;
		private BufferPositionNotify[] notify;
		private EventWaitHandle[] events;

		internal MemoryBuffer(int bytes, WaveFormat format)
		{
			ring = new byte[bytes];
			bytesPerSecond = format.AverageBytesPerSecond;
			blockAlign = Math.Max(1, (int)format.BlockAlign);
		}

		// The stretch [offset, offset + count) of the ring that the cursor has just passed.
		protected abstract void Pass(int offset, int count);

		protected void Run(bool loop)
		{
			lock (this)
			{
				if (running)
				{
					return;
				}
				running = true;
				looping = loop;
				startTicks = Stopwatch.GetTimestamp();
				passed = 0;
				timer = new System.Threading.Timer(new TimerCallback(Tick), null, 5, 5);
			}
		}

		private void Tick(object state)
		{
			Advance();
		}

		// Moves the cursor to where the clock puts it, signalling the notifications it reaches.
		protected void Advance()
		{
			lock (this)
			{
				if (!running)
				{
					return;
				}
				long due = (Stopwatch.GetTimestamp() - startTicks) * bytesPerSecond / Stopwatch.Frequency;
				due -= due % blockAlign;
				int count = (int)(due - passed);
				passed = due;
				while (count > 0 && running)
				{
					int n = Math.Min(count, ring.Length - position);
					Pass(position, n);
					if (notify != null)
					{
						for (int i = 0; i < notify.Length; i++)
						{
							int at = notify[i].Offset == 0 ? ring.Length : notify[i].Offset;
							if (at > position && at <= position + n)
							{
								events[i].Set();
							}
						}
					}
					position = (position + n) % ring.Length;
					count -= n;
					if (position == 0 && !looping)
					{
						Halt();
					}
				}
			}
		}

		private void Halt()
		{
			running = false;
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}

		internal void SetNotificationPositions(BufferPositionNotify[] positions)
		{
			lock (this)
			{
				notify = (BufferPositionNotify[])positions.Clone();
				events = new EventWaitHandle[notify.Length];
				for (int i = 0; i < notify.Length; i++)
				{
					// The caller's event, reached through the handle it passed.
					events[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
					events[i].SafeWaitHandle = new SafeWaitHandle(notify[i].EventNotifyHandle, false);
				}
			}
		}

		internal void ClearNotificationPositions()
		{
			lock (this)
			{
				notify = null;
				events = null;
			}
		}

		protected void Cursors(out int current, out int ahead, int lead)
		{
			lock (this)
			{
				Advance();
				current = position;
				ahead = running ? (position + lead) % ring.Length : position;
			}
		}

		protected void Copy(int offset, byte[] bytes, int count, bool intoRing)
		{
			lock (this)
			{
				int done = 0;
				while (done < count)
				{
					int at = (offset + done) % ring.Length;
					int n = Math.Min(count - done, ring.Length - at);
					if (intoRing)
					{
						System.Buffer.BlockCopy(bytes, done, ring, at, n);
					}
					else
					{
						System.Buffer.BlockCopy(ring, at, bytes, done, n);
					}
					done += n;
				}
			}
		}

		public void SetCurrentPosition(int newPosition)
		{
			lock (this)
			{
				position = newPosition % ring.Length;
			}
		}

		public void Stop()
		{
			lock (this)
			{
				Advance();
				Halt();
			}
		}

		public virtual void Dispose()
		{
			Stop();
			ClearNotificationPositions();
		}
	}

	public class SecondaryBuffer : MemoryBuffer
	{
		private string playbackFile;
		private int lead;

		internal SecondaryBuffer(BufferDescription description) : base(description.BufferBytes, description.Format)
		{
			playbackFile = Environment.GetEnvironmentVariable("DIRECTSOUND_PLAYBACK_FILE");
			// The write cursor runs 10 ms ahead of the play cursor.
			lead = description.Format.AverageBytesPerSecond / 100;
		}

		protected override void Pass(int offset, int count)
		{
			if (playbackFile == null || playbackFile.Length == 0)
			{
				return;
			}
			using (FileStream file = new FileStream(playbackFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
			{
				file.Write(ring, offset, count);
			}
		}

		/// <summary>
		/// Priority and every flag but Looping are ignored in this stub, while DirectSound honours
		/// them, for example to place a buffer in hardware or software.
		/// </summary>
		public void Play(int priority, BufferPlayFlags flags)
		{
			Run((flags & BufferPlayFlags.Looping) != 0);
		}

		public void GetCurrentPosition(out int playPosition, out int writePosition)
		{
			Cursors(out playPosition, out writePosition, lead);
		}

		/// <summary>
		/// The LockFlag is ignored in this stub and in the stream overload below, so data always
		/// lands at bufferStartingLocation. In DirectSound, FromWriteCursor starts the lock at the
		/// write cursor instead.
		/// </summary>
		public void Write(int bufferStartingLocation, Array data, LockFlag flag)
		{
			byte[] bytes = new byte[System.Buffer.ByteLength(data)];
			System.Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
			Copy(bufferStartingLocation, bytes, bytes.Length, true);
		}

		public void Write(int bufferStartingLocation, Stream data, int numberOfBytes, LockFlag flag)
		{
			byte[] bytes = new byte[numberOfBytes];
			int done = 0;
			int n;
			while (done < numberOfBytes && (n = data.Read(bytes, done, numberOfBytes - done)) > 0)
			{
				done += n;
			}
			Copy(bufferStartingLocation, bytes, done, true);
		}
	}

	public class CaptureBuffer : MemoryBuffer
	{
		private Stream source;

		internal CaptureBuffer(CaptureBufferDescription description) : base(description.BufferBytes, description.Format)
		{
		}

		protected override void Pass(int offset, int count)
		{
			int done = 0;
			if (source != null)
			{
				int n;
				while (done < count && (n = source.Read(ring, offset + done, count - done)) > 0)
				{
					done += n;
				}
			}
			Array.Clear(ring, offset + done, count - done);
		}

		public void Start(bool looping)
		{
			lock (this)
			{
				string name = Environment.GetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE");
				if (source == null && name != null && name.Length > 0)
				{
					source = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				Run(looping);
			}
		}

		/// <summary>
		/// With a lead of 0 both cursors come out equal in this stub, whereas in DirectSound the
		/// read cursor trails the capture cursor.
		/// </summary>
		public void GetCurrentPosition(out int capturePosition, out int readPosition)
		{
			Cursors(out capturePosition, out readPosition, 0);
		}

		public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
		{
			Array data = Array.CreateInstance(returnedDataType, ranks);
			byte[] bytes = new byte[System.Buffer.ByteLength(data)];
			Copy(bufferStartingLocation, bytes, bytes.Length, false);
			System.Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
			return data;
		}

		public override void Dispose()
		{
			base.Dispose();
			lock (this)
			{
				if (source != null)
				{
					source.Close();
					source = null;
				}
			}
		}
	}

	public class Notify : IDisposable
	{
		private MemoryBuffer buffer;

		public Notify(SecondaryBuffer buffer)
		{
			this.buffer = buffer;
		}

		public Notify(CaptureBuffer buffer)
		{
			this.buffer = buffer;
		}

		public void SetNotificationPositions(BufferPositionNotify[] positions)
		{
			buffer.SetNotificationPositions(positions);
		}

		public void Dispose()
		{
			buffer.ClearNotificationPositions();
		}
	}

	public class FullDuplex : IDisposable
	{
		private CaptureBuffer capture;
		private SecondaryBuffer playback;

		public FullDuplex(Guid captureGuid, Guid playbackGuid, CaptureBufferDescription captureDescription, BufferDescription bufferDescription, Control owner, CooperativeLevel level, out CaptureBuffer captureBuffer, out SecondaryBuffer playbackBuffer)
		{
			// Guid.Empty opens the default device, the only one there is.
			if ((captureGuid != Guid.Empty && captureGuid != CaptureDevicesCollection.Input.DriverGuid) ||
				(playbackGuid != Guid.Empty && playbackGuid != DevicesCollection.Output.DriverGuid))
			{
				throw new SoundException(SoundException.NoDriver, "No sound driver is available for use.");
			}
			// The stand-in device has no capture effects, echo cancellation among them.
			if (captureDescription.ControlEffects || captureDescription.CaptureEffectDescription != null)
			{
				throw new SoundException(SoundException.EffectsUnavailable, "The requested effects are not available.");
			}
			capture = new CaptureBuffer(captureDescription);
			playback = new SecondaryBuffer(bufferDescription);
			captureBuffer = capture;
			playbackBuffer = playback;
		}

		public void Dispose()
		{
			capture.Dispose();
			playback.Dispose();
		}
	}
}
