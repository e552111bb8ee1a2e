/*
 * Drives the SIP stack on loopback. It parses and reassembles messages and headers, then runs UAs
 * built by MakeUA that call, reject, cancel, negotiate codecs, send DTMF and register against UDP
 * and TCP peers the tests drive by hand. The fields a, b and c hold each test's UAs, and Dispose
 * stops them so the ports are free again. TestUI turns stack callbacks into AutoResetEvents that
 * tests wait on for up to 5 s. TestPlayer collects what the receiving RTP stream plays, so Send
 * and Snr can compare it with the tone that was sent.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RTP;
using SIP;
using Xunit;

namespace BelbeVo.Tests
{
	public class SipTests : IDisposable
	{
		// The UAs of a test, stopped after it
		UA a, b, c;
		/// <summary>
		/// xUnit builds a new instance for each test, so these UIs start fresh and an event set in
		/// one test never satisfies a wait in another.
		/// </summary>
		TestUI uiA = new TestUI(), uiB = new TestUI();

		/// <summary>
		/// Runs after each test; fields that a test left null, because it built fewer UAs, are
		/// skipped.
		/// </summary>
		public void Dispose()
		{
			foreach (UA ua in new UA[] { a, b, c })
			{
				if (ua != null)
				{
					ua.AgressiveStop();
				}
			}
		}

		/// <summary>
		/// Offers PCMU (0) and GSM (3) on port 21000; Invite takes Content-Length from the string
		/// length, which equals the byte count because the text is ASCII.
		/// </summary>
		const string Sdp = "v=0\r\no=none 0 0 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 21000 RTP/AVP 0 3\r\na=rtpmap:0 PCMU/8000\r\na=rtpmap:3 GSM/8000\r\n";

		/// <summary>
		/// The top Via carries received and an rport with no value. The second Via line uses the
		/// compact form v: and holds two entries, a TCP one with no port and an IPv6 one.
		/// </summary>
		static byte[] Invite()
		{
			return Encoding.ASCII.GetBytes("INVITE sip:bob@127.0.0.1:15101 SIP/2.0\r\n"
				+ "Via: SIP/2.0/UDP 127.0.0.1:15100;branch=z9hG4bK776asdhds;received=127.0.0.2;rport\r\n"
				+ "v: SIP/2.0/TCP proxy.example.com;branch=z9hG4bKa1, SIP/2.0/UDP [::1]:15102;branch=z9hG4bKa2\r\n"
				+ "From: \"Alice\" <sip:alice@127.0.0.1>;tag=1928301774\r\n"
				+ "To: <sip:bob@127.0.0.1>\r\n"
				+ "Call-ID: a84b4c76e66710@127.0.0.1\r\n"
				+ "CSeq: 314159 INVITE\r\n"
				+ "Contact: <sip:alice@127.0.0.1:15100>\r\n"
				+ "Content-Type: application/sdp\r\n"
				+ "Content-Length: " + Sdp.Length + "\r\n\r\n" + Sdp);
		}

		[Fact]
		public void InviteParsesAndResponseCarriesViaBack()
		{
			RequestMessage req = (RequestMessage)Message.Parse(Invite());
			Assert.Equal("INVITE", req.method);
			// FindHeader counts from 1: index 1 is the top Via line, index 2 the compact v: line.
			ViaHeader via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
			Assert.Equal("127.0.0.1", via.entries[0].host);
			Assert.Equal("15100", via.entries[0].hostPort);
			Assert.Equal("UDP", via.entries[0].trans);
			Assert.Equal("z9hG4bK776asdhds", via.entries[0].FindParameter("branch").val);
			Assert.Equal("127.0.0.2", via.entries[0].FindParameter("received").val);
			// A parameter written without '=' parses with a null value.
			Assert.Null(via.entries[0].FindParameter("rport").val);
			ViaHeader via2 = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 2);
			Assert.Equal(2, via2.entries.Length);
			Assert.Equal("TCP", via2.entries[0].trans);
			// A host given without a port leaves hostPort null.
			Assert.Null(via2.entries[0].hostPort);
			Assert.Equal("[::1]", via2.entries[1].host);
			Assert.Equal("15102", via2.entries[1].hostPort);
			Assert.Equal("sip:alice@127.0.0.1:15100", ((ContactHeader)req.FindHeader(Header.HeaderType.Contact, 1)).contacts[0].contact.uri);
			Assert.Equal("INVITE", ((CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1)).method);
			Assert.Equal("21000", ((SIP.SDP.ItemMedia)req.sdp.FindItem('m', 1)).port);
			// An origin line short of fields is skipped
			Assert.Equal(2, SIP.SDP.Message.Parse("v=0\r\no=- 0\r\ns=-").items.Count);
			// A parsed request goes out with one Content-Length
			string sent = Encoding.ASCII.GetString(req.Assemble());
			// The first and last index are equal only if the header appears once, or not at all
			// (both -1).
			Assert.Equal(sent.IndexOf("Content-Length"), sent.LastIndexOf("Content-Length"));

			// The transport fills rport in; the response returns every Via as it stands
			via.entries[0].FindParameter("rport").val = "15100";
			// Only the Via lines copied into the response are checked, after a parse round trip of
			// the assembled text.
			ResponseMessage res = Uas().BuildResponse("200", "OK", req);
			ResponseMessage back = (ResponseMessage)Message.Parse(res.Assemble());
			ViaHeader rvia = (ViaHeader)back.FindHeader(Header.HeaderType.Via, 1);
			Assert.Equal("SIP/2.0/UDP 127.0.0.1:15100;branch=z9hG4bK776asdhds;received=127.0.0.2;rport=15100", rvia.entries[0].ToString());
			Assert.Equal("[::1]", ((ViaHeader)back.FindHeader(Header.HeaderType.Via, 2)).entries[1].host);
			Assert.Equal("200", back.status);

			// A local response whose branch, copied from the request, is short
			RequestMessage old = (RequestMessage)Message.Parse(Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(Invite()).Replace("z9hG4bK776asdhds", "z9")));
			UA ua = new UA(new UAConfig(), null, new TestUI());
			// No assertion follows, so this passes if HandleLocalMessage returns without throwing
			// for a branch shorter than the z9hG4bK prefix.
			ua.transactions.HandleLocalMessage(ua.uas.BuildResponse("200", "OK", old));
		}

		[Fact]
		public void AddressesParse()
		{
			Address addr = Address.Parse("sip:bob:secret@127.0.0.1:15101");
			// The user part keeps everything before the @, password included.
			Assert.Equal("bob:secret", addr.user);
			Assert.Equal(15101, addr.port);
			// The port after a bracketed IPv6 host is still found.
			Assert.Equal(15102, Address.Parse("sip:bob@[::1]:15102").port);
		}

		// The stack's own response builder, of a UA that is not started
		static UAS Uas()
		{
			UAConfig cfg = new UAConfig();
			cfg.userAgent = "BelbeVo test";
			return new UA(cfg, null, new TestUI()).uas;
		}

		/// <summary>
		/// A 401 to a REGISTER whose Digest challenge has quoted realm, nonce and qop and a bare
		/// algorithm.
		/// </summary>
		static ResponseMessage Unauthorized()
		{
			return (ResponseMessage)Message.Parse(Encoding.ASCII.GetBytes("SIP/2.0 401 Unauthorized\r\n"
				+ "Via: SIP/2.0/UDP 127.0.0.1:15100;branch=z9hG4bKnashds7\r\n"
				+ "From: <sip:alice@127.0.0.1>;tag=1928301774\r\n"
				+ "To: <sip:alice@127.0.0.1>;tag=a6c85cf\r\n"
				+ "Call-ID: a84b4c76e66710\r\n"
				+ "CSeq: 1 REGISTER\r\n"
				+ "WWW-Authenticate: Digest realm=\"example.com\", nonce=\"ea9c8e88df84f1cec4341ae6cbe5a359\", qop=\"auth\", algorithm=MD5\r\n"
				+ "Content-Length: 0\r\n\r\n"));
		}

		[Fact]
		public void WWWAuthenticateDigestParses()
		{
			WWWAuthenticateDigestHeader auth = (WWWAuthenticateDigestHeader)Unauthorized().FindHeader(Header.HeaderType.WWWAuthenticate, 1);
			Assert.Equal(WWWAuthenticateHeader.Type.Digest, auth.authType);
			Assert.Equal("example.com", auth.realm);
			Assert.Equal("ea9c8e88df84f1cec4341ae6cbe5a359", auth.nonce);
			Assert.Equal("auth", auth.qop);
			Assert.Equal("MD5", auth.algorithm);
			string sent = Encoding.ASCII.GetString(Unauthorized().Assemble());
			Assert.Equal(sent.IndexOf("Content-Length"), sent.LastIndexOf("Content-Length"));
		}

		[Fact]
		public void DigestHeadersKeepQuotedCommasAndQuoteWhatTheyWrite()
		{
			// The quoted qop holds a comma and must come back whole, not split into a further
			// parameter.
			ProxyAuthenticateDigestHeader ch = (ProxyAuthenticateDigestHeader)Header.Parse("Proxy-Authenticate: Digest realm=\"example.com\", qop=\"auth,auth-int\", nonce=\"4f2a\"");
			Assert.Equal("auth,auth-int", ch.qop);
			Assert.Equal("4f2a", ch.nonce);
			// The username holds a comma and a space inside its quotes.
			ProxyAuthorizationDigestHeader cred = (ProxyAuthorizationDigestHeader)Header.Parse("Proxy-Authorization: Digest username=\"Smith, J\", realm=\"example.com\", nonce=\"4f2a\", uri=\"sip:bob@127.0.0.1\", response=\"0a\", qop=auth, nc=00000001, cnonce=\"c1\"");
			Assert.Equal("Smith, J", cred.username);
			// On output cnonce is quoted while qop and nc are written bare, in this order.
			Assert.Contains("cnonce=\"c1\", qop=auth, nc=00000001", cred.ToString());
			AuthorizationDigestHeader a = (AuthorizationDigestHeader)Header.Parse("Authorization: Digest username=\"alice\", realm=\"example.com\", nonce=\"4f2a\", uri=\"sip:bob@127.0.0.1\", response=\"0a\"");
			Assert.Contains("nonce=\"4f2a\"", a.ToString());
		}

		[Fact]
		public void LoggersWriteTheirFiles()
		{
			// The paths are relative to the working directory. Deleting the files first means the
			// reads see only this test's lines; File.Delete does nothing when a file is absent.
			string log = Path.GetFullPath("sip-test.log");
			string msgs = Path.GetFullPath("sip-test-messages.log");
			File.Delete(log);
			File.Delete(msgs);
			Logger.AddModule(new FileLog(log));
			Logger.Log(LogLevel.NOTICE, "notice line");
			Logger.Debug("debug line");
			// The file is read back at once, so the lines must already be written when Log and
			// Debug return.
			string text = File.ReadAllText(log);
			Assert.Contains("NOTICE: notice line", text);
			Assert.Contains("DEBUG: debug line", text);

			MessageLogger ml = new MessageLogger(msgs);
			RequestMessage req = (RequestMessage)Message.Parse(Invite());
			ml.LogSent(req);
			ml.LogReceived(Unauthorized());
			text = File.ReadAllText(msgs);
			// Each message must follow its direction marker, and the SDP body is logged along with
			// the headers.
			Assert.True(text.IndexOf("Sent") < text.IndexOf("INVITE sip:bob@127.0.0.1:15101 SIP/2.0"));
			Assert.Contains("m=audio 21000 RTP/AVP 0 3", text);
			Assert.True(text.IndexOf("Received") < text.IndexOf("SIP/2.0 401 Unauthorized"));
			Assert.True(text.IndexOf("INVITE") < text.IndexOf("401"));
		}

		// The user interface of a test UA: records what the stack reports (MainTests and SoftphoneTests derive from it)
		internal class TestUI : UICallback
		{
			/// <summary>
			/// Set by Ring, so the test can accept or reject the incoming call.
			/// </summary>
			public Call ringing;
			/// <summary>
			/// The final response of the last register or outbound call; read only after done
			/// fires.
			/// </summary>
			public ResponseMessage completed;
			/// <summary>
			/// Each Set releases one WaitOne and then resets, so a second wait needs a second Set.
			/// </summary>
			public AutoResetEvent ring = new AutoResetEvent(false);
			public AutoResetEvent connected = new AutoResetEvent(false);
			public AutoResetEvent hangup = new AutoResetEvent(false);
			public AutoResetEvent canceled = new AutoResetEvent(false);
			public AutoResetEvent done = new AutoResetEvent(false);
			public void UAOutput(string message) { }
			public virtual bool Ring(Call call) { ringing = call; ring.Set(); return true; }
			public void Hangup(Call call) { hangup.Set(); }
			public virtual void Connected(Call call) { connected.Set(); }
			public void Canceled(Call call) { canceled.Set(); }
			public void Authenticate(string realm) { }
			public void OptionsCompleted(ResponseMessage res) { }
			public void InboundIM(RequestMessage msg) { }
			public void SendIMCompleted(ResponseMessage res) { }
			public void RegisterCompleted(string uri, ResponseMessage res) { completed = res; done.Set(); }
			public void RegisterTimeout(string uri) { }
			public void OutboundProceeding(Call call, ResponseMessage res) { }
			public void OutboundCompleted(Call call, ResponseMessage res) { completed = res; done.Set(); }
			/// <summary>
			/// Sends the outbound case through Connected, so uiA.connected fires for the caller
			/// just as uiB.connected does for the callee.
			/// </summary>
			public void OutboundConnected(Call call) { Connected(call); }
			public void OutboundTimeout(Call call) { }
			public void OutboundRedirect(Call orig, Call redirect) { }
		}

		// The sound card of a test UA: keeps every sample played
		class TestPlayer : RTPCallback
		{
			/// <summary>
			/// Boxed shorts; locked here and in Send, which reads the list while delivery may still
			/// be running.
			/// </summary>
			public ArrayList samples = new ArrayList();
			public int DataDelivery(PlayoutFrame frame, ref long nominal)
			{
				lock (samples)
				{
					// AddRange adds the frame sample by sample, so the list ends as one flat
					// sequence of shorts.
					samples.AddRange(frame.Data);
				}
				return 0;
			}
			public int BufferSize() { return 0; }
			public int BufferDelay() { return 0; }
			public bool Playing() { return true; }
		}

		static UA MakeUA(string user, int port, TestUI ui, params AVP[] codecs)
		{
			UAConfig cfg = new UAConfig();
			cfg.SetAddress("sip:" + user + "@127.0.0.1:" + port);
			cfg.userAgent = "BelbeVo test";
			// Each UA gets an RTP window derived from its SIP port: 15102 gives 21020 to 21028, so
			// two UAs in one test never share media ports.
			cfg.RtpPortLow = (ushort)(21000 + (port - 15100) * 10);
			cfg.RtpPortHigh = (ushort)(cfg.RtpPortLow + 8);
			for (int i = 0; i < codecs.Length; i++)
			{
				cfg.AddCodec(codecs[i], i);
			}
			UA ua = new UA(cfg, null, ui);
			// The UDP transport is bound on loopback at the SIP port and added before Start.
			ua.AddTransport(new TransportUDP("127.0.0.1", port, ua));
			ua.Start();
			return ua;
		}

		static Call Dial(UA a, string uri)
		{
			a.Lock();
			// StartCall runs between Lock and Unlock, as AcceptCall, RejectCall, CancelCall,
			// HangUp and Register do in these tests.
			Call call = a.StartCall(uri);
			a.Unlock();
			return call;
		}

		// A calls B, B answers: both sides connected
		void Connect(string uri, out Call ca, out Call cb)
		{
			ca = Dial(a, uri);
			// B must ring first; uiB.ringing then holds B's side of the call.
			Assert.True(uiB.ring.WaitOne(5000));
			cb = uiB.ringing;
			b.Lock();
			Assert.True(b.AcceptCall(cb));
			b.Unlock();
			// Both sides must connect: the caller through OutboundConnected, the callee through
			// Connected.
			Assert.True(uiA.connected.WaitOne(5000));
			Assert.True(uiB.connected.WaitOne(5000));
			// The SDP names the host's own address (TransportUDP.DiscoverLocalAddr): keep the media on loopback
			ca.rtpChannel.UpdateRemote("127.0.0.1", cb.rtpChannel.localPort);
			cb.rtpChannel.UpdateRemote("127.0.0.1", ca.rtpChannel.localPort);
		}

		// A ends the call; B sees it (B's own BYE would go to the host address in A's Contact)
		void HangUp(Call ca)
		{
			a.Lock();
			a.HangUp(ca);
			a.Unlock();
			Assert.True(uiB.hangup.WaitOne(5000));
		}

		static short[] Tone(int n)
		{
			short[] s = new short[n];
			for (int i = 0; i < n; i++)
			{
				// A 440 Hz sine with amplitude 8000 at 8000 samples per second: Tone(8000) lasts
				// one second, Tone(800) a tenth of one.
				s[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000.0));
			}
			return s;
		}

		// Writes the tone into A's out stream as the capture does, 20 ms at a time; returns what B played
		static short[] Send(Call ca, Call cb, short[] tone)
		{
			TestPlayer player = new TestPlayer();
			cb.rtpChannel.inStream.SetCallback(player);
			cb.rtpChannel.inStream.Start();
			// Each chunk is 160 samples, or 320 bytes. The tone length must be a multiple of 160
			// or the last BlockCopy reads past the array and throws: 8000 gives 50 chunks, 800
			// gives 5.
			for (int i = 0; i < tone.Length; i += 160)
			{
				byte[] chunk = new byte[320];
				Buffer.BlockCopy(tone, i * 2, chunk, 0, 320);
				ca.rtpChannel.outStream.Write(chunk, 0, chunk.Length);
				// Paces the writes at real time, 20 ms per chunk.
				Thread.Sleep(20);
			}
			// Leaves time for the last packets to arrive and play out before the samples are read.
			Thread.Sleep(300);
			lock (player.samples)
			{
				// ToArray with typeof(short) needs every element to be a short.
				return (short[])player.samples.ToArray(typeof(short));
			}
		}

		// Signal to error ratio in dB
		static double Snr(short[] sent, short[] got)
		{
			// Compares sample by sample from index 0, so got must be aligned with sent and at
			// least as long.
			double sig = 0, err = 0;
			for (int i = 0; i < sent.Length; i++)
			{
				sig += (double)sent[i] * sent[i];
				err += ((double)sent[i] - got[i]) * (sent[i] - got[i]);
			}
			// The floor of 1 keeps a perfect copy finite: for Tone(8000), sig is about 8000 ×
			// 8000² / 2 = 2.56e11, giving about 114 dB.
			return 10 * Math.Log10(sig / Math.Max(err, 1));
		}

		[Theory]
		[InlineData("PCMU", 30.0)]
		[InlineData("GSM", 15.0)]
		public void CallCarriesAudioAndHangsUp(string codec, double minSnr)
		{
			// Any codec name other than GSM runs PCMU.
			AVP avp = codec == "GSM" ? AVP.GSM : AVP.PCMU;
			a = MakeUA("alice", 15100, uiA, avp);
			b = MakeUA("bob", 15102, uiB, avp);
			Call ca, cb;
			Connect("sip:bob@127.0.0.1:15102", out ca, out cb);
			short[] tone = Tone(8000);
			short[] got = Send(ca, cb, tone);
			// Every sample sent must be played, neither more nor fewer.
			Assert.Equal(tone.Length, got.Length);
			Assert.True(Snr(tone, got) > minSnr, "SNR " + Snr(tone, got));
			Assert.Equal(codec, cb.LatestRxCodec);

			HangUp(ca);
			// After the hangup, B's channel must report that it is down.
			Assert.False(cb.rtpChannel.up);
		}

		[Fact]
		public void ChannelSendsASliceAndPlaysItOut()
		{
			// A channel that sends to itself; the middle 20 ms of three are written
			RTPChannel chan = new RTPChannel(21990, 0, "127.0.0.1", 21990);
			chan.AddCodec(new RTPCodec("PCMU", 0, 0, AVP.GetCodec(0), "PCMU", 8000, 1));
			Assert.True(chan.Start());
			byte[] pcm = new byte[960];
			// Sets the high byte of each little-endian sample in the middle frame, bytes 321 to
			// 639 stepping by 2. Those 160 samples become 0x1000 = 4096 and all others stay 0.
			for (int i = 321; i < 640; i += 2)
			{
				pcm[i] = 0x10;
			}
			// Only bytes 320 to 639 are sent, which is one 20 ms frame.
			chan.outStream.Write(pcm, 320, 320);
			Thread.Sleep(200);
			PlayoutFrame frame = chan.inStream.GetFrame();
			chan.Stop();
			Assert.NotNull(frame);
			// PCMU is lossy, so the played sample is only near 4096.
			Assert.InRange(frame.Data[0], 3900, 4300);
		}

		[Fact]
		public void RejectAndCancel()
		{
			a = MakeUA("alice", 15110, uiA, AVP.PCMU);
			b = MakeUA("bob", 15112, uiB, AVP.PCMU);
			Dial(a, "sip:bob@127.0.0.1:15112");
			Assert.True(uiB.ring.WaitOne(5000));
			b.Lock();
			Assert.True(b.RejectCall(uiB.ringing));
			b.Unlock();
			Assert.True(uiA.done.WaitOne(5000));
			// 603 is the final status that A must see for B's rejection.
			Assert.Equal("603", uiA.completed.status);

			// Cancelled before any answer: the CANCEL waits for the first provisional response
			Call ca = Dial(a, "sip:bob@127.0.0.1:15112");
			a.Lock();
			Assert.True(a.CancelCall(ca));
			a.Unlock();
			Assert.True(uiB.canceled.WaitOne(5000));
			Assert.True(uiB.ringing.canceled);
		}

		[Fact]
		public void CodecNegotiation()
		{
			// A offers PCMU and PCMA, B takes only PCMA, and C takes only GSM.
			a = MakeUA("alice", 15120, uiA, AVP.PCMU, AVP.PCMA);
			b = MakeUA("bob", 15122, uiB, AVP.PCMA);
			c = MakeUA("carol", 15124, new TestUI(), AVP.GSM);
			Call ca, cb;
			Connect("sip:bob@127.0.0.1:15122", out ca, out cb);
			// B's answer must list only payload type 8, the static RTP number of PCMA.
			Assert.Equal("8", ((SIP.SDP.ItemMedia)ca.remoteSDP.FindItem('m', 1)).fmts);
			Send(ca, cb, Tone(800));
			Assert.Equal("PCMA", ca.LatestTxCodec);
			Assert.Equal("PCMA", cb.LatestRxCodec);
			HangUp(ca);

			Dial(a, "sip:carol@127.0.0.1:15124");
			Assert.True(uiA.done.WaitOne(5000));
			// C shares no codec with A, so the INVITE ends in 488 Not Acceptable Here.
			Assert.Equal("488", uiA.completed.status);
		}

		[Fact]
		public void DtmfSendsTelephoneEvent()
		{
			a = MakeUA("alice", 15130, uiA, AVP.PCMU, AVP.TelephoneEvent);
			b = MakeUA("bob", 15132, uiB, AVP.PCMU, AVP.TelephoneEvent);
			Call ca, cb;
			Connect("sip:bob@127.0.0.1:15132", out ca, out cb);
			ca.SendDTMF('5', 100);
			// Polls up to 50 times at 20 ms intervals, one second in all, for the event to reach
			// B.
			for (int i = 0; i < 50 && cb.LatestRxCodec != "telephone-event"; i++)
			{
				Thread.Sleep(20);
			}
			Assert.Equal("telephone-event", cb.LatestRxCodec);

			// The key itself, as it goes out on the wire
			RTPPacket pkt;
			// A bare UDP socket on 21999 receives A's RTP once UpdateRemote points the channel
			// there.
			using (UdpClient wire = new UdpClient(new IPEndPoint(IPAddress.Loopback, 21999)))
			{
				wire.Client.ReceiveTimeout = 5000;
				ca.rtpChannel.UpdateRemote("127.0.0.1", 21999);
				ca.SendDTMF('#', 100);
				IPEndPoint from = null;
				pkt = RTPPacket.Parse(wire.Receive(ref from));
			}
			// The first payload byte is the event code, 11 for '#'. Bytes 2 and 3 hold the
			// big-endian duration: 800 timestamp units is 100 ms at 8000 Hz.
			Assert.Equal(101u, pkt.type);
			Assert.Equal(11, pkt.payload[0]);
			Assert.Equal(800, (pkt.payload[2] << 8) + pkt.payload[3]);
			HangUp(ca);
		}

		[Fact]
		public void HostNameAndLocalAddress()
		{
			a = MakeUA("alice", 15140, uiA, AVP.PCMU);
			b = MakeUA("bob", 15142, uiB, AVP.PCMU);
			// Loopback needs no NAT handling, and localhost must resolve to the loopback address.
			Assert.False(a.ShouldNAT("127.0.0.1", "udp"));
			Assert.Equal(IPAddress.Loopback, a.SRVLookup("localhost", "udp"));
			Dial(a, "sip:bob@localhost:15142");
			Assert.True(uiB.ring.WaitOne(5000));
		}

		[Fact]
		public void ResolverAsksItsServer()
		{
			using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 53)))
			{
				// The server returns the query as a reply without answers
				new Thread(delegate()
				{
					try
					{
						IPEndPoint from = null;
						byte[] query = server.Receive(ref from);
						// The top bit of byte 2 in a DNS header is the QR flag; setting it turns
						// the echoed query into a response with no answers.
						query[2] |= 0x80;
						server.Send(query, query.Length, from);
					}
					catch (Exception) { }
				}).Start();
				SIP.DNS.Request req = new SIP.DNS.Request(7);
				req.question = new SIP.DNS.Question("example.com", SIP.DNS.Question.Type.A, SIP.DNS.Question.Class.IN);
				// qdcount is set by hand to match the single question.
				req.header.qdcount = 1;
				SIP.DNS.Response res = new SIP.DNS.Resolver("127.0.0.1").Query(req);
				Assert.False(res.header.query);
				// The name comes back split into its labels.
				Assert.Equal(new string[] { "example", "com" }, ((SIP.DNS.Question)res.questions[0]).qname);
			}
		}

		[Fact]
		public void RegisterAnswersDigestChallenge()
		{
			using (UdpClient registrar = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15150)))
			{
				// A Receive that gets nothing within 5 s throws instead of hanging the test.
				registrar.Client.ReceiveTimeout = 5000;
				a = MakeUA("alice", 15152, uiA, AVP.PCMU);
				a.config.AddAuthorization("example.com", "alice", "secret");
				// ForceProxy sends the REGISTER to the socket on 15150.
				a.config.proxy = new Proxy("127.0.0.1", 15150);
				a.config.ForceProxy = true;
				a.Lock();
				a.Register("sip:alice@127.0.0.1");
				a.Unlock();

				IPEndPoint from = null;
				RequestMessage req = (RequestMessage)Message.Parse(registrar.Receive(ref from));
				// The first REGISTER carries no credentials.
				Assert.Null(req.FindHeader(Header.HeaderType.Authorization, 1));
				UAS uas = Uas();
				// The response is built from the received request, so its Via, Call-ID and CSeq
				// match A's transaction; the challenge header is appended to it.
				Reply(uas.BuildResponse("401", "Unauthorized", req), "WWW-Authenticate: Digest realm=\"example.com\", nonce=\"4f2a\", qop=\"auth\", algorithm=MD5", registrar, from);

				req = (RequestMessage)Message.Parse(registrar.Receive(ref from));
				AuthorizationDigestHeader auth = (AuthorizationDigestHeader)req.FindHeader(Header.HeaderType.Authorization, 1);
				Assert.Equal("alice", auth.username);
				// Digest with qop=auth is MD5(HA1:nonce:nc:cnonce:qop:HA2), where HA1 =
				// MD5(user:realm:password) and HA2 = MD5(method:request-URI). nc, cnonce and qop
				// are read from A's own header.
				Assert.Equal(Md5(Md5("alice:example.com:secret") + ":4f2a:" + auth.nonceCount + ":" + auth.cnonce + ":" + auth.qop + ":" + Md5("REGISTER:" + req.reqURI)), auth.response);
				// A proxy on the way challenges as well
				Reply(uas.BuildResponse("407", "Proxy Authentication Required", req), "Proxy-Authenticate: Digest realm=\"example.com\", nonce=\"5e1b\", qop=\"auth,auth-int\", algorithm=MD5", registrar, from);
				req = (RequestMessage)Message.Parse(registrar.Receive(ref from));
				ProxyAuthorizationDigestHeader pauth = (ProxyAuthorizationDigestHeader)req.FindHeader(Header.HeaderType.ProxyAuthorization, 1);
				// The 407 offers auth,auth-int, but the expected hash uses HA2 without a body
				// digest, so it matches only if A answered with qop auth.
				Assert.Equal(Md5(Md5("alice:example.com:secret") + ":5e1b:" + pauth.nonceCount + ":" + pauth.cnonce + ":" + pauth.qop + ":" + Md5("REGISTER:" + req.reqURI)), pauth.response);
				Reply(uas.BuildResponse("200", "OK", req), null, registrar, from);
				Assert.True(uiA.done.WaitOne(5000));
				Assert.Equal("200", uiA.completed.status);
				Assert.Equal(1, a.regs.Find("sip:alice@127.0.0.1").state);
			}
		}

		[Fact]
		public void AckFollowsEveryRecordRoute()
		{
			// This socket is the nearest proxy: its Record-Route comes last in the 200.
			using (UdpClient proxy = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15170)))
			{
				proxy.Client.ReceiveTimeout = 5000;
				a = MakeUA("alice", 15172, uiA, AVP.PCMU);
				UACTrans t = new UACTrans(a);
				// initReq is set before SendAck is called.
				t.initReq = (RequestMessage)Message.Parse(Invite());
				ResponseMessage res = Uas().BuildResponse("200", "OK", t.initReq);
				res.AddHeaderLast(Header.Parse("Record-Route: <sip:127.0.0.1:15174;lr>"));
				res.AddHeaderLast(Header.Parse("Record-Route: <sip:127.0.0.1:15170;lr>"));
				Assert.True(t.SendAck(res));

				// The route set is the Record-Route headers reversed: the nearest proxy gets the ACK
				IPEndPoint from = null;
				RequestMessage ack = (RequestMessage)Message.Parse(proxy.Receive(ref from));
				Assert.Equal(15170, ((URI)((RouteHeader)ack.FindHeader(Header.HeaderType.Route, 1)).routes[0]).Port);
				Assert.Equal(15174, ((URI)((RouteHeader)ack.FindHeader(Header.HeaderType.Route, 2)).routes[0]).Port);
			}
		}

		[Fact]
		public void NonInviteGetsItsFinalResponseAfterAProvisionalOne()
		{
			a = MakeUA("alice", 15182, uiA, AVP.PCMU);
			RequestMessage reg = (RequestMessage)Message.Parse(Encoding.ASCII.GetBytes("REGISTER sip:127.0.0.1 SIP/2.0\r\n"
				+ "Via: SIP/2.0/UDP 127.0.0.1:15180;branch=z9hG4bKr1\r\nFrom: <sip:bob@127.0.0.1>;tag=1\r\n"
				+ "To: <sip:bob@127.0.0.1>\r\nCall-ID: r1\r\nCSeq: 1 REGISTER\r\nContent-Length: 0\r\n\r\n"));
			UASTrans t = new UASTrans(a);
			a.Lock();
			t.RemoteRequest(reg);
			// Both sends must succeed on one non-INVITE server transaction: a 100 first, then the
			// final 200.
			Assert.True(t.LocalResponse(a.uas.BuildResponse("100", "Trying", reg)));
			Assert.True(t.LocalResponse(a.uas.BuildResponse("200", "OK", reg)));
			a.Unlock();
		}

		[Fact]
		public void FailedInviteLeavesNoCallBehind()
		{
			a = MakeUA("alice", 15190, uiA, AVP.PCMU);
			// A proxy on port 0: the transport can send nothing there
			a.config.proxy = new Proxy("127.0.0.1", 0);
			a.config.ForceProxy = true;
			a.Lock();
			// StartCall must throw TransportException, and the checks below require that no call
			// and no transaction are left after it.
			Assert.Throws<TransportException>(delegate { a.StartCall("sip:bob@127.0.0.1:15192"); });
			a.Unlock();
			Assert.Null(a.FindCallByTransaction(0));
			Assert.Equal("Server transactions: 0\nClient transactions: 0\n", a.transactions.Status);
		}

		// A scheduled event: fires, and throws when it should fail
		class Event : SchedCallback
		{
			public bool fail;
			public AutoResetEvent fired = new AutoResetEvent(false);
			/// <summary>
			/// fired is set before the throw, so a failing event still signals.
			/// </summary>
			public void Callback(object arg, Scheduler scheduler) { fired.Set(); if (fail) throw new InvalidOperationException("test"); }
		}

		[Fact]
		public void SchedulerGoesOnAfterAFailedEvent()
		{
			a = MakeUA("alice", 15194, uiA, AVP.PCMU);
			Event failing = new Event(), next = new Event();
			failing.fail = true;
			// The failing event runs now; the next one, 100 ms later, must still fire.
			a.sched.ScheduleEvent(DateTime.Now, failing, null);
			a.sched.ScheduleEvent(DateTime.Now.AddMilliseconds(100), next, null);
			Assert.True(next.fired.WaitOne(5000));
		}

		static string Options(int port, string callId)
		{
			// Via names TCP and the given port; the branch and the Call-ID both derive from
			// callId, so each request is distinct.
			return "OPTIONS sip:alice@127.0.0.1:15160 SIP/2.0\r\nVia: SIP/2.0/TCP 127.0.0.1:" + port + ";branch=z9hG4bK" + callId
				+ "\r\nFrom: <sip:bob@127.0.0.1>;tag=1\r\nTo: <sip:alice@127.0.0.1>\r\nCall-ID: " + callId
				+ "\r\nCSeq: 1 OPTIONS\r\nContent-Length: 0\r\n\r\n";
		}

		// Sends the requests over a new TCP connection; returns what comes back up to the last Call-ID
		static string OverTcp(string[] callIds)
		{
			// Port 0 lets the OS pick the local port, and Options puts that port in the Via.
			using (TcpClient peer = new TcpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				peer.Client.ReceiveTimeout = 5000;
				peer.Connect(IPAddress.Loopback, 15160);
				string req = "", got = "";
				foreach (string id in callIds)
				{
					req += Options(((IPEndPoint)peer.Client.LocalEndPoint).Port, id);
				}
				// All requests go out in one write; req.Length equals the byte count because the
				// text is ASCII.
				peer.GetStream().Write(Encoding.ASCII.GetBytes(req), 0, req.Length);
				byte[] buf = new byte[4096];
				int n = 1;
				// Reads until the last Call-ID appears or the peer closes (Read returns 0); when
				// the 5 s receive timeout passes, Read throws instead.
				while (n > 0 && got.IndexOf("Call-ID: " + callIds[callIds.Length - 1]) < 0)
				{
					n = peer.GetStream().Read(buf, 0, buf.Length);
					got += Encoding.ASCII.GetString(buf, 0, n);
				}
				return got;
			}
		}

		[Fact]
		public void TcpAnswersBackToBackRequestsAndNewConnections()
		{
			UAConfig cfg = new UAConfig();
			cfg.SetAddress("sip:alice@127.0.0.1:15160");
			a = new UA(cfg, null, uiA);
			a.AddTransport(new TransportTCP("127.0.0.1", 15160, a));
			a.Start();
			// Two requests in one write: both answered, and nothing but SIP on the stream
			string got = OverTcp(new string[] { "t1", "t2" });
			// The stream must begin with a status line, so nothing comes before the first
			// response.
			Assert.StartsWith("SIP/2.0 200", got);
			Assert.Contains("Call-ID: t1", got);
			// After that connection closed, a new one is answered
			Thread.Sleep(300);
			Assert.Contains("Call-ID: t3", OverTcp(new string[] { "t3" }));
		}

		static void Reply(ResponseMessage res, string extra, UdpClient sock, IPEndPoint to)
		{
			// extra is one header line added after the others; null adds nothing.
			if (extra != null)
			{
				res.AddHeaderLast(Header.Parse(extra));
			}
			byte[] data = res.Assemble();
			sock.Send(data, data.Length, to);
		}

		static string Md5(string s)
		{
			// Hex of the MD5 over the ASCII bytes, the form that the digest hashes combine.
			return Util.ToHex(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(s)));
		}
	}
}
