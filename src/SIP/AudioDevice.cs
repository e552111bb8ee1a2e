/*
 * Opens one DirectSound full-duplex device that feeds an AudioCapture and an AudioPlayback with
 * matching 8 kHz, 16-bit mono PCM buffers, and passes filters, device lists and start/stop calls
 * on to them. SetDevice must run before any audio flows. It records whether capture or playback
 * was running and tears both down with Reset. It then builds the two buffer descriptions and opens
 * the device, trying echo cancellation first when asked and falling back without it. Finally it
 * hands the resulting buffers to the two objects and resumes whatever had been running.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using RTP;

namespace SIP
{
	public class AudioDevice
	{
		/// <summary>
		/// The capture and playback objects are created once here and never replaced; SetDevice
		/// only swaps the DirectSound buffers inside them.
		/// </summary>
		public AudioDevice(System.Windows.Forms.Control control)
		{
			this.aec = false;
			this.control = control;
			this.playback = new AudioPlayback();
			this.capture = new AudioCapture();
			device = null;
			this.lastSoundErrorCode = 0;
		}

		/// <summary>
		/// Reports whether the open device actually got echo cancellation; it is false after a
		/// failed echo-cancelled attempt even when cancellation was requested.
		/// </summary>
		public bool EchoCancellation { get { return aec; } }

		public AudioCapture Capture { get { return capture; } }

		public AudioPlayback Playback { get { return playback; } }

		/// <summary>
		/// Error code from the first SoundException in the latest SetDevice call that raised one; a
		/// later successful open does not clear it.
		/// </summary>
		public int LastSoundErrorCode { get { return lastSoundErrorCode; } }

		public bool SetDevice(Guid playbackGuid, Guid captureGuid, bool echoCancellation)
		{
			bool captureStart = false;
			bool playbackStart = false;
			lock (this)
			{
				if ((this.capture!=null) && this.capture.IsCapturing)
				{
					captureStart = true;
				}
				if ((this.playback!=null) && this.playback.IsPlaying)
				{
					playbackStart = true;
				}
				// Reset stops and disposes both buffers before disposing the old device, which is
				// why the running states are read above first.
				Reset();
				Microsoft.DirectX.DirectSound.BufferDescription dsBufferDescription = new Microsoft.DirectX.DirectSound.BufferDescription();
				Microsoft.DirectX.DirectSound.WaveFormat waveFormat = new Microsoft.DirectX.DirectSound.WaveFormat();
				// 16-bit mono at 8000 Hz gives BlockAlign 2 (one 2-byte sample per frame) and 8000
				// * 2 = 16000 bytes per second.
				waveFormat.BitsPerSample = 16;
				waveFormat.BlockAlign = 2;
				waveFormat.Channels = 1;
				waveFormat.AverageBytesPerSecond = 8000 * 2;
				waveFormat.SamplesPerSecond = 8000;
				waveFormat.FormatTag = Microsoft.DirectX.DirectSound.WaveFormatTag.Pcm;
				dsBufferDescription.ControlVolume = true;
				dsBufferDescription.ControlPan = false;
				dsBufferDescription.ControlFrequency = false;
				// Position notifications must be enabled because the AudioPlayback.Buffer setter
				// registers 16 notify positions on the buffer produced here.
				dsBufferDescription.ControlPositionNotify = true;
				// GlobalFocus keeps the playback buffer audible when the control's window does not
				// have focus.
				dsBufferDescription.GlobalFocus = true;
				dsBufferDescription.DeferLocation = false;
				dsBufferDescription.CanGetCurrentPosition = true;
				dsBufferDescription.Format = waveFormat;
				// AudioPlayback reports 32000 bytes, which at 16000 bytes per second is 2 seconds
				// of looping playback.
				dsBufferDescription.BufferBytes = playback.BufferLength;
				dsBufferDescription.ControlEffects = false;
				dsBufferDescription.LocateInSoftware = true;

				Microsoft.DirectX.DirectSound.WaveFormat wfDescription = new Microsoft.DirectX.DirectSound.WaveFormat();
				wfDescription.FormatTag = Microsoft.DirectX.DirectSound.WaveFormatTag.Pcm;
				wfDescription.BitsPerSample = 16;
				wfDescription.BlockAlign = 2;
				wfDescription.Channels = 1;
				wfDescription.SamplesPerSecond = 8000;
				wfDescription.AverageBytesPerSecond = 8000 * 2;
				Microsoft.DirectX.DirectSound.CaptureBufferDescription dsCaptureBufferDescription = new Microsoft.DirectX.DirectSound.CaptureBufferDescription();
				dsCaptureBufferDescription.BufferBytes = capture.BufferLength;
				dsCaptureBufferDescription.Format = wfDescription;
				dsCaptureBufferDescription.WaveMapped = true;

				if (!echoCancellation) 
				{
					dsCaptureBufferDescription.ControlEffects = false;
					Logger.Debug("Skipping echo cancellation");
				} 
				else
				{
					Logger.Debug("Trying with echo cancellation");
					dsCaptureBufferDescription.ControlEffects = true;
					// Requests a single capture effect, the software acoustic echo canceller.
					dsCaptureBufferDescription.CaptureEffectDescription = new Microsoft.DirectX.DirectSound.CaptureEffectDescription[1];
					dsCaptureBufferDescription.CaptureEffectDescription[0].LocateInSoftware = true;
					dsCaptureBufferDescription.CaptureEffectDescription[0].LocateInHardware = false;
					dsCaptureBufferDescription.CaptureEffectDescription[0].GuidEffectsClass = Microsoft.DirectX.DirectSound.DSoundHelper.CaptureEffectsClassAcousticEchoCancellation;
					dsCaptureBufferDescription.CaptureEffectDescription[0].GuidEffectsInstance = Microsoft.DirectX.DirectSound.DSoundHelper.CaptureEffectsMsAcousticEchoCancellation;
				}
				aec = echoCancellation;
				
				try 
				{
					Microsoft.DirectX.DirectSound.CaptureBuffer rcb=null;
					Microsoft.DirectX.DirectSound.SecondaryBuffer pbb=null;
					try
					{
						// Ties the device to the given control's window at Priority level; rcb and
						// pbb receive the capture and playback buffers.
						device = new Microsoft.DirectX.DirectSound.FullDuplex(captureGuid, playbackGuid, dsCaptureBufferDescription, dsBufferDescription, control, Microsoft.DirectX.DirectSound.CooperativeLevel.Priority, out rcb, out pbb);
					}
					catch (Microsoft.DirectX.DirectSound.SoundException e)
					{
						lastSoundErrorCode = e.ErrorCode;
						Logger.Debug("TRACE: " + (uint)e.ErrorCode + " - " + e.Message + "\n" + e.StackTrace);
						Logger.Debug("Message: " + e.ErrorString);

						// Only an echo-cancelled attempt is retried, with the effect removed and
						// aec cleared. A failed retry or a failed plain attempt returns false,
						// assigns no buffers and leaves both objects reset.
						if (echoCancellation)
						{
							Logger.Log(LogLevel.ERROR, "Failed to open Full duplex with echo cancellation");
							aec = false;
							// Retry without eco cancel
							dsCaptureBufferDescription.ControlEffects = false;
							dsCaptureBufferDescription.CaptureEffectDescription = null;
							try
							{
								device = new Microsoft.DirectX.DirectSound.FullDuplex(captureGuid, playbackGuid, dsCaptureBufferDescription, dsBufferDescription, control, Microsoft.DirectX.DirectSound.CooperativeLevel.Priority, out rcb, out pbb);
							}
							catch (Microsoft.DirectX.DirectSound.SoundException)
							{
								Logger.Log(LogLevel.ERROR, "Failed to open Full duplex without echo cancellation");
								return false;
							}
						}
						else
						{
							Logger.Log(LogLevel.ERROR, "Failed to open Full duplex withoutecho cancellation");
							return false;
						}
					}
					// Buffers are handed over only after a successful open; the playback setter
					// also wires up the position notifications.
					playback.Buffer = pbb;
					capture.Buffer = rcb;
				}
				
				catch (System.Exception e)
				{
					// Any other failure, including one from the buffer setters, returns false
					// without restoring the running states captured above.
					Logger.Log(LogLevel.INFO, "Failed to open devices '" + captureGuid + ", " + playbackGuid + "': " + e.Message);
					return false;
				}
			}
				
			// Runs outside the lock. Playback is not restarted directly but armed, so the next
			// frame reaching AudioPlayback.DataDelivery starts it with a fresh fill.
			if (captureStart)
			{
				capture.Restart();
			}
			if (playbackStart)
			{
				playback.StartWait = true;
			}
			
			Logger.Debug("Audio device opened OK");
			return true;
		}

		public void Stop()
		{
			if (this.playback != null)
			{
				this.playback.Stop();
			}
			if (this.capture != null) 
			{
				this.capture.Stop();
			}
		}

		private void Reset()
		{
			playback.Reset();
			capture.Reset();
			if (device!=null)
			{
				device.Dispose();
				device = null;
				GC.Collect();
			}
		}

		/// <summary>
		/// Capture starts writing into outStream at once, while playback waits for the first frame
		/// to reach AudioPlayback.DataDelivery.
		/// </summary>
		public void Start(Stream outStream)
		{
			capture.Start(outStream);
			playback.StartWait = true;
		}

		public ArrayList GetCaptureDevices()
		{
			return capture.GetDevices();
		}

		public ArrayList GetPlaybackDevices()
		{
			return playback.GetDevices();
		}

		public void AddCaptureFilter(Filter filter)
		{
			capture.AddFilter(filter);
		}

		public void AddPlaybackFilter(Filter filter)
		{
			playback.AddFilter(filter);
		}

		private bool aec;
		private AudioCapture capture;
		private AudioPlayback playback;
		private Microsoft.DirectX.DirectSound.FullDuplex device;
		private System.Windows.Forms.Control control;
		private int lastSoundErrorCode;
	}
}
