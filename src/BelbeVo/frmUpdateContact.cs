using System;
using BelbeVo.Entities;

namespace BelbeVo
{
	/// <summary>
	/// Dialog that edits a contact: the fields of frmNewContact, filled from it. OK writes them back
	/// and raises updateContact.
	/// </summary>
	public class frmUpdateContact : frmNewContact
	{
		private Contact contact;

		internal event UpdateContactHandler updateContact;

		public frmUpdateContact(Contact contact) : base(contact)
		{
			this.contact = contact;
			this.Name = "frmUpdateContact";
			this.Text = "Edit contact";
		}

		protected override void save()
		{
			contact.Name = nameTextBox.Text.Trim();
			contact.Landline = landlineTextBox.Text;
			contact.Mobile = mobileTextBox.Text;
			contact.IPNumber = ipTextBox.Text;
			contact.LastModified = DateTime.Now;
			if (updateContact != null)
				updateContact(contact);
		}
	}
}
