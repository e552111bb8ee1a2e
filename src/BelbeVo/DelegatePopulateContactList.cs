/*
 * Signature for a callback that takes no arguments and returns nothing.
 */
namespace BelbeVo
{
	internal delegate void DelegatePopultateContactList();
}
