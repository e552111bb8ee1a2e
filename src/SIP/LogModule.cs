/*
 * Takes a log message as a single string; no severity level is passed.
 */
namespace SIP
{
	public interface LogModule
	{
		void Log(string msg);
	}
}
