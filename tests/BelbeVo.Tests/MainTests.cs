/*
 * Each test starts the application through Program.Start with command-line arguments. Before that,
 * the constructor has written known registry settings, started a local server behind the default
 * web proxy and pointed PATH at an empty folder. Steps run synchronously on the test thread: skin
 * buttons get mouse events plus PerformClick, keys go through OnKeyPress, and pump or until run
 * the message loop so timers and marshalled callbacks land before each assertion. Private state is
 * read by reflection through field, so those checks depend on field names. A timer closes each
 * message box and keeps its text in boxes, and Dispose closes the windows, stops the server and
 * restores PATH.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelbeVo.Settings;
using BelbeVo.Skin;
using Microsoft.Win32;
using RTP;
using SIP;
using Welvotec;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// The main window's jobs, started as Program starts it, against the calling-service stand-in
	/// and a SIP peer on the loopback address; driven through the skin's buttons and the windows' controls.
	/// </summary>
	public class MainTests : IDisposable
	{
		/// <summary>
		/// This is the Peer's fixed port, and only one Peer can bind it at a time. That is why each
		/// test that builds one stops its UA in finally.
		/// </summary>
		const int PeerPort = 15390;
		// Ports of its own for each test's softphone and stand-in: a stopping UA may hold its port
		// a while, and requests still open when a stand-in stops spoil the next one on that port.
		// TransportUDP takes even SIP ports only.
		static int tests = 0;
		/// <summary>
		/// tests is shared by all instances and goes up once per test instance. This gives webPort
		/// a value in 18160..18179 and sipPort an even value in 15300..15378. For example, when
		/// tests is 2, webPort is 18162 and sipPort is 15300 + 2 % 40 * 2 = 15304. Web ports repeat
		/// after 20 tests and SIP ports after 40.
		/// </summary>
		int webPort = 18160 + tests % 20;
		int sipPort = 15300 + tests++ % 40 * 2;
		WelvotecServer server;
		MainForm form;
		ArrayList boxes = new ArrayList();	// texts of the message boxes shown (each closed at once)
		/// <summary>
		/// A Windows Forms timer ticks on this thread only while messages are pumped. That happens
		/// during pump and until, and inside the modal loop of a shown message box, which is how a
		/// box gets closed and its Show call returns.
		/// </summary>
		System.Windows.Forms.Timer boxCloser = new System.Windows.Forms.Timer();
		/// <summary>
		/// This is PATH as it was before the constructor changed it; Dispose puts it back.
		/// </summary>
		string path = Environment.GetEnvironmentVariable("PATH");

		public MainTests()
		{
			// Starting the server also points the default proxy at it, before any form can send a
			// request.
			startServer(webPort, new WelvotecServer(webPort));
			// These stored settings last between tests, so each is reset here to what the tests
			// assume: home callback mode, USD rate, no auto update, no SIP authentication and the
			// default sound devices.
			RegistrySetting.SipPort = sipPort.ToString();
			RegistrySetting.RtpPortLow = "23000";
			RegistrySetting.RtpPortHigh = "23019";
			RegistrySetting.AutoUpdate = false;
			RegistrySetting.UseSipAuth = false;
			RegistrySetting.DisableSIP = false;
			RegistrySetting.Skin = "BLUE";
			RegistrySetting.OutputDev = "";
			RegistrySetting.InputDev = "";
			RegistrySetting.EchoCanceling = false;
			WelvotecRegistrySetting.CallbackState = "usehome";
			WelvotecRegistrySetting.Rate = "USD";
			// No program can open a URL or file: the first commit's own message shows instead
			Environment.SetEnvironmentVariable("PATH", Path.GetFullPath("no-programs"));
			// Every 50 ms, each open message box is recorded and closed, so code that shows one
			// does not block the test.
			boxCloser.Interval = 50;
			boxCloser.Tick += new EventHandler(closeBoxes);
			boxCloser.Start();
		}

		public void Dispose()
		{
			// A copy of OpenForms is walked because disposing a form removes it from the
			// collection. The main form is skipped here and is closed and then disposed below.
			foreach (Form f in new ArrayList(Application.OpenForms))
				if (f != form) f.Dispose();
			if (form != null && !form.IsDisposed)
			{
				form.Close();
				form.Dispose();
			}
			boxCloser.Dispose();
			// BalanceShowsInTheChosenCurrency turns this process-wide check on, so it is turned
			// off again here and does not carry into the next test.
			Control.CheckForIllegalCrossThreadCalls = false;
			server.Stop();
			Environment.SetEnvironmentVariable("PATH", path);
		}

		void startServer(int port, WelvotecServer s)
		{
			server = s;
			server.Start();
			// The proxy is process-wide. UpdateIsFoundAndDownloaded calls this again mid-test to
			// move requests to a second server.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
		}

		void closeBoxes(object sender, EventArgs e)
		{
			// Message boxes are matched by the type name of their form, and the text is read from
			// its private msgbox_text field. This only works on a runtime whose message box form
			// has that name and field.
			foreach (Form f in new ArrayList(Application.OpenForms))
				if (f.GetType().Name == "MessageBoxForm")
				{
					boxes.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
					f.Close();
				}
		}

		MainForm start(params string[] args)
		{
			// Program.Start returns null and fills status when it cannot start, for example on a
			// wrong password. status then becomes the assertion's message.
			string status = null;
			form = Program.Start(args, ref status);
			Assert.True(form != null, status);
			form.Show();
			// 200 ms of pumping lets the first queued messages and timers run before the test
			// acts.
			pump(200);
			return form;
		}

		static void pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			// DoEvents runs the queued messages, and Sleep gives other threads time to post
			// theirs. The loop runs at least once, even for 0 ms.
			do
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			while (DateTime.Now < end);
		}

		delegate bool Condition();

		// Pumps the window's messages until done (at most 20 s); the caller asserts
		static void until(Condition done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			// until returns on timeout without failing, which is why every call is followed by its
			// own assertion.
			while (!done() && DateTime.Now < end)
				pump(20);
		}

		static object field(object o, string name)
		{
			// GetField with these flags does not return private fields declared on a base class. A
			// name that is not declared on the object's own type therefore gives null and a
			// NullReferenceException.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void raise(object c, string on, EventArgs e)
		{
			// The overload is chosen by the exact runtime type of e, for example
			// OnMouseDown(MouseEventArgs). Inherited protected methods such as Control's On...
			// methods are found, but private ones of a base class are not.
			c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { e.GetType() }, null).Invoke(c, new object[] { e });
		}

		/// <summary>
		/// display is read again on every use because changing the skin replaces the object, as
		/// SettingsAreStoredAndApplied checks.
		/// </summary>
		object display { get { return field(form, "display"); } }
		string message { get { return (string)field(display, "message"); } }
		string number { get { return (string)field(display, "number"); } }
		/// <summary>
		/// sp is null when the softphone could not start, for example while its SIP port is taken.
		/// </summary>
		Softphone sp { get { return (Softphone)field(form, "sp"); } }

		BelbeVo.Skin.Button button(string act, string data)
		{
			foreach (Control c in form.Controls)
			{
				BelbeVo.Skin.Button b = c as BelbeVo.Skin.Button;
				// With data given, only the first character of data and of the button's Data is
				// compared, so "5" matches any Data starting with '5'. The first match in Controls
				// order wins, and null means no button matched.
				if (b != null && b.Act == act && (data == null || b.Data[0] == data[0]))
					return b;
			}
			return null;
		}

		// A mouse press on a skin button
		void press(BelbeVo.Skin.Button b)
		{
			// Both mouse events come before the click, in the order a real press delivers them, so
			// any handling on mouse down or up runs too. pump then lets the results land.
			raise(b, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
			raise(b, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0));
			b.PerformClick();
			pump(50);
		}

		void press(string act)
		{
			// With null data, the first button with that Act is taken whatever its Data.
			press(button(act, null));
		}

		// Keys typed on the main window
		void type(string keys)
		{
			// Each character goes through the main form's OnKeyPress, so '\b', '\r' and '\x1b'
			// reach it as Backspace, Enter and Escape.
			foreach (char c in keys)
				raise(form, "OnKeyPress", new KeyPressEventArgs(c));
		}

		[Fact]
		public void StartLogsInAndAWrongPasswordEnds()
		{
			string status = null;
			// A wrong password returns null before any window exists, with the reason in status.
			Assert.Null(Program.Start(new string[] { "1234", "wrong" }, ref status));
			Assert.Equal("Wrong pin or password", status);

			// The pin given on the command line is stored in the settings. -minimized keeps the
			// window out of the taskbar until the tray icon is double-clicked.
			start("1234", "secret", "-minimized");
			Assert.Equal("1234", WelvotecRegistrySetting.Pin);
			Assert.False(form.ShowInTaskbar);
			Assert.NotNull(sp);
			// The tray's double-click brings the window back, with the softphone it started
			Softphone started = sp;
			raise(field(form, "trayIcon"), "OnDoubleClick", EventArgs.Empty);
			Assert.True(form.ShowInTaskbar);
			Assert.Same(started, sp);
			form.Close();

			// -autologin takes the pin and password from the stored settings, so a wrong stored
			// password makes the start fail. The next start then shows the home mode the
			// constructor stored.
			WelvotecRegistrySetting.Password = "wrong";
			Assert.Null(Program.Start(new string[] { "-autologin" }, ref status));
			WelvotecRegistrySetting.Password = "secret";
			start("-autologin");
			Assert.Equal("Calling from: Phone", field(display, "callState"));
		}

		[Fact]
		public void CallbackDialsTheServiceInTheChosenMode()
		{
			start("1234", "secret");
			// Pressing call with nothing typed dials nothing.
			press("call");
			Assert.Empty(server.Dials);

			type("+4687654321");
			press("call");
			// The recorded pin carries the mode letter after it: H in home mode here, and M after
			// switching to mobile below.
			Dial d = (Dial)server.Dials[0];
			Assert.Equal("1234H +4687654321", d.Pin + " " + d.Number);
			Assert.Equal("Calling: Alice Andersson", message);
			// The notifier field is set some time after the dial, so until waits for it before its
			// visibility is checked.
			until(delegate { return field(form, "taskbarNotifier") != null; });
			Assert.True(((TaskbarNotifier)field(form, "taskbarNotifier")).Visible);

			press("usemobile");
			// clear takes off the last typed character, so +4687654321 becomes +468765432.
			press("clear");
			Assert.Equal("+468765432", number);
			press("call");
			Assert.Equal("1234M +468765432", ((Dial)server.Dials[1]).Pin + " " + ((Dial)server.Dials[1]).Number);
			// No contact has the shortened number, so the message shows the number itself.
			Assert.Equal("Calling: +468765432", message);

			// PC mode while another softphone holds the SIP port: nothing is dialled
			form.Close();
			// Holding the SIP port first makes the softphone fail to start, so sp stays null. The
			// port is freed right after start. In PC mode without a softphone, call sends nothing
			// to the server, so the count stays at 2.
			UdpClient other = new UdpClient(sipPort);
			WelvotecRegistrySetting.CallbackState = "usepc";
			start("1234", "secret");
			other.Close();
			Assert.Null(sp);
			type("+4687654321");
			press("call");
			Assert.Equal(2, server.Dials.Count);
			Assert.Equal("VoIP features are not enabled.", message);
		}

		[Fact]
		public void ModeButtonsSwitchAndAreStored()
		{
			start("1234", "secret");
			// The home button is active at start because the constructor stored usehome. Each
			// press stores its mode, and the loop ends back at home, leaving PC inactive.
			Assert.True(button("usehome", null).Active);
			foreach (string[] mode in new string[][] { new string[] { "usemobile", "Mobile" }, new string[] { "usepc", "PC" }, new string[] { "usehome", "Phone" } })
			{
				press(mode[0]);
				Assert.Equal("Calling from: " + mode[1], field(display, "callState"));
				Assert.Equal(mode[0], WelvotecRegistrySetting.CallbackState);
				Assert.True(button(mode[0], null).Active);
			}
			Assert.False(button("usepc", null).Active);
		}

		// A SIP phone on the loopback address that answers as it is told
		class Peer : SipTests.TestUI
		{
			/// <summary>
			/// call is the last call the peer started or was rung by, and answer decides whether
			/// Ring accepts at once.
			/// </summary>
			public UA ua;
			public Call call;
			public bool answer;

			public Peer()
			{
				UAConfig cfg = new UAConfig();
				cfg.SetAddress("sip:peer@127.0.0.1:" + PeerPort);
				// Its RTP range 23100..23119 stays clear of the softphone's 23000..23019 from the
				// constructor, since both bind on the same host.
				cfg.RtpPortLow = 23100;
				cfg.RtpPortHigh = 23119;
				// The peer offers PCMU for audio and telephone-event for the DTMF the softphone
				// sends as RTP events.
				cfg.AddCodec(AVP.PCMU, 0);
				cfg.AddCodec(AVP.TelephoneEvent, 1);
				ua = new UA(cfg, null, this);
				ua.AddTransport(new TransportUDP("127.0.0.1", PeerPort, ua));
				ua.Start();
			}

			public Call Dial(string uri)
			{
				// The finally block releases the UA lock even if StartCall throws.
				ua.Lock();
				try { return call = ua.StartCall(uri); }
				finally { ua.Unlock(); }
			}

			public override bool Ring(Call c)
			{
				// The call is stored before base.Ring runs, so it is already set whatever
				// base.Ring signals.
				call = c;
				base.Ring(c);
				if (answer)
				{
					ua.Lock();
					ua.AcceptCall(c);
					ua.Unlock();
				}
				return true;
			}
		}

		// PC mode: the address typed goes out as INVITE; the peer answers
		Peer callPeer()
		{
			Peer peer = new Peer();
			peer.answer = true;
			start("1234", "secret");
			press("usepc");
			type("100@127.0.0.1:" + PeerPort);
			press("call");
			// The ring is waited for with a 5 s limit, then the message loop is pumped until the
			// display reads Connected.
			Assert.True(peer.ring.WaitOne(5000));
			until(delegate { return message == "Connected"; });
			Assert.Equal("Connected", message);
			Assert.True(sp.Call.connected);
			// The SDP names the host's own address: keep the media on loopback
			sp.Call.rtpChannel.UpdateRemote("127.0.0.1", peer.call.rtpChannel.localPort);
			peer.call.rtpChannel.UpdateRemote("127.0.0.1", sp.Call.rtpChannel.localPort);
			return peer;
		}

		[Fact]
		public void SipCallFromThePcConnectsAndHangsUp()
		{
			Peer peer = callPeer();
			try
			{
				Assert.Equal("sip:100@127.0.0.1:" + PeerPort, sp.Call.remoteAddr);
				press("hangup");
				// Hanging up clears the softphone's call at once, without waiting for the peer.
				Assert.Null(sp.Call);
				Assert.Equal("VoIP call hangup", message);
			}
			finally
			{
				// The peer's UA is stopped in finally so PeerPort is free for the next test even
				// after a failure.
				peer.ua.AgressiveStop();
			}
		}

		[Fact]
		public void DtmfKeysGoOutDuringACall()
		{
			Peer peer = callPeer();
			try
			{
				// What the call sends, caught on the wire
				Socket wire = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				// The socket is bound to port 23998, outside both RTP ranges, and the call's
				// remote is pointed at it. The 5 s timeout makes Receive throw instead of hanging.
				wire.Bind(new IPEndPoint(IPAddress.Loopback, 23998));
				wire.ReceiveTimeout = 5000;
				sp.Call.rtpChannel.UpdateRemote("127.0.0.1", 23998);
				press(button("dtmf", "5"));
				byte[] buf = new byte[400];
				RTPPacket pkt;
				int packets = 0;
				// Audio packets arrive in between. Reading stops at the first packet with payload
				// type 101 or after 100 packets, and that packet's first payload byte must equal
				// the key pressed, 5.
				do
				{
					int n = wire.Receive(buf);
					byte[] data = new byte[n];
					Array.Copy(buf, data, n);
					pkt = RTPPacket.Parse(data);
				}
				while (pkt.type != 101 && ++packets < 100);
				wire.Close();
				Assert.Equal(5, pkt.payload[0]);
				press("hangup");
			}
			finally
			{
				peer.ua.AgressiveStop();
			}
		}

		[Fact]
		public void IncomingCallIsAnsweredRejectedOrMissed()
		{
			Peer peer = new Peer();
			try
			{
				start("1234", "secret");
				NotifyIcon tray = (NotifyIcon)field(form, "trayIcon");
				// This is the softphone's own URI; the missed-call check below derives the peer's
				// address from it.
				string softphone = "sip:4600100@127.0.0.1:" + sipPort;

				peer.Dial(softphone);
				until(delegate { return message == "Incoming call: peer Answer?"; });
				Assert.Equal("Incoming call: peer Answer?", message);
				Assert.Equal("Incoming call: peer Answer?", tray.Text);
				// call answers a ringing call and hangup rejects it, which the peer sees as status
				// 603. A cancel from the peer before either leaves the call missed.
				press("call");
				Assert.True(peer.connected.WaitOne(5000));
				press("hangup");
				// After the hangup, the tray text goes back from the incoming-call text to its
				// default title.
				Assert.Equal("EltaRex", tray.Text);

				peer.Dial(softphone);
				until(delegate { return message == "Incoming call: peer Answer?"; });
				Assert.Equal("Incoming call: peer Answer?", message);
				press("hangup");
				Assert.True(peer.done.WaitOne(5000));
				Assert.Equal("603", peer.completed.status);

				Call missed = peer.Dial(softphone);
				until(delegate { return message == "Incoming call: peer Answer?"; });
				Assert.Equal("Incoming call: peer Answer?", message);
				peer.ua.Lock();
				peer.ua.CancelCall(missed);
				peer.ua.Unlock();
				until(delegate { return message == "Missed call from peer"; });
				Assert.Equal("Missed call from peer", message);
				((MenuItem)field(form, "miMissedCalls")).PerformClick();
				frmMissedCalls list = (frmMissedCalls)field(form, "missedCallsFrm");
				Assert.Equal(softphone.Replace("4600100", "peer").Replace(":" + sipPort, ":" + PeerPort), ((ListView)list.Controls["callList"]).Items[0].SubItems[1].Text);
			}
			finally
			{
				peer.ua.AgressiveStop();
			}
		}

		[Fact]
		public void BalanceShowsInTheChosenCurrency()
		{
			// The display is written on the window's thread only
			Control.CheckForIllegalCrossThreadCalls = true;
			start("1234", "secret");
			// The balance is fetched some time after start, so until waits for saldo. The first
			// value uses the USD rate the constructor stored.
			until(delegate { return field(display, "saldo") != null; });
			Assert.Equal("$ 3.82", field(display, "saldo"));
			foreach (string[] rate in new string[][] { new string[] { "GBP", "£ 2.04" }, new string[] { "SEK", "25.5 kr" }, new string[] { "EUR", "€ 2.80" } })
			{
				// Each Balance click reads the stored rate again, so changing the setting before
				// the click is enough to switch currency.
				WelvotecRegistrySetting.Rate = rate[0];
				((MenuItem)field(form, "miBalance")).PerformClick();
				until(delegate { return (string)field(display, "saldo") == rate[1]; });
				Assert.Equal(rate[1], field(display, "saldo"));
			}

			((Account)server.Accounts["1234"]).Credits = 0;
			((MenuItem)field(form, "miBalance")).PerformClick();
			// With zero credits, the message changes rather than the balance.
			until(delegate { return message == "Please refill telecom credits."; });
			Assert.Equal("Please refill telecom credits.", message);

			// The stored rate is still EUR from the last loop pass. With that rate removed from
			// the server, the balance shows ?.
			server.Rates.Remove("EUR");
			((MenuItem)field(form, "miBalance")).PerformClick();
			until(delegate { return (string)field(display, "saldo") == "?"; });
			Assert.Equal("?", field(display, "saldo"));
		}

		[Fact]
		public void ContactPickedInTheAddressBookIsDialled()
		{
			start("1234", "secret");
			press("addressbook");
			// Pressing addressbook shows the contacts window kept in this field. Below, the
			// contact's second child node is selected and the tree's key handler gets an Enter,
			// which dials that number.
			frmContactList contacts = (frmContactList)field(form, "contacts");
			Assert.True(contacts.Visible);
			foreach (Control c in contacts.Controls)
			{
				ContactTree tree = c as ContactTree;
				if (tree == null) continue;
				foreach (TreeNode n in tree.Nodes)
					if (n.Text == "Alice Andersson") tree.SelectedNode = n.Nodes[1];
				typeof(ContactTree).GetMethod("ContactTree_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(tree, new object[] { tree, new KeyPressEventArgs((char)13) });
			}
			Assert.Equal("+46709876543", ((Dial)server.Dials[0]).Number);
			Assert.Equal("Calling: Alice Andersson", message);
		}

		static void click(Form f, string name)
		{
			((System.Windows.Forms.Button)field(f, name)).PerformClick();
			pump(50);
		}

		/// <summary>
		/// Pressing setting shows the window kept in the main form's settings field.
		/// </summary>
		frmSettings openSettings()
		{
			press("setting");
			frmSettings settings = (frmSettings)field(form, "settings");
			Assert.True(settings.Visible);
			return settings;
		}

		[Fact]
		public void SettingsAreStoredAndApplied()
		{
			// Copying the BLUE skin under a new name gives the skin list a second entry to switch
			// to; it is deleted in finally.
			string copy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins/COPY.zip");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins/BLUE.zip"), copy, true);
			try
			{
				start("1234", "secret");
				// A stored location that is none of the countries stays
				BelbeVo.Entities.AccountInfo.GetInstance().Location = "XX";
				frmSettings settings = openSettings();
				// This is the server's own record, so the asserts check what the form sent, not
				// what it shows.
				Account account = (Account)server.Accounts["1234"];

				((TextBox)field(settings, "DisplayNameTextBox")).Text = "Tess User";
				click(settings, "updateAccount");
				Assert.Equal("Tess User", account.DisplayName);
				Assert.Equal("XX", account.Location);
				// AccountInfo keeps what it read for the process: back to the seed's name and location
				BelbeVo.Entities.AccountInfo.GetInstance().Location = "SE";
				((TextBox)field(settings, "DisplayNameTextBox")).Text = "Test User";
				click(settings, "updateAccount");
				((TextBox)field(settings, "passwordTextbox")).Text = "secret";
				((TextBox)field(settings, "newPasswordTextBox")).Text = "secret2";
				((TextBox)field(settings, "newPasswordRetypeTextbox")).Text = "secret2";
				click(settings, "settingsSaveButton");
				// The password change updates both the server's account and the stored password
				// that -autologin uses.
				Assert.Equal("Password saved.", settings.statusLabel.Text);
				Assert.Equal("secret2", account.Password);
				Assert.Equal("secret2", WelvotecRegistrySetting.Password);

				((ComboBox)field(settings, "cmbCurrency")).SelectedItem = "Swedish Krona";
				// Choosing the currency by its shown name stores its code and refreshes the
				// balance without a menu click.
				Assert.Equal("SEK", WelvotecRegistrySetting.Rate);
				until(delegate { return (string)field(display, "saldo") == "25.5 kr"; });
				Assert.Equal("25.5 kr", field(display, "saldo"));

				object before = display;
				((ComboBox)field(settings, "cmbSkin")).SelectedItem = "COPY";
				Assert.Equal("COPY", RegistrySetting.Skin);
				// A new skin rebuilds the display object, so the earlier reference is no longer
				// the current one.
				Assert.NotSame(before, display);

				((TabControl)field(settings, "tabControl1")).SelectedIndex = 1;
				CheckBox beep = (CheckBox)field(settings, "chkSound");
				// Toggling rather than setting true keeps the check meaningful whatever the stored
				// value was before.
				beep.Checked = !beep.Checked;
				Assert.Equal(beep.Checked, RegistrySetting.KeyPressBeep);
				((CheckBox)field(settings, "chkAutoUpdate")).Checked = true;
				Assert.True(RegistrySetting.AutoUpdate);

				((CheckBox)field(settings, "chkAutoStart")).Checked = true;
				((CheckBox)field(settings, "chkMinimized")).Checked = true;
				// With auto start and minimized on, the Run key under the current user gets a
				// command ending in the -autologin -minimized flags. Clearing auto start removes
				// that value again.
				RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
				Assert.EndsWith("\" -autologin -minimized", (string)run.GetValue("EltaRex"));
				((CheckBox)field(settings, "chkAutoStart")).Checked = false;
				Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("EltaRex"));

				((CheckBox)field(settings, "SipPortCheckBox")).Checked = true;
				((TextBox)field(settings, "SipPortTextBox")).Text = "15333";
				((CheckBox)field(settings, "RtpPortCheckBox")).Checked = true;
				((TextBox)field(settings, "RtpPortLowTextBox")).Text = "23200";
				((TextBox)field(settings, "RtpPortHighTextBox")).Text = "23210";
				// Saving new ports stores them and shows a restart notice, which the box closer
				// records as boxes[0].
				click(settings, "saveSIPButton");
				Assert.Equal("15333 23200 23210", RegistrySetting.SipPort + " " + RegistrySetting.RtpPortLow + " " + RegistrySetting.RtpPortHigh);
				Assert.Equal("You need to restart EltaRex for the new settings to work.", boxes[0]);
				// button2 empties the stored SIP port and fills the SIP address field with the
				// account's address.
				click(settings, "button2");
				Assert.Equal("", RegistrySetting.SipPort);
				Assert.Equal("4600100@welvotec.example", ((TextBox)field(settings, "SIPTextBox")).Text);

				// Index 0 of each combo box must be the loader's first device, stored by its Guid.
				DXLoader dx = new DXLoader();
				((ComboBox)field(settings, "cmbSoundDevice")).SelectedIndex = 0;
				Assert.Equal(((BelbeVo.Entities.Device)dx.getSoundOutDevs()[0]).Guid.ToString(), RegistrySetting.OutputDev);
				((ComboBox)field(settings, "cmbCaptureDevice")).SelectedIndex = 0;
				Assert.Equal(((BelbeVo.Entities.Device)dx.getSoundCaptureDevs()[0]).Guid.ToString(), RegistrySetting.InputDev);

				TrackBar output = (TrackBar)field(settings, "outputTrackBar");
				// Setting Value does not raise Scroll, so OnScroll is called by hand before the
				// softphone's gain filter is read back.
				output.Value = 10;
				raise(output, "OnScroll", EventArgs.Empty);
				Assert.Equal(2.0, sp.PlaybackGainFilter.Current);
				TrackBar input = (TrackBar)field(settings, "inputTrackBar");
				input.Value = 5;
				raise(input, "OnScroll", EventArgs.Empty);
				Assert.Equal(1.0, sp.CaptureGainFilter.Current);
				((CheckBox)field(settings, "masterVolCheckBox")).Checked = true;
				// With master volume on, the output bar spans 0..100 and sets the speaker volume:
				// 50 gives 65535 * 50 / 100 = 32767.
				Assert.Equal(100, output.Maximum);
				output.Value = 50;
				raise(output, "OnScroll", EventArgs.Empty);
				Assert.Equal(65535 * 50 / 100, SpeakerCtrl.GetVolume());

				((CheckBox)field(settings, "echoCancellationCheckBox")).Checked = true;
				// After the toggle, the stored echo cancellation setting and the audio object's
				// state must agree.
				Assert.Equal(sp.Audio.EchoCancellation, RegistrySetting.EchoCanceling);
			}
			finally
			{
				File.Delete(copy);
			}
		}

		[Fact]
		public void UpdateIsFoundAndDownloaded()
		{
			// temp points at a local folder so the downloaded package lands where the test can
			// read it.
			string temp = Path.GetFullPath("update-temp");
			Directory.CreateDirectory(temp);
			Environment.SetEnvironmentVariable("temp", temp);
			File.Delete("UpdateVersion.xml");	// the manifest kept by an earlier run's check
			start("1234", "secret");
			frmSettings settings = openSettings();
			((TabControl)field(settings, "tabControl1")).SelectedIndex = 1;
			click(settings, "Update");
			// The check runs in the background, and the offer window field is set once a newer
			// version is found.
			until(delegate { return field(form, "newVersion") != null; });
			frmNewVersion offer = (frmNewVersion)field(form, "newVersion");
			Assert.True(offer.Visible);
			Assert.Equal("New version available", settings.statusLabel.Text);

			offer.downloadButton.PerformClick();
			// The download reaches 100 and then starting the package fails here. The message names
			// the temp folder, and the saved file must match the server's byte for byte.
			until(delegate { return offer.messageLabel.Text.StartsWith("Could not start"); });
			Assert.Equal(100, offer.progressBar.Value);
			string package = Path.Combine(temp, "BelbeVoSetup.zip");
			Assert.StartsWith("Could not start " + temp, offer.messageLabel.Text);
			Assert.Equal(File.ReadAllBytes(Path.Combine(WelvotecServer.Folder, "www/update.example/softphone/BelbeVoSetup.zip")), File.ReadAllBytes(package));

			// A server whose newest version is this one
			server.Stop();
			string www = Path.GetFullPath("www-current");
			Directory.CreateDirectory(Path.Combine(www, "update.softphone.example/client"));
			File.WriteAllText(Path.Combine(www, "update.softphone.example/client/UpdateVersion.xml"), "<UpdateVersion><AvailableVersion>" + form.getCurrentBuildVersion()
				+ "</AvailableVersion><ApplicationUrl>http://update.example/softphone/BelbeVoSetup.zip</ApplicationUrl></UpdateVersion>");
			startServer(webPort + 20, new WelvotecServer(webPort + 20, Path.Combine(WelvotecServer.Folder, "seed.txt"), www));
			click(settings, "Update");
			until(delegate { return settings.statusLabel.Text == "No new version available"; });
			Assert.Equal("No new version available", settings.statusLabel.Text);
		}

		[Fact]
		public void SmsAboutHelpAndLinks()
		{
			start("1234", "secret");
			press("sms");
			Form sms = null;
			// The SMS window is found by its type among the open forms. It sends with the stored
			// pin and password, so only the body is checked.
			foreach (Form f in Application.OpenForms)
				if (f is BelbeVo.Forms.Messaging.frmSendSMS) sms = f;
			sms.Controls["receiverTextBox"].Text = "+46701112233";
			sms.Controls["bodyTextBox"].Text = "Hello";
			((System.Windows.Forms.Button)sms.Controls["sendButton"]).PerformClick();
			Assert.Equal("Hello", ((SentSMS)server.Messages[0]).Body);

			((MenuItem)field(form, "miAbout")).PerformClick();
			// The about box text ends with the assembly version; the box closer recorded it first
			// as boxes[0].
			Assert.EndsWith("Build: " + typeof(MainForm).Assembly.GetName().Version, (string)boxes[0]);

			// No browser can start here: each link is named in the first commit's message
			press("help");
			press("account");
			press("url");
			// Each press fails to open a browser and shows a box naming its link, recorded in
			// press order as boxes[1] to boxes[3]. The account link carries the login in its query
			// string with an empty password.
			Assert.Equal("Could not launch browser, enter http://www.welvotec.example/helpa.htm manually.", boxes[1]);
			Assert.Equal("Could not launch browser, enter https://www.welvotec.example/login_check.php?login=test%40welvotec.example&password= manually.", boxes[2]);
			Assert.Equal("Could not launch browser, enter http://www.welvotec.example/ manually.", boxes[3]);
			// Help hands the help file to Mono's help viewer, which says when there is none
			((MenuItem)field(form, "miHelp")).PerformClick();
			Assert.Contains("welvotec.chm", (string)boxes[4]);
		}

		[Fact]
		public void KeyboardMinimizeTrayAndExit()
		{
			start("1234", "secret");
			// Backspace removes the 3, leaving 12, and Enter then dials it.
			type("123\b");
			Assert.Equal("12", number);
			type("\r");
			Assert.Equal("12", ((Dial)server.Dials[0]).Number);

			// Minimize hides the window, and the tray double-click shows it again.
			press("minimize");
			Assert.False(form.Visible);
			raise(field(form, "trayIcon"), "OnDoubleClick", EventArgs.Empty);
			Assert.True(form.Visible);

			// Escape closes and disposes the main window and stops the softphone.
			type("\x1b");
			Assert.True(form.IsDisposed);
			// The softphone stopped: its port is free
			new UdpClient(sipPort).Close();
		}
	}
}
