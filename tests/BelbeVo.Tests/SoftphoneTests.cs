/*
 * Drives the Softphone class end to end over loopback UDP. Each test starts a softphone on its own
 * SIP port and, where needed, a second user agent or a raw UDP socket as the other side, then
 * waits for the softphone's state messages. The StateChange handler collects these messages into a
 * shared list, and WaitState takes matching ones out of it. As a result, assertions follow the
 * order the test waits in, not the order the messages arrive. Everything started goes into toStop,
 * which Dispose shuts down in reverse, after restoring the web proxy and clearing the settings the
 * tests wrote.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BelbeVo.Entities;
using BelbeVo.Settings;
using RTP;
using SIP;
using Welvotec;
using Xunit;

namespace BelbeVo.Tests
{
	/// <summary>
	/// Softphone with the real user agent on loopback, against a second user agent as the far end.
	/// </summary>
	public class SoftphoneTests : IDisposable
	{
		// The far end: answers when told to, and listens to what the call brings.
		class FarEnd : SipTests.TestUI, RTPCallback
		{
			public UA ua;
			public Call call;
			public bool answer, busy;
			/// <summary>
			/// Set once a delivered frame peaks above 2000, which the 10000-amplitude tone from the
			/// first test exceeds.
			/// </summary>
			public ManualResetEvent heard = new ManualResetEvent(false);

			public FarEnd(int port)
			{
				UAConfig config = new UAConfig();
				config.SetAddress("sip:far@127.0.0.1:" + port);
				// The far end's RTP range does not overlap the softphone's 22000–22099, so both
				// agents can open media ports on one host.
				config.RtpPortLow = 22500;
				config.RtpPortHigh = 22599;
				config.AddCodec(AVP.PCMU, 1);
				ua = new UA(config, null, this);
				ua.AddTransport(new TransportUDP("127.0.0.1", port, ua));
				ua.Start();
			}

			/// <summary>
			/// Runs one action under the agent's lock: "call" calls the address, "hangup" ends the
			/// stored call, and any other word cancels it.
			/// </summary>
			public void Do(string what, string to)
			{
				ua.Lock();
				if (what == "call") call = ua.StartCall(to);
				else if (what == "hangup") ua.HangUp(call);
				else ua.CancelCall(call);
				ua.Unlock();
			}

			/// <summary>
			/// Keeps the incoming call for Do and accepts it at once when answer is set. It returns
			/// false when busy is set, which the busy test expects to reach the caller as 486 Busy
			/// Here.
			/// </summary>
			public override bool Ring(Call c) { call = c; if (answer) ua.AcceptCall(c); return !busy; }
			/// <summary>
			/// Attaches this object as the playout callback and starts the incoming stream before
			/// signalling connected.
			/// </summary>
			public override void Connected(Call c) { c.rtpChannel.inStream.SetCallback(this); c.rtpChannel.inStream.Start(); connected.Set(); }
			public int DataDelivery(PlayoutFrame frame, ref long nominal) { if (frame.MaxAmplitude > 2000) heard.Set(); return 0; }
			public int BufferSize() { return 0; }
			public int BufferDelay() { return 0; }
			public bool Playing() { return true; }
		}

		/// <summary>
		/// State events in arrival order, guarded by locking the list itself, which is also the
		/// monitor WaitState sleeps on.
		/// </summary>
		private ArrayList states = new ArrayList();
		private ArrayList toStop = new ArrayList();
		private WelvotecServer server = new WelvotecServer(15290);
		/// <summary>
		/// The process-wide proxy before the constructor replaces it, put back in Dispose.
		/// </summary>
		private IWebProxy proxy = WebRequest.DefaultWebProxy;

		// The account (SIP address 4600100@welvotec.example) and public IP come from the service stand-in.
		public SoftphoneTests()
		{
			server.Start();
			// All web requests go through the local server, so the program's fixed service URLs
			// land there.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:15290");
			WelvotecRegistrySetting.Pin = "1234";
			WelvotecRegistrySetting.Password = "secret";
		}

		private Softphone StartSoftphone(int sipPort)
		{
			// Settings are strings and are set before initSoftPhone runs, which must return 0.
			RegistrySetting.SipPort = sipPort.ToString();
			RegistrySetting.RtpPortLow = "22000";
			RegistrySetting.RtpPortHigh = "22099";
			Softphone sp = new Softphone();
			Assert.Equal(0, sp.initSoftPhone(null, true, "1.0"));
			sp.SipUA.config.AddCodec(AVP.PCMU, 1);
			sp.StateChange += new SIPStateChangeHandler(this.sp_StateChange);
			toStop.Add(sp);
			return sp;
		}

		// As MainForm dials.
		private static void Dial(Softphone sp, string to)
		{
			sp.SipUA.Lock();
			sp.Call = sp.SipUA.StartCall(to);
			sp.SipUA.Unlock();
		}

		private void sp_StateChange(object sender, SIPStateChangeEventArg arg)
		{
			lock (states)
			{
				states.Add(arg);
				// Wakes WaitState if it is sleeping in Monitor.Wait on the same list.
				Monitor.PulseAll(states);
			}
		}

		/// <summary>
		/// Waits for a state message starting with the text, and takes it.
		/// </summary>
		private SIPStateChangeEventArg WaitState(string start)
		{
			// One ten-second deadline for the whole wait, not per wake-up.
			DateTime end = DateTime.Now.AddSeconds(10);
			lock (states)
			{
				while (true)
				{
					foreach (SIPStateChangeEventArg arg in states)
					{
						if (arg.Message.StartsWith(start))
						{
							// The method returns right after Remove, so the enumerator is not used
							// again. Because the message is taken, a later wait for the same text
							// needs a new message.
							states.Remove(arg);
							return arg;
						}
					}
					// Fails once the deadline passes; otherwise sleeps up to 200 ms or until
					// pulsed, then rescans the list.
					Assert.True(DateTime.Now < end, "no state " + start);
					Monitor.Wait(states, 200);
				}
			}
		}

		public void Dispose()
		{
			server.Stop();
			WebRequest.DefaultWebProxy = proxy;
			RegistrySetting.SipPort = RegistrySetting.RtpPortLow = RegistrySetting.RtpPortHigh = "";
			RegistrySetting.SipAuth = RegistrySetting.SipProxy = "";
			// Reverse start order, so a far end stops before the softphone it called.
			toStop.Reverse();
			foreach (object o in toStop)
			{
				// Anything neither Softphone nor FarEnd is cast to UdpClient.
				if (o is Softphone) ((Softphone)o).Cleanup(null, null);
				else if (o is FarEnd) ((FarEnd)o).ua.AgressiveStop();
				else ((UdpClient)o).Close();
			}
		}

		[Fact]
		public void OutgoingCallsBusyOrCarryingSoundUntilRemoteHangup()
		{
			// A 1 kHz tone as the microphone.
			string mic = Path.GetFullPath("softphone-mic.pcm");
			// 80000 bytes are 40000 16-bit samples, 5 seconds at the 8000 samples per second the
			// formula uses; each 1 kHz cycle spans 8 samples.
			byte[] pcm = new byte[16000 * 5];
			for (int i = 0; i < pcm.Length / 2; i++)
			{
				short s = (short)(10000 * Math.Sin(2 * Math.PI * 1000 * i / 8000));
				// Little-endian: low byte, then high byte.
				pcm[i * 2] = (byte)s;
				pcm[i * 2 + 1] = (byte)(s >> 8);
			}
			File.WriteAllBytes(mic, pcm);
			Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", mic);

			Softphone sp = StartSoftphone(15200);
			FarEnd far = new FarEnd(15202);
			toStop.Add(far);
			// The far end refuses, so the busy message must come as a hangup and leave no current
			// call.
			far.busy = true;
			Dial(sp, "sip:far@127.0.0.1:15202");
			Assert.True(WaitState("486 Busy Here").Hangup);
			Assert.Null(sp.Call);

			far.busy = false;
			far.answer = true;
			Dial(sp, "sip:far@127.0.0.1:15202");
			WaitState("Connected");
			Assert.True(far.heard.WaitOne(5000), "the far end hears the microphone");

			// A hangup from the far end must also be reported as a hangup and clear sp.Call.
			far.Do("hangup", null);
			Assert.True(WaitState("Call ended").Hangup);
			Assert.Null(sp.Call);
		}

		[Fact]
		public void IncomingCallsRingAreAnsweredOrMissed()
		{
			Softphone sp = StartSoftphone(15210);
			FarEnd far = new FarEnd(15212);
			toStop.Add(far);

			// Answered by a click.
			far.Do("call", "sip:me@127.0.0.1:15210");
			SIPStateChangeEventArg ring = WaitState("Incoming call:");
			// The prompt carries the user part of the caller's address.
			Assert.Equal("Incoming call: far Answer?", ring.Message);
			Assert.NotNull(sp.Call);
			// Accepting the ringing current call under the lock stands for the user's click.
			sp.SipUA.Lock();
			sp.SipUA.AcceptCall(sp.Call);
			sp.SipUA.Unlock();
			WaitState("Connected");
			Assert.True(far.connected.WaitOne(5000));
			// A second call meanwhile is refused.
			Call first = far.call;
			far.Do("call", "sip:me@127.0.0.1:15210");
			// Polls for up to 5 seconds (50 × 100 ms) until the far end has a final response.
			for (int i = 0; i < 50 && far.completed == null; i++) Thread.Sleep(100);
			Assert.Equal("486", far.completed.status);
			far.call = first;
			far.Do("hangup", null);
			WaitState("Call ended");

			// The call back asked for is answered without a click.
			sp.AcceptIncomingSIP = true;
			// No accept is issued, so reaching Connected shows the softphone answered on its own.
			far.Do("call", "sip:me@127.0.0.1:15210");
			WaitState("Connected");
			Assert.True(far.connected.WaitOne(5000));
			far.Do("hangup", null);
			WaitState("Call ended");

			// Canceled before an answer: a missed call.
			far.Do("call", "sip:me@127.0.0.1:15210");
			WaitState("Incoming call:");
			// A cancel while ringing must leave no current call and one missed-call entry with the
			// caller's address.
			far.Do("cancel", null);
			WaitState("Missed call");
			Assert.Null(sp.Call);
			Assert.Equal("sip:far@127.0.0.1:15212", ((MissedSIPCall)Assert.Single(sp.MissedCallList)).Address);
		}

		[Fact]
		public void SipPortTakenGivesMinusOne()
		{
			// With the SIP port already bound, initSoftPhone is expected to return -1.
			UdpClient other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15220));
			toStop.Add(other);
			RegistrySetting.SipPort = "15220";
			Assert.Equal(-1, new Softphone().initSoftPhone(null, true, "1.0"));
		}

		[Fact]
		public void RegistrationAnswersDigestChallenge()
		{
			// A registrar on the outbound proxy's port: 401 first, then 200 for the right digest.
			UdpClient registrar = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15232));
			toStop.Add(registrar);
			ArrayList seen = new ArrayList();
			Thread t = new Thread(delegate()
			{
				// Receive throws once Dispose closes the socket, ending the loop through the empty
				// catch.
				try
				{
					while (true)
					{
						IPEndPoint from = null;
						string req = Encoding.ASCII.GetString(registrar.Receive(ref from));
						string res = "200 OK";
						// Takes the lowercase-hex response, quoted or not. The expected value is
						// the digest without qop: MD5 of HA1, nonce n1 and HA2, where HA1 covers
						// user, realm and password and HA2 covers method and URI.
						Match auth = Regex.Match(req, "response=\"?([0-9a-f]+)");
						if (!auth.Success)
						{
							res = "401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"welvotec.example\", nonce=\"n1\"";
						}
						else if (auth.Groups[1].Value != Md5(Md5("4600100:welvotec.example:pw") + ":n1:" + Md5("REGISTER:sip:welvotec.example")))
						{
							res = "403 Forbidden";
						}
						// Only the status code is recorded, for the sequence checked at the end.
						lock (seen) seen.Add(res.Substring(0, 3));
						string head = "";
						foreach (string line in req.Split('\n'))
						{
							// Copies the headers that match the reply to the request, adding a tag
							// to To.
							if (Regex.IsMatch(line, "^(Via|From|To|Call-ID|CSeq):"))
								head += line.TrimEnd('\r') + (line.StartsWith("To:") ? ";tag=r1" : "") + "\r\n";
						}
						byte[] b = Encoding.ASCII.GetBytes("SIP/2.0 " + res + "\r\n" + head + "Content-Length: 0\r\n\r\n");
						registrar.Send(b, b.Length, from);
					}
				}
				catch (Exception) { }
			});
			// Background, so a blocked Receive cannot keep the process alive.
			t.IsBackground = true;
			t.Start();

			RegistrySetting.SipAuth = "pw";
			RegistrySetting.UseSipProxy = true;
			RegistrySetting.SipProxy = "127.0.0.1:15232";
			Softphone sp = StartSoftphone(15230);
			sp.SipUA.Lock();
			// The registration address comes from the account data the local server returns.
			sp.SipUA.Register("sip:" + AccountInfo.GetInstance().RegisterAddress);
			sp.SipUA.Unlock();
			Assert.Equal("Registered sip:4600100@welvotec.example", WaitState("Regist").Message);
			// Exactly one challenge, then success; a 403 or a second 401 changes this sequence.
			lock (seen) Assert.Equal(new object[] { "401", "200" }, seen.ToArray());
		}

		private static string Md5(string s)
		{
			// Lowercase hex without dashes, matching the registrar's regex.
			byte[] hash = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(s));
			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}
	}
}
