/*
 * Callback that receives an argument object together with a Scheduler instance it can use.
 */
namespace SIP
{
	public interface SchedCallback
	{
		void Callback(object arg, Scheduler scheduler);
	}
}
