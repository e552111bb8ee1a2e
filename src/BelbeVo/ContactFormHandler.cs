/*
 * Event signature that passes a sender object and a ContactFormEventArg.
 */
namespace BelbeVo
{
	internal delegate void ContactFormHandler(object sender, ContactFormEventArg arg);
}
