/*
 * Event signature for SIP state changes that passes a sender and a SIPStateChangeEventArg.
 */
namespace BelbeVo
{
	internal delegate void SIPStateChangeHandler(object sender, SIPStateChangeEventArg arg);
}
