/*
 * Exercises the web service handler, the account singleton and the update manifest reader against
 * a local HTTP server. The server is reached by setting the process-wide default proxy, so the
 * program's fixed URLs go there. Each test gets a server started in the constructor and stopped in
 * Dispose, while the handler is one shared instance. Failure paths point the proxy at port 18119,
 * which no server here opens, and check the returned status strings.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using BelbeVo.Entities;
using BelbeVo.Settings;
using Welvotec;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// WebServiceHandler, AccountInfo and ServerManifest against the Welvotec stand-in, reached
	/// through the proxy setting as the program's fixed URLs are.
	/// </summary>
	public class WebServiceTests : IDisposable
	{
		private WelvotecServer server = new WelvotecServer(18100);
		private WebServiceHandler ws = WebServiceHandler.GetInstance();

		public WebServiceTests()
		{
			server.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18100");
			WelvotecRegistrySetting.Pin = "1234";
			WelvotecRegistrySetting.Password = "secret";
		}

		public void Dispose()
		{
			server.Stop();
		}

		[Fact]
		public void Login()
		{
			string status = null;
			// Success leaves status empty; a rejection and a failed connection each set their own
			// message and return false.
			Assert.True(ws.Login("1234", "secret", ref status));
			Assert.Equal("", status);
			Assert.False(ws.Login("1234", "wrong", ref status));
			Assert.Equal("Wrong pin or password", status);
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18119");
			Assert.False(ws.Login("1234", "secret", ref status));
			Assert.Equal("Connect error, check your network.", status);
		}

		[Fact]
		public void InitializeCallSendsNumberAndCallMode()
		{
			string status = "";
			// The number is trimmed, lowercased and given a sip: prefix, and a non-empty call mode
			// is appended to the pin, as Dials[0] shows. A + number passes unchanged with the bare
			// pin.
			ws.InitializeCall("Alice@Host\r\n", "H", ref status);
			ws.InitializeCall("+4412345", "", ref status);
			Assert.Equal("", status);
			Assert.Equal("1234H sip:alice@host", ((Dial)server.Dials[0]).Pin + " " + ((Dial)server.Dials[0]).Number);
			Assert.Equal("1234 +4412345", ((Dial)server.Dials[1]).Pin + " " + ((Dial)server.Dials[1]).Number);
			// An invalid number sets status and sends nothing, so the count stays 2.
			ws.InitializeCall("abc", "M", ref status);
			Assert.Equal("Invalid number, please try again.", status);
			Assert.Equal(2, server.Dials.Count);
		}

		[Fact]
		public void Contacts()
		{
			Contact carl = new Contact("Carl", "+4611", "+4622", "", -1, false, DateTime.Now);
			// Adding returns the server id and writes it into the contact, which is how the stored
			// copy is found below.
			int id = ws.addWelvotecContact("1234", "secret", carl);
			Assert.True(id > 0);
			Assert.Equal(id, carl.ServerID);
			carl.Landline = "+4633";
			ws.updateWelvotecContact("1234", "secret", carl);
			Contact stored = null;
			foreach (Contact c in ws.getAccountContacts("1234", "secret"))
				if (c.ServerID == id) stored = c;
			Assert.Equal("Carl +4633 +4622", stored.Name + " " + stored.Landline + " " + stored.Mobile);
			ws.deleteWelvotecContact("1234", "secret", carl);
			ArrayList left = ws.getAccountContacts("1234", "secret");
			// Two contacts are expected once Carl is gone, and bad credentials give an empty list,
			// not an exception.
			Assert.Equal(2, left.Count);
			Assert.Empty(ws.getAccountContacts("1234", "wrong"));
		}

		[Fact]
		public void BalanceAndExchangeRate()
		{
			ManualResetEvent done = new ManualResetEvent(false);
			int credits = -1;
			ws.AsyncGetBalance("1234", "secret", "", delegate(IAsyncResult ar)
			{
				// MainForm.BalanceCallback ends the call on the proxy passed as its state.
				credits = (int)ar.AsyncState.GetType().GetMethod("EndgetCredits").Invoke(ar.AsyncState, new object[] { ar });
				done.Set();
			});
			Assert.True(done.WaitOne(20000));
			Assert.Equal(2550, credits);
			Assert.Equal(0.15, ws.GetExchangeRate("1234", "secret", "USD"));
			// An unknown currency gives -1 instead of a rate.
			Assert.Equal(-1, ws.GetExchangeRate("1234", "secret", "XYZ"));
		}

		[Fact]
		public void AccountInfoReadsSavesAndChangesPassword()
		{
			AccountInfo info = AccountInfo.GetInstance();
			Assert.Equal("Test User", info.DisplayName);
			Assert.Equal("4600100@welvotec.example", info.RegisterAddress);
			info.Landline = "+4685550000";
			info.saveInfo();
			// The save is checked by reading the landline back through a separate service call.
			Assert.Equal("+4685550000", ws.GetAccountInfo("1234", "secret").landline);
			// A wrong current password must throw; the login with the new one shows the change
			// took effect.
			Assert.ThrowsAny<Exception>(delegate { info.updatePassword("wrong", "newsecret"); });
			info.updatePassword("secret", "newsecret");
			string status = null;
			Assert.True(ws.Login("1234", "newsecret", ref status));
		}

		[Fact]
		public void SendSMS()
		{
			SMS sms = new SMS();
			sms.Reciever = "+46701112233";
			sms.Body = "Hello";
			sms.ReplyTo = "+46701234567";
			string status = "";
			Assert.True(ws.SendSMS("1234", "secret", sms, ref status));
			SentSMS sent = (SentSMS)server.Messages[0];
			Assert.Equal("+46701112233 Hello +46701234567", sent.Receiver + " " + sent.Body + " " + sent.ReplyTo);
			sms.Reciever = "";
			// An empty receiver fails with a status message and sends nothing, so one message
			// stays recorded.
			Assert.False(ws.SendSMS("1234", "secret", sms, ref status));
			Assert.Equal("Invalid number format.", status);
			Assert.Single(server.Messages);
		}

		[Fact]
		public void ServerManifestReadsTheUpdateServer()
		{
			ServerManifest manifest = new ServerManifest();
			manifest.Load("http://update.softphone.example/client/UpdateVersion.xml");
			Assert.Equal("1.0.1.0", manifest.AvailableVersion);
			Assert.Equal("http://update.example/softphone/BelbeVoSetup.zip", manifest.ApplicationUrl);
			// With the proxy unreachable, Load leaves both fields empty instead of throwing.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18119");
			manifest.Load("http://update.example/softphone/UpdateVersion.xml");
			Assert.Equal("", manifest.AvailableVersion);
			Assert.Equal("", manifest.ApplicationUrl);
		}
	}
}
