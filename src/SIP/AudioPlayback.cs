/*
 * Plays received audio frames through a looping 32000-byte DirectSound buffer, keeping the write
 * position a target distance ahead of the play cursor. DataDelivery is the entry point. Once
 * StartWait is armed, the first frame starts playback through Start. Each later frame is filtered
 * and written at soundBufPos, then measured against the play cursor to pad with silence, jump
 * forward or return a sample adjustment. SoundBufferThread, woken by the position notifications
 * set up when Buffer is assigned, overwrites already-played bytes with silence. Shared state is
 * guarded by lock(this).
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Microsoft.DirectX.DirectSound;
using RTP;


namespace SIP
{
	public class AudioPlayback : RTPCallback
	{
		/// <summary>
		/// At 16000 bytes per second these byte thresholds mean: target delay 1920 = 120 ms, lower
		/// 1280 = 80 ms, critical 960 = 60 ms, upper 2560 = 160 ms, underflow 16000 = 1 s, buffer
		/// 32000 = 2 s.
		/// </summary>
		public AudioPlayback()
		{
			soundBuffer = null;
			soundBufPos = 0;
			soundBufSize = 32000;
			soundBufUnderflow = soundBufSize / 2;
			soundBufDelay = 1920;
			soundBufLower = 1280;
			soundBufCriticalLow = 960;
			silenceThreshold = 2000;
			soundBufUpper = 2560;
			soundBufUpperExceeded = 0;
			playing = false;
			startWait = true;
			silence = new AudioStreams.Silence();
			mixer = new AudioStreams.Mixer();
			filters = new ArrayList();
		}

		public FullDuplex Device { set { lock (this) { if (value == null) Logger.Debug("Setting audio device to null"); this.device = value; } } }

		public int BufferLength { get { return soundBufSize; } }

		public bool IsPlaying	{ get { lock (this) return playing; } }

		public bool StartWait { get { lock (this) return startWait; } set { lock (this) startWait = value; } }

		public SecondaryBuffer Buffer
		{
			get
			{
				return soundBuffer;
			}
			set
			{
				lock (this) 
				{
					soundBuffer = value;
					if (soundBuffer!=null)
					{
						/* Set up notification for every 1/16 of the buffer */
						BufferPositionNotify[] notify = new BufferPositionNotify[16];
						soundEvent = new System.Threading.AutoResetEvent(false);
						for (int i=0; i<notify.Length; i++) 
						{
							// Offsets step by 32000 / 16 = 2000 bytes (0, 2000, ... 30000), and
							// all of them signal the one AutoResetEvent that SoundBufferThread
							// waits on.
							notify[i].Offset = soundBufSize / 16 * i;
							notify[i].EventNotifyHandle = soundEvent.Handle;
						}
						soundNotify = new Notify(soundBuffer);
						soundNotify.SetNotificationPositions(notify);
					}
				}
			}
		}

		/// <summary>
		/// Bytes that write is ahead of play in the circular buffer: size 32000, play 31000, write
		/// 500 gives 32000 - 31000 + 500 = 1500; equal cursors give the full size, not 0.
		/// </summary>
		private int CursorDiff(int size, int play, int write)
		{
			if (write > play)
			{
				return write-play;
			}
			return size-play+write;
		}

		public void AddStream(Stream stream)
		{
			mixer.AddStream(stream);
		}

		public void RemoveStream(Stream stream)
		{
			mixer.RemoveStream(stream);
		}

		private void SoundBufferThread()
		{
			Logger.Debug("AudioPlayback::SoundBufferThread() started");
			while (playing)
			{
				// The 1000 ms timeout lets the loop recheck playing even without notifications;
				// Stop also sets the event to wake it.
				if (soundEvent.WaitOne(1000, true))
				{
					lock (this)
					{
						if (!playing)
						{
							break;
						}
						int play;
						int write;
						// Do not use "write" cursor, because de don write via directsound but via stream
						// That would be impracticle and slow
						soundBuffer.GetCurrentPosition(out play, out write);
						// A play cursor below the previous one means the looping buffer wrapped;
						// wrap counts these.
						if (play < lastPlayPos)
						{
							wrap ++;
						}
						lastPlayPos = play;
						// erased marks how far played data has been cleared; a negative dif means
						// play is ahead, so the gap from erased to play is overwritten with
						// silence.
						int dif = erased - play;
						if (dif == 0)
						{
							continue;
						}
						if (dif < 0)
						{
							lock (soundBuffer)
							{
								soundBuffer.Write(erased, silence, -dif, LockFlag.None);
							}
							erased = play;
						}
						else
						{
							lock (soundBuffer)
							{
								// Play has wrapped past the end, so this clears from erased to the
								// buffer end and restarts at 0, leaving the start of the buffer to
								// the next notification.
								soundBuffer.Write(erased, silence, soundBufSize - erased, LockFlag.None);
							}
							erased = 0;
						}
					}
				}
			}
			Logger.Debug("AudioPlayback::SoundBufferThread() ended");
		}

		/// <summary>
		/// Returns a sample count. A lead of 800 bytes is at or below 960, giving (1920 - 800) / 2
		/// = 560. More than five deliveries above 2560 give -(2560 - 1920) / 2 = -320. Otherwise it
		/// returns 0, and an exception is logged and also yields 0.
		/// </summary>
		public int DataDelivery(PlayoutFrame frame, ref long nominal)
		{
			try
			{
				lock (this) 
				{
					if (soundBuffer == null)
					{
						return 0;
					}
					// Filters change frame.Data in place before anything is written, so the frame
					// that starts playback is filtered too.
					ApplyFilters(frame.Data);
					if (!playing)
					{
						// While stopped, only the first frame after StartWait is set starts
						// playback; later frames are dropped until it is armed again.
						if (startWait)
						{
							startWait = false;
							Start(frame, ref nominal);
						}
						return 0;
					}
					int padding = 0;

					soundBuffer.Write(soundBufPos, frame.Data, LockFlag.None);
					// Data holds 16-bit samples, so the byte position advances by twice the array
					// length.
					soundBufPos += frame.Data.Length * 2;
					soundBufPos %= soundBufSize;

					int play;
					int write;
					soundBuffer.GetCurrentPosition(out play, out write);

					int diff = CursorDiff(soundBufSize, play, soundBufPos);
					if (diff <= soundBufCriticalLow)
					{
						Logger.Debug("Critical silence padding, " + (soundBufDelay - diff) + " bytes");
						padding = (soundBufDelay - diff) / 2;
					}
					else if (diff <= soundBufLower)
					{
						// In the lower band, a quiet frame is followed by enough silence to
						// restore the target lead: a lead of 1100 bytes gets 1920 - 1100 = 820
						// bytes.
						if (frame.MaxAmplitude < silenceThreshold)
						{
							silence.NoiseLevel = 0;
							soundBuffer.Write(soundBufPos, silence, soundBufDelay - diff, LockFlag.None);
							soundBufPos += soundBufDelay - diff;
							soundBufPos %= soundBufSize;
						}
					}
					else if (diff > soundBufUnderflow)
					{
						Logger.Debug("Sound buffer underflow");
						// A lead above 16000 bytes means play has overtaken soundBufPos, so
						// writing resumes one frame past the DirectSound write cursor.
						soundBufPos = write + frame.Size * 2;
						soundBufPos %= soundBufSize;
					}
					else if (diff > soundBufUpper)
					{
						soundBufUpperExceeded ++;
					}
					else
					{
						soundBufUpperExceeded = 0;
					}

					// The counter resets only on a delivery in the band between 1280 and 2560, so
					// once past five the negative adjustment repeats on every delivery.
					if (soundBufUpperExceeded > 5)
					{
						padding = - ((soundBufUpper - soundBufDelay) / 2);
					}

					return padding;
				}
			}
			catch (Exception e)
			{
				Logger.Log(LogLevel.ERROR, "DirectSound exception: " + e.Message);
			}
			return 0;
		}

		/// <summary>
		/// Current lead of soundBufPos over the play cursor, in samples; soundBuffer must already
		/// be assigned.
		/// </summary>
		public int BufferSize()
		{
			int play;
			int write;
			soundBuffer.GetCurrentPosition(out play, out write);
			return CursorDiff(soundBufSize, play, soundBufPos) / 2;
		}

		public int BufferDelay()
		{
			return soundBufDelay / 2;
		}

		public bool Playing()
		{
			return playing;
		}

		/// <summary>
		/// Primes the buffer so the first frame ends at the target delay: with a 160-sample frame,
		/// 1920 - 320 = 1600 bytes of silence come first and the frame fills bytes 1600 to 1920.
		/// nominal receives the wall-clock time in milliseconds.
		/// </summary>
		public void Start(PlayoutFrame frame, ref long nominal)
		{
			lock (this) 
			{
				if (playing)
				{
					return;
				}
				playing = true;

				if (frame.IsSilence)
				{
					Logger.Debug("Should not get silence frame here");
				}
				Logger.Debug("Starting audio playback");

				soundBuffer.Stop();
				soundBuffer.SetCurrentPosition(0);
				// The thread starts while this lock is held, so its first pass waits until the
				// buffer is primed and playing.
				soundBufferThread = new System.Threading.Thread(new System.Threading.ThreadStart(SoundBufferThread));
				soundBufferThread.Name = "SoundBufferThread";
				soundBufferThread.Start();

				soundBuffer.Write(0, silence, soundBufDelay - frame.Size * 2, LockFlag.None);
				soundBufPos = soundBufDelay - frame.Size * 2;
				soundBuffer.Write(soundBufPos, frame.Data, LockFlag.None);
				soundBufPos += frame.Data.Length * 2;
				soundBufPos %= soundBufSize;
				
				erased = 0;
				lastPlayPos = 0;
				wrap = 0;
				nominal = System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				soundBuffer.Play(0, BufferPlayFlags.Looping);
			}
			Logger.Debug("Started with " + soundBufPos + " bytes of silence");
			Logger.Debug("And " + (frame.Data.Length * 2) + " bytes of data");
		}

		public void Stop()
		{
			lock (this) 
			{
				if (!playing)
				{
					return;
				}
				playing = false;
				if (soundBuffer!=null) 
				{
					soundBuffer.Stop();
					soundBuffer.SetCurrentPosition(0);
				}
				mixer.ClearStreams();
				soundEvent.Set();
			}
			// The wait sits outside the lock because SoundBufferThread needs lock(this) to see
			// that playing is false and exit.
			while (soundBufferThread.IsAlive)
			{
				System.Threading.Thread.Sleep(1);
			}
		}

		public void Reset()
		{
			// Stopping first lets the thread exit before the event and notify objects it depends
			// on are closed.
			Stop();
			lock (this) 
			{
				if (soundEvent!=null) 
				{
					soundEvent.Close();
					soundEvent = null;
				}

				if (soundNotify!=null) 
				{
					soundNotify.Dispose();
					soundNotify = null;
				}

				if (soundBuffer!=null) 
				{
					soundBuffer.Dispose();
					soundBuffer = null;
				}
			}
		}

		public int SilenceThreshold
		{
			get { return silenceThreshold; }
			set { silenceThreshold = value; }
		}

		public ArrayList GetDevices()
		{
			ArrayList list = new ArrayList();
			foreach (DeviceInformation dev in new DevicesCollection())
			{
				list.Add(new AudioDeviceInfo(dev.Description, dev.DriverGuid));
				Logger.Debug(dev.Description + ": " + dev.DriverGuid);
			}
			return list;
		}

		public void AddFilter(Filter f)
		{
			lock (this) { filters.Add(f); }
		}

		public void ApplyFilters(short[] data)
		{
			foreach (Filter f in filters)
			{
				f.Apply(data);
			}
		}
		
		private AudioStreams.Silence silence;
		private bool playing;
		private SecondaryBuffer soundBuffer;
		private AudioStreams.Mixer mixer;
		private System.Threading.AutoResetEvent soundEvent;
		private Notify soundNotify;
		int silenceThreshold;
		int soundBufPos;
		int soundBufSize;
		int soundBufDelay;
		int soundBufLower;
		int soundBufCriticalLow;
		int soundBufUpper;
		int soundBufUnderflow;
		int soundBufUpperExceeded;
		bool startWait;
		System.Threading.Thread soundBufferThread;
		readonly ArrayList filters;
		int erased;
		int lastPlayPos;
		long wrap;
		FullDuplex device;
	}
}
