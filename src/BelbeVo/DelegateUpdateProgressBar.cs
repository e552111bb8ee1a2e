/*
 * Callback signature that passes a count of bytes read and a stream length, both as ints.
 */
namespace BelbeVo
{
	internal delegate void DelegateUpdateProgressBar(int bytesRead, int streamLength);
}
