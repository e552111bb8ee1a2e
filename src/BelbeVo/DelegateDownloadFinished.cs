/*
 * Callback signature for a finished download that carries the file path.
 */
namespace BelbeVo
{
	internal delegate void DelegateDownloadFinished(string filePath);
}
