using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using BelbeVo.Settings;
using BelbeVo.Skin;
using Welvotec;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// The contacts window against the calling-service stand-in, driven through its own handlers.
	/// </summary>
	public class ContactsTests : IDisposable
	{
		/// <summary>
		/// The port must match the proxy set in the constructor; Dispose stops the listener so the
		/// next test's server can take the same port.
		/// </summary>
		private WelvotecServer server = new WelvotecServer(18120);
		private string outlookFile = Path.GetFullPath("outlook-contacts.txt");

		public ContactsTests()
		{
			server.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18120");
			WelvotecRegistrySetting.Pin = "1234";
			WelvotecRegistrySetting.Password = "secret";
			RegistrySetting.UseOutlook = false;
			// Fields are full name, home, business, mobile and IM address: Olga has a home and a
			// mobile number, and Per has a business number and an IM address.
			File.WriteAllText(outlookFile, "Olga Olsson\t+4631112233\t\t+46731112233\t\nPer Persson\t\t+4640445566\t\tper@outlook.example\n");
			Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", null);
			ContactList.getInstance().refreshOutlookContacts();
			ContactList.getInstance().refreshVALBERELContacts();
		}

		public void Dispose()
		{
			server.Stop();
		}

		private frmContactList open(out ContactTree tree)
		{
			frmContactList form = new frmContactList();
			form.Show();
			Application.DoEvents();
			tree = (ContactTree)find(form, typeof(ContactTree));
			return form;
		}

		/// <summary>
		/// A string key is matched against Name and a Type key against the runtime type; only
		/// direct children are searched, and null is returned on no match.
		/// </summary>
		private static Control find(Control parent, object key)
		{
			foreach (Control c in parent.Controls)
				if (c.Name.Equals(key) || c.GetType().Equals(key)) return c;
			return null;
		}

		private static TreeNode node(ContactTree tree, string text)
		{
			foreach (TreeNode n in tree.Nodes)
				if (n.Text == text) return n;
			return null;
		}

		private static StoredContact held(WelvotecServer server, string name)
		{
			foreach (StoredContact c in ((Account)server.Accounts["1234"]).Contacts)
				if (c.Name == name) return c;
			return null;
		}

		/// <summary>
		/// Clicks the window's button; answer runs on the modal dialog it opens (a contact dialog or a
		/// message box) and gives the message box text, if any.
		/// </summary>
		private static string click(frmContactList form, string button, MethodInvoker answer)
		{
			string message = null;
			// A Windows Forms timer ticks on the UI thread, so it still fires while PerformClick
			// is blocked in the modal dialog's message loop.
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					// The timer stops at the first modal form, so each click answers once. A form
					// with the private field msgbox_text is treated as a message box: its text is
					// kept and it is closed. Any other dialog goes to answer, which then must not
					// be null.
					if (!dialog.Modal) continue;
					timer.Stop();
					FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if (text != null)
					{
						message = (string)text.GetValue(dialog);
						dialog.Close();
					}
					else
						answer(dialog);
					return;
				}
			};
			timer.Start();
			((System.Windows.Forms.Button)find(form, button)).PerformClick();
			timer.Stop();
			Application.DoEvents();
			return message;
		}

		/// <summary>
		/// Takes the dialog as its argument and hides the Windows Forms MethodInvoker of the same
		/// name, which takes none.
		/// </summary>
		private delegate void MethodInvoker(Form dialog);

		private static void fill(Form dialog, string name, string mobile)
		{
			find(dialog, "nameTextBox").Text = name;
			find(dialog, "mobileTextBox").Text = mobile;
			((System.Windows.Forms.Button)find(dialog, "okButton")).PerformClick();
		}

		[Fact]
		public void WindowListsAddsEditsAndDeletesTheServiceContacts()
		{
			ContactTree tree;
			frmContactList form = open(out tree);
			Assert.Equal(2, tree.Nodes.Count);
			Assert.Equal(3, node(tree, "Alice Andersson").Nodes.Count);
			Assert.Single(node(tree, "Bob Berg").Nodes);

			click(form, "addButton", delegate(Form d) { fill(d, "Carl Carlsson", "+46705550000"); });
			Assert.NotNull(node(tree, "Carl Carlsson"));
			// The mobile number typed in the dialog is stored as Number2 on the server.
			Assert.Equal("+46705550000", held(server, "Carl Carlsson").Number2);

			tree.SelectedNode = node(tree, "Carl Carlsson");
			click(form, "editButton", delegate(Form d) { fill(d, "Carl Carlsson", "+46706660000"); });
			Assert.Equal("+46706660000", held(server, "Carl Carlsson").Number2);
			Assert.Equal("+46706660000", node(tree, "Carl Carlsson").Nodes[0].Text);

			tree.SelectedNode = node(tree, "Carl Carlsson");
			click(form, "deleteButton", null);
			Assert.Null(held(server, "Carl Carlsson"));
			Assert.Null(node(tree, "Carl Carlsson"));
			form.Hide();
		}

		[Fact]
		public void CallingANumberFromTheTreeSpeedDialsIt()
		{
			ContactTree tree;
			frmContactList form = open(out tree);
			ContactFormEventArg called = null;
			form.SelectedNumber += delegate(object sender, ContactFormEventArg arg) { called = arg; };
			// Enter on a contact's name dials nothing
			tree.SelectedNode = node(tree, "Alice Andersson");
			// The private KeyPress handler is invoked by reflection with Enter (13); on a name
			// node no SelectedNumber event may fire.
			typeof(ContactTree).GetMethod("ContactTree_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tree, new object[] { tree, new KeyPressEventArgs((char)13) });
			Assert.Null(called);
			tree.SelectedNode = node(tree, "Alice Andersson").Nodes[1];
			typeof(ContactTree).GetMethod("ContactTree_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(tree, new object[] { tree, new KeyPressEventArgs((char)13) });
			Assert.Equal("+46709876543", called.Number);
			Assert.True(called.SpeedDial);
			form.Hide();
		}

		[Fact]
		public void NameIsFoundByAnyOfTheNumbers()
		{
			ContactList list = ContactList.getInstance();
			Assert.Equal("Alice Andersson", list.getNameByNumber("+4687654321"));
			Assert.Equal("Alice Andersson", list.getNameByNumber("+46709876543"));
			Assert.Equal("Alice Andersson", list.getNameByNumber("alice@welvotec.example"));
			Assert.Equal("", list.getNameByNumber("+4600000000"));
		}

		[Fact]
		public void OutlookContactsShowWhenConnectedAndCopyToTheService()
		{
			ContactTree tree;
			frmContactList form = open(out tree);
			Assert.False(find(form, "outlookCheckBox").Enabled);
			form.Hide();

			Environment.SetEnvironmentVariable("OUTLOOK_CONTACTS", outlookFile);
			form = open(out tree);
			CheckBox outlook = (CheckBox)find(form, "outlookCheckBox");
			Assert.True(outlook.Enabled);
			outlook.Checked = true;
			Assert.Equal(4, tree.Nodes.Count);
			Assert.Equal("+4640445566", node(tree, "Per Persson").Nodes[0].Text);

			tree.SelectedNode = node(tree, "Olga Olsson");
			// Outlook contacts cannot be edited or deleted here; each button shows a message box
			// with the asserted text instead.
			Assert.Equal("This contact is imported from Outlook, please use Outlook to edit it", click(form, "editButton", null));
			Assert.Equal("This contact is imported from Outlook, please use Outlook to delete it", click(form, "deleteButton", null));

			outlook.Checked = false;
			Assert.Equal(2, tree.Nodes.Count);

			outlook.Checked = true;
			click(form, "importOutlookButton", null);
			// The import copies Outlook's mobile number to Number2 and the IM address to Number3.
			Assert.Equal("+46731112233", held(server, "Olga Olsson").Number2);
			Assert.Equal("per@outlook.example", held(server, "Per Persson").Number3);
			// A contact changed in Outlook since it was copied updates the copy, and none is added twice.
			File.WriteAllText(outlookFile, "Olga Olsson\t+4631112233\t\t+46739990000\t\n");
			File.SetLastWriteTime(outlookFile, DateTime.Now.AddMinutes(1));
			click(form, "importOutlookButton", null);
			Assert.Equal("+46739990000", held(server, "Olga Olsson").Number2);
			// Still four: Alice, Bob, the updated Olga, and Per, who stays on the server though
			// gone from the file.
			Assert.Equal(4, ((Account)server.Accounts["1234"]).Contacts.Count);
			form.Hide();
		}
	}
}
