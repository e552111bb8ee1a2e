/*
 * Moves 16-bit mono samples from a looping DirectSound capture buffer to a caller's stream on a
 * background thread, filtering them and updating a smoothed peak level on the way. Setting Buffer
 * registers one shared event at each 320-byte offset. Start then launches the thread and the
 * capture, and on each signal the thread reads from capturePos up to the current capture position,
 * splitting the read where the buffer wraps. Stop clears the flag, wakes the thread and waits for
 * it to end. Reset also disposes the buffer, notify object and event, so Buffer must be set again
 * before the next Start.
 */
using System;
using System.Collections;
using Microsoft.DirectX.DirectSound;
using System.Threading;
using System.IO;

namespace SIP
{
	public class AudioCapture
	{
		private int bufferSize;
		private CaptureBuffer buffer;

		private AutoResetEvent soundEvent;
		private Notify soundNotify;
		private bool capturing;
		private Thread captureThread;
		private int capturePos;
		Stream stream;
		ArrayList filters;
		private int curEnergy;

		public AudioCapture()
		{
			capturing = false;
			capturePos = 0;
			curEnergy = 0;
			// At 2 bytes per mono sample, 2 seconds in 32000 bytes means 8000 samples per second.
			bufferSize = 32000; // 2 seconds, mono
			filters = new ArrayList();
		}

		public bool IsCapturing
		{
			get
			{
				bool c;
				lock (this)
				{
					c = capturing;
				}
				return c;
			}
		}

		public int BufferLength
		{
			get
			{
				return bufferSize;
			}
		}

		public CaptureBuffer Buffer
		{
			set
			{
				lock (this)
				{
					buffer = value;
					if (buffer != null)
					{
						soundNotify = new Notify(buffer);
						// 32000 / 320 gives 100 notification points, one every 160 samples, which
						// is 20 ms at the rate above.
						BufferPositionNotify[] notify =
							new BufferPositionNotify[bufferSize / 320];
						soundEvent = new AutoResetEvent(false);
						for (int i = 0; i < notify.Length; i++)
						{
							notify[i].Offset = i * 320;
							notify[i].EventNotifyHandle = soundEvent.Handle;
						}
						soundNotify.SetNotificationPositions(notify);
					}
				}
			}
		}

		public int Energy
		{
			get
			{
				return curEnergy;
			}
			set
			{
				curEnergy = value;
			}
		}

		public bool Start(Stream stream)
		{
			bool result;
			lock (this)
			{
				// Returns false when no buffer has been set or capture is already running.
				if ((buffer == null) || capturing)
				{
					result = false;
				}
				else
				{
					this.stream = stream;
					capturing = true;
					captureThread =
						new Thread(new ThreadStart(this.SoundBufferThread));
					captureThread.Name = "CaptureThread";
					captureThread.Start();
					buffer.Start(true);
					return true;
				}
			}
			return result;
		}

		/// <summary>
		/// Samples are little-endian pairs. The new energy is 0.25 * peak + 0.75 * old; for
		/// example, a peak of 4000 with an old value of 1000 gives 1750. Only -32768 can exceed
		/// 32767, and it uses 8191.75, a quarter of 32767.
		/// </summary>
		private void UpdateEnergy(byte[] data)
		{
			int max = 0;
			for (int i = 0; i < data.Length / 2; i++)
			{
				short sample =
					(short)(((data[i * 2 + 1] << 8) & 0xFF00) +
					data[i * 2]);

				if (Math.Abs((int)sample) > max)
				{
					max = Math.Abs((int)sample);
				}
			}
			if (max > 32767)
			{
				curEnergy =
					(short)((8191.75) + .75 * curEnergy);
			}
			else
			{
				curEnergy =
					(short)((.25 * max) + .75 * curEnergy);
			}
		}

		private void SoundBufferThread()
		{
			Logger.Debug("AudioCapture::SoundBufferThread() started");
			while (capturing)
			{
				// The 1-second timeout makes the loop re-check capturing even when no notification
				// arrives.
				if (soundEvent.WaitOne(1000, true))
				{
					int bytesAvailable;
					int curWrite, curCapt;
					byte[] data;

					lock (this)
					{
						if (!capturing)
						{
							break;
						}

						buffer.GetCurrentPosition(out curWrite, out curCapt);
						// A negative difference means the capture position has wrapped; for
						// example, capturePos 31680 and curCapt 640 give -31040 + 32000 = 960
						// bytes.
						bytesAvailable = curCapt - capturePos;
						if (bytesAvailable < 0)
						{
							bytesAvailable += bufferSize;
						}
						// An odd trailing byte is left for the next pass so that every read holds
						// whole samples.
						bytesAvailable = bytesAvailable - (bytesAvailable % 2);
						if (bytesAvailable <= 0)
						{
							continue;
						}

						// On wrap, the tail up to the buffer end is read and written first, and
						// then the rest from 0. In the example above that is 320 bytes, then 640,
						// leaving capturePos at 640.
						if (capturePos + bytesAvailable > bufferSize)
						{
							data =
								(byte[])buffer.Read(capturePos, typeof(byte),
								LockFlag.None, bufferSize - capturePos);
							bytesAvailable -= (bufferSize - capturePos);
							capturePos = 0;
							ApplyFilters(data);
							UpdateEnergy(data);
							stream.Write(data, 0, data.Length);
							data = null;
						}
						data =
							(byte[])buffer.Read(capturePos, typeof(byte),
							LockFlag.None, bytesAvailable);
						capturePos += bytesAvailable;
						capturePos %= bufferSize;
					} // lock
					// The final chunk is filtered, measured and written after the lock is
					// released.
					ApplyFilters(data);
					UpdateEnergy(data);
					stream.Write(data, 0, data.Length);
				}
			} // while
			Logger.Debug("AudioCapture::SoundBufferThread() ended");
		}

		public void Stop()
		{
			lock (this)
			{
				if (!capturing)
				{
					return;
				}
				buffer.Stop();
				capturing = false;
				soundEvent.Set();
			}
			// Set has already woken the thread, so this only waits for it to see capturing = false
			// and leave its loop.
			while (captureThread.IsAlive)
			{
				Thread.Sleep(1);
			}
		}

		public void Reset()
		{
			Stop();
			lock (this)
			{
				if (soundEvent != null)
				{
					soundEvent.Close();
					soundEvent = null;
				}
				if (soundNotify != null)
				{
					soundNotify.Dispose();
					soundNotify = null;
				}
				if (buffer != null)
				{
					buffer.Dispose();
					buffer = null;
					// A new buffer captures from its start
					capturePos = 0;
				}
			}
		}

		/// <summary>
		/// Reuses the stream from the last successful Start and does nothing if Start has never
		/// succeeded.
		/// </summary>
		public void Restart()
		{
			lock (this)
			{
				if (stream == null)
				{
					return;
				}
				Start(stream);
			}
		}

		public ArrayList GetDevices()
		{
			CaptureDevicesCollection capDevice =
				new CaptureDevicesCollection();
			ArrayList devices = new ArrayList();

			foreach (DeviceInformation devInfo in capDevice)
			{
				Logger.Debug(devInfo.Description + ": " + devInfo.DriverGuid);
				devices.Add(new AudioDeviceInfo(devInfo.Description,
					devInfo.DriverGuid));
			}

			return devices;
		}

		public void AddFilter(Filter f)
		{
			lock (this)
			{
				filters.Add(f);
			}
		}

		/// <summary>
		/// Each filter changes the bytes in place, in the order the filters were added.
		/// </summary>
		public void ApplyFilters(byte[] data)
		{
			foreach (Filter f in filters)
			{
				f.Apply(data);
			}
		}
	}
}
