/*
 * Builds three dialogs on their own and checks them through controls looked up by name in each
 * form's Controls collection: the missed-call list filled from an ArrayList, the taskbar popup
 * with its timed hiding and content click, and the SMS form posting through the default web proxy
 * to a local server on port 18140. A renamed control makes its lookup return null, so the test
 * fails with a null reference rather than a failed assertion.
 */
using System;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Entities;
using BelbeVo.Forms.Messaging;
using BelbeVo.Settings;
using Welvotec;
using Xunit;

namespace BelbeVo.Tests
{
	public class FormsTests
	{
		[Fact]
		public void MissedCallsListsNameAddressAndTime()
		{
			ArrayList calls = new ArrayList();
			calls.Add(new MissedSIPCall("Alice", "sip:alice@127.0.0.1"));
			calls.Add(new MissedSIPCall("Bob", "sip:bob@127.0.0.1"));
			// The form gets the list when it is built. Row i must match calls[i], with the name,
			// the address and the time's default ToString text as its three columns.
			using (frmMissedCalls form = new frmMissedCalls(calls))
			{
				ListView list = (ListView)form.Controls["callList"];
				Assert.Equal(2, list.Items.Count);
				for (int i = 0; i < calls.Count; i++)
				{
					MissedSIPCall call = (MissedSIPCall)calls[i];
					ListViewItem row = list.Items[i];
					Assert.Equal(call.DisplayName, row.SubItems[0].Text);
					Assert.Equal(call.Address, row.SubItems[1].Text);
					Assert.Equal(call.When.ToString(), row.SubItems[2].Text);
				}
			}
		}

		[Fact]
		public void NotifierShowsTextHidesByItselfAndRaisesContentClick()
		{
			using (Form main = new Form())
			using (TaskbarNotifier notifier = new TaskbarNotifier())
			{
				TextBox keys = new TextBox();
				main.Controls.Add(keys);
				main.Show();
				keys.Focus();
				int contentClicks = 0;
				notifier.ContentClick += delegate { contentClicks++; };
				notifier.Show("EltaRex", "Incoming call from: Alice", 300);
				Assert.True(notifier.Visible);
				// The popup leaves the keyboard with the window that had it.
				Assert.True(keys.Focused);
				Control content = notifier.Controls["contentLabel"];
				Assert.Equal("Incoming call from: Alice", content.Text);

				// OnClick is protected, so reflection raises the label's Click the way a real
				// click would. The handler must then have counted exactly once.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(content, new object[] { EventArgs.Empty });
				Assert.Equal(1, contentClicks);

				// DoEvents lets the popup's timer ticks run on this thread. With 300 passed to
				// Show, the popup has to hide within the 10 s the loop pumps for, so the test
				// neither fails at once nor hangs.
				DateTime end = DateTime.Now.AddSeconds(10);
				while (notifier.Visible && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				Assert.False(notifier.Visible);
			}
		}

		[Fact]
		public void SendSMSReachesTheServiceAndShowsItsFault()
		{
			WelvotecServer server = new WelvotecServer(18140);
			server.Start();
			// The default proxy sends the form's web requests to the local server whatever host
			// they name. It stays set for the rest of the process.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18140");
			// The form takes the pin and password from these stored settings, and the pin comes
			// back first in the recorded message.
			WelvotecRegistrySetting.Pin = "1234";
			WelvotecRegistrySetting.Password = "secret";
			try
			{
				using (frmSendSMS form = new frmSendSMS())
				{
					form.Show();
					form.Controls["receiverTextBox"].Text = "+46701112233";
					form.Controls["bodyTextBox"].Text = "Hello";
					form.Controls["replyToTextBox"].Text = "+46701234567";
					((Button)form.Controls["sendButton"]).PerformClick();
					// PerformClick sends synchronously, so the message is already recorded when
					// the click returns.
					SentSMS sent = (SentSMS)server.Messages[0];
					Assert.Equal("1234 +46701112233 Hello +46701234567", sent.Pin + " " + sent.Receiver + " " + sent.Body + " " + sent.ReplyTo);
					Assert.Equal("Message sent.", form.Controls["status"].Text);

					// An empty receiver fails the form's number check before any request is made,
					// so the server still holds only the first message.
					form.Controls["receiverTextBox"].Text = "";
					((Button)form.Controls["sendButton"]).PerformClick();
					Assert.Equal("Invalid number format.", form.Controls["status"].Text);
					Assert.Single(server.Messages);
				}
			}
			finally
			{
				// Stopping in finally frees port 18140 even when an assertion fails.
				server.Stop();
			}
		}
	}
}
