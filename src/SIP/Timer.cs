/*
 * Timers that give the next fire time relative to now and whether to stop. The two exponential
 * timers double their interval on each read of Next, while SingleTimer holds one fixed instant.
 */
using System;

namespace SIP {

    public abstract class Timer {
	public static int T1 = 500;
	public static int T2 = 4000;
	public static int T4 = 5000;
	public abstract DateTime Next { get; }
	public abstract bool Expired { get; }
    }

    
    public class ExpNonExpireTimer : Timer {
	public int current;
	public int roof;
	
        public ExpNonExpireTimer(int start, int roof) {
	    this.current = start;
	    this.roof = roof;
	}

	public override bool Expired {
	    get {
		return false;
	    }
	}

	/// <summary>
	/// Reading Next changes state: with start 500 and roof 4000, successive reads give delays of
	/// 500, 1000, 2000, 4000, 4000.
	/// </summary>
	public override DateTime Next {
	    get {
		DateTime next = DateTime.Now.AddMilliseconds(current);
		if (current < roof) {
		    current = Math.Min(current * 2, roof);
		}
		else {
		    current = roof;
		}
		return next;
	    }
	}
    }
  
    public class ExpExpireTimer : Timer {
	public int current;
	public int expire;

	public ExpExpireTimer(int start, int expire) {
	    this.current = start;
	    this.expire = expire;
	}

	/// <summary>
	/// With start 500 and expire 32000, current reaches 32000 after six reads and Expired becomes
	/// true, so expiry depends on reads of Next, not on elapsed time.
	/// </summary>
	public override DateTime Next {
	    get {
		DateTime next = DateTime.Now.AddMilliseconds(current);
		current *= 2;
		return next;
	    }
	}

	public override bool Expired {
	    get {
		return (current >= expire);
	    }
	}
    }


    public class SingleTimer : Timer {
	public DateTime when;
	
	public SingleTimer(int ms) {
	    when = DateTime.Now.AddMilliseconds(ms);
	}

	public override DateTime Next {
	    get {
		return when;
	    }
	}
	
	public override bool Expired {
	    get {
		return DateTime.Now >= when;
	    }
	}
    }
}
