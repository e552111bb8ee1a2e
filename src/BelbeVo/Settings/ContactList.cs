using System;
using System.Collections;
using BelbeVo.Entities;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BelbeVo.Settings
{
	/// <summary>
	/// The account's contacts: those the calling service keeps and, where Outlook is there, the
	/// Outlook ones. One instance is shared by all windows.
	/// </summary>
	public class ContactList
	{
		private static ContactList instance = null;

		private ArrayList contacts = new ArrayList();
		private ArrayList valberelContacts = new ArrayList();
		private ArrayList outlookContacts = new ArrayList();
		private WebServiceHandler webService;

		public event EventHandler ContactsUpdated;

		private ContactList()
		{
			webService = WebServiceHandler.GetInstance();
		}

		public static ContactList getInstance()
		{
			if (instance == null) instance = new ContactList();
			return instance;
		}

		/// <summary>
		/// The service's contacts followed by the Outlook ones.
		/// </summary>
		public ArrayList Contacts
		{
			get { return contacts; }
		}

		public ArrayList ValberelContacts
		{
			get { return valberelContacts; }
		}

		public void refreshVALBERELContacts()
		{
			valberelContacts = webService.getAccountContacts(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password);
			join();
		}

		public void addContact(Contact contact)
		{
			webService.addWelvotecContact(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password, contact);
			refreshVALBERELContacts();
		}

		public void updateContact(Contact contact)
		{
			webService.updateWelvotecContact(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password, contact);
			refreshVALBERELContacts();
		}

		public void deleteContact(Contact contact)
		{
			webService.deleteWelvotecContact(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password, contact);
			refreshVALBERELContacts();
		}

		/// <summary>
		/// The contact shown at that index of the contact tree, or null.
		/// </summary>
		public Contact getContactByVisualID(int visualID)
		{
			foreach (Contact contact in contacts)
			{
				if (contact.VisualIndex == visualID) return contact;
			}
			return null;
		}

		/// <summary>
		/// The name of the contact with that landline, mobile or IP number, else an empty string.
		/// </summary>
		public string getNameByNumber(string number)
		{
			foreach (Contact contact in contacts)
			{
				if (contact.Landline == number || contact.Mobile == number || contact.IPNumber == number)
					return contact.Name;
			}
			return String.Empty;
		}

		public bool outlookInstalled()
		{
			try
			{
				new Outlook.Application();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the contacts of Outlook's default contacts folder; none where Outlook is missing.
		/// </summary>
		public void refreshOutlookContacts()
		{
			outlookContacts = new ArrayList();
			if (outlookInstalled())
			{
				Outlook.NameSpace mapi = new Outlook.Application().GetNamespace("MAPI");
				Outlook.MAPIFolder folder = mapi.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts);
				foreach (object item in folder.Items)
				{
					// The folder can also hold distribution lists.
					Outlook.ContactItem c = item as Outlook.ContactItem;
					if (c == null) continue;
					string landline = c.HomeTelephoneNumber;
					if (landline == null || landline == String.Empty) landline = c.BusinessTelephoneNumber;
					outlookContacts.Add(new Contact(c.FullName, landline, c.MobileTelephoneNumber, c.IMAddress, -1, true, c.LastModificationTime));
				}
			}
			join();
		}

		/// <summary>
		/// Copies the Outlook contacts to the service's list: one the service lacks (by name) is added,
		/// one changed in Outlook since the service's copy updates it.
		/// </summary>
		public void syncronize()
		{
			refreshOutlookContacts();
			foreach (Contact o in outlookContacts)
			{
				Contact v = null;
				foreach (Contact c in valberelContacts)
				{
					if (c.Name == o.Name) v = c;
				}
				if (v == null)
				{
					webService.addWelvotecContact(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password,
						new Contact(o.Name, o.Landline, o.Mobile, o.IPNumber, -1, false, o.LastModified));
				}
				else if (o.LastModified > v.LastModified)
				{
					v.Landline = o.Landline;
					v.Mobile = o.Mobile;
					v.IPNumber = o.IPNumber;
					v.LastModified = o.LastModified;
					webService.updateWelvotecContact(WelvotecRegistrySetting.Pin, WelvotecRegistrySetting.Password, v);
				}
			}
			refreshVALBERELContacts();
		}

		private void join()
		{
			contacts = new ArrayList(valberelContacts);
			contacts.AddRange(outlookContacts);
			if (ContactsUpdated != null) ContactsUpdated(this, EventArgs.Empty);
		}
	}
}
