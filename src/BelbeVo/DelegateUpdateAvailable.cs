/*
 * Callback signature that reports whether an update is available, along with the ServerManifest.
 */
namespace BelbeVo
{
	internal delegate void DelegateUpdateAvailable(bool available, BelbeVo.Settings.ServerManifest serverManifest);
}
