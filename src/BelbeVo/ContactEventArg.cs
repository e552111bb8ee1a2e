using System;
using BelbeVo.Entities;

namespace BelbeVo
{
	/// <summary>
	/// Carries the contact of a contact-tree event (add, edit, delete).
	/// </summary>
	public class ContactEventArg : EventArgs
	{
		private Contact contact;

		public ContactEventArg(Contact contact)
		{
			this.contact = contact;
		}

		public Contact Contact
		{
			get { return contact; }
		}
	}
}
