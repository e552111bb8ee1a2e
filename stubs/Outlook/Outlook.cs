// Stand-in for Microsoft Outlook and its interop assembly (Microsoft.Office.Interop.Outlook): only the
// names ContactList uses. The contacts folder is read from the plain file named by the environment
// variable OUTLOOK_CONTACTS, one contact a line, tab-separated: full name, home phone, business phone,
// mobile phone, IM address. Without that file Outlook is taken as not installed.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders
	{
		olFolderContacts = 10
	}

	/// <summary>
	/// Outlook itself. Creating it fails as COM does when Outlook is not registered.
	/// </summary>
	public class Application
	{
		private string file;

		public Application()
		{
			file = Environment.GetEnvironmentVariable("OUTLOOK_CONTACTS");
			if (file == null || !File.Exists(file))
				throw new COMException("Retrieving the COM class factory for component with CLSID {0006F03A-0000-0000-C000-000000000046} failed: Class not registered", unchecked((int)0x80040154));
		}

		public NameSpace GetNamespace(string type)
		{
			return new NameSpace(file);
		}
	}

	public class NameSpace
	{
		private string file;

		internal NameSpace(string file)
		{
			this.file = file;
		}

		public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
		{
			return new MAPIFolder(file);
		}
	}

	public class MAPIFolder
	{
		private Items items = new Items();

		internal MAPIFolder(string file)
		{
			// Every item was last modified no later than the file that holds it.
			DateTime modified = File.GetLastWriteTime(file);
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim().Length == 0) continue;
				string[] f = (line + "\t\t\t\t").Split('\t');
				ContactItem c = new ContactItem();
				c.FullName = f[0];
				c.HomeTelephoneNumber = f[1];
				c.BusinessTelephoneNumber = f[2];
				c.MobileTelephoneNumber = f[3];
				c.IMAddress = f[4];
				c.LastModificationTime = modified;
				items.list.Add(c);
			}
		}

		public Items Items
		{
			get { return items; }
		}
	}

	public class Items : IEnumerable
	{
		internal ArrayList list = new ArrayList();

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class ContactItem
	{
		public string FullName;
		public string HomeTelephoneNumber;
		public string BusinessTelephoneNumber;
		public string MobileTelephoneNumber;
		public string IMAddress;
		public DateTime LastModificationTime;
	}
}
