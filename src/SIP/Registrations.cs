using System;
using System.Collections;

namespace SIP
{
	/// <summary>
	/// Information about registered addresses
	/// </summary>
	public class Registration
	{
		public string uri;
		public int registrations;
		public int state;
		public DateTime first;
		public DateTime last;
		public DateTime next;
		public int schedId;	// the sched ID, in case we need to cancel it (for exiting)
		private uint cSeq;
		public string callId;
		
		/// <summary>
		/// state starts at -1 and schedId at -1; -1 means no event is scheduled.
		/// </summary>
		public Registration(string uri, string callId, uint cSeq)
		{
			this.uri = uri;
			state = -1;
			registrations = 0;
			schedId = -1;
			this.callId = callId;
			this.cSeq = cSeq;
		}
		
		/// <summary>
		/// Returns the current value and then increments it, under a lock, so no two callers get
		/// the same CSeq.
		/// </summary>
		public uint NextCSeq
		{
			get
			{
				uint rc;
				lock (this)
				{
					rc = cSeq++;
				}
				return rc;
			}
		}
		
		public uint CSeq
		{
			get
			{
				return cSeq;
			}
		}
	}

	/// <summary>
	/// Callback for reregistering at expiration
	/// </summary>
	public class ReRegister : SchedCallback
	{
		public void Callback(object obj, Scheduler scheduler)
		{
			Registration reg = (Registration)obj;
			// Checks the registration by reference, so a registration removed after this event was
			// scheduled is not renewed.
			if (scheduler.ua.regs.Find(reg) == null)
			{
				Logger.Debug("Registration went away "+reg.state);
				return;
			}
			
			if (scheduler.ua.uac.Register(reg, scheduler.ua.config.regTimeout) < 0)
			{
				Logger.Log(LogLevel.NOTICE, "Registration failed");
				// If fails, try again in 10 seconds
				scheduler.ua.uiCallback.RegisterCompleted(reg.uri, null);
				// Sets the count back to 0 and retries in 10 seconds. The new schedId replaces the
				// old one so that shutdown can cancel it.
				reg.registrations = 0;	// treat as though we have never registered
				reg.schedId = scheduler.ScheduleEvent(DateTime.Now.AddSeconds(10), new ReRegister(), reg);
			}
		}
	}

	/// <summary>
	/// Registrations information. This is not thread-safe because it is expected that
	/// the UI calls will be performed within the correct thread.
	/// </summary>
	public class Registrations
	{
		private ArrayList regs;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public Registrations()
		{
			regs = new ArrayList();
		}

		public void Dump()
		{
		}

		/// <summary>
		/// Add a registration
		/// </summary>
		/// <param name="uri"></param>
		public Registration Add(string uri, string callId, uint cSeq)
		{
			foreach (Registration reg in regs)
			{
				if (reg.uri.Equals(uri))
				{
					return reg;
				}
			}
			
			Registration r = new Registration(uri, callId, cSeq);
			regs.Add(r);
			return r;
		}

		public Registration Find(string uri)
		{
			Logger.Debug("Searching for '"+uri+"'");
			foreach (Registration reg in regs)
			{
				if (reg.uri.Equals(uri))
				{
					return reg;
				}
			}
			return null;
		}
		
		public Registration Find(Registration reg)
		{
			foreach (Registration reg2 in regs)
			{
				if (reg2 == reg)
				{
					return reg2;
				}
			}
			return null;
		}

		public void Remove(Registration reg)
		{
			regs.Remove(reg);
		}
		
		public int Count
		{
			get
			{
				return regs.Count;
			}
		}
		
		public ArrayList All
		{
			get
			{
				return regs;
			}
		}
	}
}
