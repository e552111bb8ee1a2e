/*
 * Callback signature for a failed download that carries one message string.
 */
namespace BelbeVo
{
	internal delegate void DelegateDownloadFailed(string message);
}
