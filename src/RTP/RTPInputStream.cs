/*
 * Receives RTP packets and plays them out on a dedicated thread. Process finds or creates a
 * Participant for each SSRC, updates the receive counters under the mutex, and hands packets whose
 * payload type maps to an inbound codec to that participant. DeliveryThread wakes on a fixed 10 ms
 * schedule, pulls due frames from the first participant and passes them to the callback. When the
 * callback reports a timing gap, it inserts padding or drops audio, with short fades at each join.
 * A callback must be set before frames arrive, and Stop ends the loop on its next pass.
 */
using System;
using System.Collections;
using System.Threading;
using SIP;

namespace RTP
{
	public class RTPInputStream
	{
		RTPChannel chan;
		Mutex mutex;
		RTPCallback callback;
		Thread thread;
		bool active;

		string latestCodec = "none";

		int rxBytes;
		int rxPackets;
		bool hasRxStart;
		DateTime rxStart;
		int discarded = 0;
		int padded = 0;

		/// <summary>
		/// One Participant for each remote SSRC, kept in order of first arrival; only the first one
		/// is played out.
		/// </summary>
		ArrayList participants; 

		public RTPInputStream(RTPChannel chan)
		{
			this.chan = chan;
			mutex = new Mutex(false);
			active = false;
			participants = new ArrayList();
			callback = null;
			rxBytes = 0;
			rxPackets = 0;
			hasRxStart = false;
		}
		public void SetCallback(RTPCallback callback)
		{
			mutex.WaitOne();
			this.callback = callback;
			mutex.ReleaseMutex();
		}
		public void Start()
		{
			active = true;
			SIP.Logger.Debug("Starting delivery thread");
			thread = new Thread(new ThreadStart(DeliveryThread));
			thread.Name = "RTP delivery thread";
			thread.Start();
			SIP.Logger.Debug("Delivery thread started");
		}

		public void DeliveryThread()
		{
			DateTime next;
			TimeSpan delta;

			// The first tick is 20 ms out, and later ticks advance a fixed 10 ms from the previous
			// target, so after a late pass delta goes negative and the loop runs again at once to
			// catch up.
			next = DateTime.Now;
			next = next.AddMilliseconds(20.0);

			PlayoutFrame frame;
			// Carries the gap the callback reported: a positive value is an amount to pad and a
			// negative value an amount still to drop.
			int silence = 0;
			// Skips leading silent frames until the first non-silent one; once cleared it is never
			// set again.
			bool seeking = true;

			bool fadeOut = false;
			bool fadeIn = false;

			while (active)
			{
				delta = next.Subtract(DateTime.Now);
				if (delta.Ticks > 0)
				{
					Thread.Sleep(delta);
				}
                                // Note: playout time must be in milliseconds for output device
				long playout = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

				foreach (Participant guy in participants)
				{
					while( (frame = guy.GetFrame(playout)) != null)
					{
						long timestamp = 0;	// Delivery function may
											// consume packet and there
											// is a nonzero chance that
											// the garbage collector will
											// beat us to it if garbage
											// collection processing and
											// blow our timestamp.  So we
											// pass it by reference and
											// do the assigment at the
											// latest time possible.

						if (!frame.IsSilence)
							seeking = false;
						else
						{
							// While still seeking, a silent frame ends this tick's draining of the
							// participant instead of being delivered.
							if (seeking)
								break;
						}

						if (!seeking)
						{
							if (!fadeOut && !fadeIn)
							{
								if (silence > 0)	// Insert Padding
								{
									padded++;
									// The padding frame is delivered in place of the current
									// frame, which is not passed on, and the next frame is faded
									// in.
									callback.DataDelivery(new PlayoutFrame(frame.Delivery, silence, 8000), ref timestamp);
									silence = 0;
									fadeIn = true;
								}
								else if (silence < 0)
								{
									discarded++;	// Drop Frames
									// Example: silence -300 and frames of Size 160 drop the first
									// frame, leaving -140; the next frame is clipped by 140, faded
									// in and delivered.
									if (-silence < frame.Size)
									{
										frame.Clip(silence);
										frame.FadeIn(1.0/40.0);
										callback.DataDelivery(frame, ref timestamp);
										silence = 0;
									}
									else
									{
										silence += frame.Size;
										if (silence >= 0)
										{
											silence = 0;
											fadeIn = true;
										}
									}
								}
								else
								{
									// A nonzero return reports a gap: this frame is already
									// delivered, the next one is faded out, and the one after that
									// is padded or trimmed by the stored amount.
									silence = callback.DataDelivery(frame, ref timestamp);
									if (silence != 0)
									{
										fadeOut = true;
									}
								}
							}
							else if (fadeOut)
							{
								frame.FadeOut(1.0/40.0);
								fadeOut = false;
								callback.DataDelivery(frame, ref timestamp);
							}
							else if (fadeIn)
							{
								frame.FadeIn(1.0/40.0);
								fadeIn = false;
								callback.DataDelivery(frame, ref timestamp);
							}
						}
					}
					// Only the first participant is served on each tick.
					break;
				}
				next = next.AddMilliseconds(10.0);
			}
		}
		public void Stop()
		{
			mutex.WaitOne();
			active = false;
			mutex.ReleaseMutex();
		}

		public void Process(RTPPacket pkt)
		{
			Participant listener = null;

			// Linear search by SSRC; listener ends as null when nothing matches.
			for (int i = 0; i < participants.Count; i++)
			{
				listener = (Participant) participants[i];
				if (listener.ssrc == pkt.ssrc)
					break;
				listener = null;
			}

			if (listener == null)
			{
				listener = new Participant(chan, pkt.ssrc);
				// A new list, so that enumerations of the old one go on undisturbed
				ArrayList list = new ArrayList(participants);
				list.Add(listener);
				participants = list;
			}

			// The counters and latestCodec are updated under the same mutex that guards the
			// callback and LatestCodec.
			mutex.WaitOne();
			if (!hasRxStart)
			{
				rxStart = DateTime.Now;
				hasRxStart = true;
			}
			rxBytes += pkt.payload.Length;
			rxPackets++;

			// Packets with no inbound codec for their payload type are still counted but never
			// reach a participant.
			if (chan.InboundCodec((int)pkt.type) != null)
			{
				latestCodec = chan.InboundCodec((int)pkt.type).name;
				listener.Process(pkt);
			}
			mutex.ReleaseMutex();
		}

		public PlayoutFrame GetFrame()
		{	// Check first active participant

			// Returns the first participant's frame that is due now, or null before any packet has
			// arrived.
			foreach (Participant guy in participants)
				return guy.GetFrame(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
			return null;
		}

		public string Status
		{
			get
			{
				DateTime now = DateTime.Now;
				TimeSpan stopwatch = now.Subtract(rxStart);
				string st;
				
				st = "Packets received: " + rxPackets + "\n"; 
				// Above 100000 bytes the count is shown in kB; the rate is bits per second over
				// 1024, e.g. 200000 bytes in 10 s gives 156 kb/s.
				if (rxBytes > 100000)
					st += "Bytes received: " + (rxBytes/1024) + " kB\n";
				else
					st += "Bytes received: " + rxBytes + " B\n";
				if (stopwatch.TotalSeconds > 0)
					st += "Data Rate: " + (int) (rxBytes*8/stopwatch.TotalSeconds/1024) + " kb/s\n";
				
				st += "Discarded: "+discarded + "\nPadded: " + padded + "\n----------\n";
				foreach (Participant guy in participants)
				{
					st += guy.Status();
				}
				return st;
			}
		}

		public string LatestCodec
		{
			get
			{
				string l;
				mutex.WaitOne();
				l = latestCodec;
				mutex.ReleaseMutex();
				return l;
			}
		}
	}
}
