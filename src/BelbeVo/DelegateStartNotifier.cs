/*
 * Callback signature that carries a single string named content and returns nothing.
 */
namespace BelbeVo
{
	internal delegate void DelegateStartNotifier(string content);
}
