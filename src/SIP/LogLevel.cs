/*
 * Ranks log severity from DEBUG, value 0, up to CRITICAL, value 4.
 */
namespace SIP
{
	public enum LogLevel
	{
		DEBUG,
		INFO,
		NOTICE,
		ERROR,
		CRITICAL
	}
}
