/*
 * Callback signature that receives one Contact entity and returns nothing.
 */
namespace BelbeVo
{
	internal delegate void AddContactHandler(BelbeVo.Entities.Contact contact);
}
