/*
 * Runs timed callbacks on one background thread. ScheduleEvent keeps events in a list sorted by
 * time, and the thread sleeps until the earliest is due, then runs it with the UA lock held and
 * the scheduler mutex released. The mutex guards the list and flags, and the thread holds it
 * except while sleeping or running a callback. Insert and Stop interrupt the sleep through Wakeup
 * so that a new earliest event or a shutdown is seen at once. Start must be called before any
 * event fires.
 */
using System;
using System.Collections;
using System.Threading;

namespace SIP
{
	public class SchedEvent
	{
		public int id;
		public DateTime when;
		public SchedCallback callback;
		public object arg;
	}

	public class Scheduler
	{
		private Thread thread;
		private int currentId;
		private ArrayList events;
		private bool running;
		private bool interruptOK;
		private Mutex mutex; // Not "Monitor" class because we cross thread contexts.
		
		public UA ua;
		
		public Scheduler()
		{
			interruptOK = false;
			thread = null;
			currentId = 0;
			events = new ArrayList();
			mutex = new Mutex();
		}
		
		// Make sure we aren't interrupted at an inopportune time...
		public bool Lock()
		{
			return mutex.WaitOne();
		}
		
		public void Unlock()
		{
			mutex.ReleaseMutex();
		}
		
		public int NextId()
		{
			int rc;
			Lock();
			rc = currentId++;
			Unlock();
			return rc;
		}
		
		/*
		 * Schedule an event at a particular time...
		 * 
		 * Return the event ID in case we want to cancel it
		 *
		 */
		public int ScheduleEvent(DateTime when, SchedCallback callback, object arg)
		{
			SchedEvent ev = new SchedEvent();
			
			ev.when = when;
			ev.id = NextId();
			ev.callback = callback;
			ev.arg = arg;
			
			Insert(ev);
			
			return ev.id;
		}
		
		public bool Cancel(int schedId)
		{
			Lock();
			for (int i = 0; i < events.Count; i++)
			{
				if (((SchedEvent)events[i]).id == schedId)
				{
					events.Remove(events[i]);
					Unlock();
					return true;
				}
			}
			Unlock();
			Logger.Debug("Schedule event did not exist");
			return false;
		}
		
		/// <summary>
		/// A new event goes before the first strictly later one, so events with equal times run in
		/// the order they were added.
		/// </summary>
		private void Insert(SchedEvent ev)
		{
			Lock();
			for (int i = 0; i < events.Count; i++)
			{
				if (ev.when < ((SchedEvent)events[i]).when)
				{
					events.Insert(i, ev);
					Wakeup();
					Unlock();
					return;
				}
			}
			events.Add(ev);
			Wakeup();
			Unlock();
		}
		
		public void Start(UA ua)
		{
			Lock();
			this.ua = ua;
			running = true;
			if (thread == null)
			{
				thread = new Thread(new ThreadStart(Schedule));
				thread.Name = "Scheduler";
				thread.Start();
			}
			Unlock();
		}
		
		public void Stop()
		{
			Lock();
			if (thread != null)
			{
				running = false;
				Wakeup();
				thread = null;
			}
			Unlock();
		}
		
		public void Wakeup()
		{
			// interruptOK is true only from just before the thread sleeps until it wakes, so an
			// interrupt is not sent while a callback runs. Callers hold the mutex while calling
			// this.
			if (!interruptOK)
			{
				return;
			}
			interruptOK = false;
			thread.Interrupt();
		}
		
		// Main thread entry point
		public void Schedule()
		{	
			Logger.Debug("Starting scheduler");
			Lock();
			Logger.Debug("Scheduler started");
			while (running)
			{
				try
				{
					DateTime now;
					TimeSpan timeout = TimeSpan.Zero;
					SchedEvent ev = null;
					if (events.Count > 0)
					{
						ev = (SchedEvent)events[0];
						now = DateTime.Now;
						if (ev.when > now)
						{
							timeout = ev.when - now;
						}
						else
						{
							// A due event leaves the list before its callback runs, so a later
							// Cancel with its id returns false.
							events.RemoveAt(0);
						}
					}
					
					if (timeout != TimeSpan.Zero)
					{
						interruptOK = true;
						Unlock();
						Thread.Sleep(timeout);
						Lock();
					}
					else if (ev != null)
					{
						// Releasing the scheduler mutex here lets other threads schedule or cancel
						// events while the callback runs.
						Unlock();
						ua.Lock();
						try
						{
							ev.callback.Callback(ev.arg, this);
						}
						catch (Exception e)
						{
							// a failed event must not stop the scheduler nor keep the ua locked
							Logger.Log(LogLevel.ERROR, "Scheduled event failed: " + e);
						}
						ua.Unlock();
						Lock();
					}
					else
					{
						interruptOK = true;
						Unlock();
						Thread.Sleep(Timeout.Infinite);
						Lock();
					}
					interruptOK = false;
				}
				catch (ThreadInterruptedException)
				{
					// The interrupt arrives while the mutex is released, so it is taken again
					// before the loop rechecks running and the list.
					Lock();
				}
			}
			Unlock();
			Logger.Debug("Terminating scheduler");
		}
	}
}
