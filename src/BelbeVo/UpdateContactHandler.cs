/*
 * Callback signature that receives one Contact entity, the same shape as AddContactHandler.
 */
namespace BelbeVo
{
	internal delegate void UpdateContactHandler(BelbeVo.Entities.Contact contact);
}
