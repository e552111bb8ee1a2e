/*
 * Event signature that passes a sender object and a ContactEventArg.
 */
namespace BelbeVo.Skin
{
	internal delegate void ContactHandler(object sender, ContactEventArg arg);
}
