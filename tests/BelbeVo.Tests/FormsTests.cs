using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Entities;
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
			using (TaskbarNotifier notifier = new TaskbarNotifier())
			{
				int contentClicks = 0;
				notifier.ContentClick += delegate { contentClicks++; };
				notifier.Show("EltaRex", "Incoming call from: Alice", 300);
				Assert.True(notifier.Visible);
				Control content = notifier.Controls["contentLabel"];
				Assert.Equal("Incoming call from: Alice", content.Text);

				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(content, new object[] { EventArgs.Empty });
				Assert.Equal(1, contentClicks);

				DateTime end = DateTime.Now.AddSeconds(10);
				while (notifier.Visible && DateTime.Now < end)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
				Assert.False(notifier.Visible);
			}
		}
	}
}
