using System;
using System.IO;
using System.Text;
using SIP;
using Xunit;

namespace BelbeVo.Tests
{
	public class SipTests
	{
		const string Sdp = "v=0\r\no=none 0 0 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 21000 RTP/AVP 0 3\r\na=rtpmap:0 PCMU/8000\r\na=rtpmap:3 GSM/8000\r\n";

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
			ViaHeader via = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 1);
			Assert.Equal("127.0.0.1", via.entries[0].host);
			Assert.Equal("15100", via.entries[0].hostPort);
			Assert.Equal("UDP", via.entries[0].trans);
			Assert.Equal("z9hG4bK776asdhds", via.entries[0].FindParameter("branch").val);
			Assert.Equal("127.0.0.2", via.entries[0].FindParameter("received").val);
			Assert.Null(via.entries[0].FindParameter("rport").val);
			ViaHeader via2 = (ViaHeader)req.FindHeader(Header.HeaderType.Via, 2);
			Assert.Equal(2, via2.entries.Length);
			Assert.Equal("TCP", via2.entries[0].trans);
			Assert.Null(via2.entries[0].hostPort);
			Assert.Equal("[::1]", via2.entries[1].host);
			Assert.Equal("15102", via2.entries[1].hostPort);
			Assert.Equal("sip:alice@127.0.0.1:15100", ((ContactHeader)req.FindHeader(Header.HeaderType.Contact, 1)).contacts[0].contact.uri);
			Assert.Equal("INVITE", ((CSeqHeader)req.FindHeader(Header.HeaderType.CSeq, 1)).method);
			Assert.Equal("21000", ((SIP.SDP.ItemMedia)req.sdp.FindItem('m', 1)).port);

			// The transport fills rport in; the response returns every Via as it stands
			via.entries[0].FindParameter("rport").val = "15100";
			ResponseMessage res = BuildResponse(req);
			ResponseMessage back = (ResponseMessage)Message.Parse(res.Assemble());
			ViaHeader rvia = (ViaHeader)back.FindHeader(Header.HeaderType.Via, 1);
			Assert.Equal("SIP/2.0/UDP 127.0.0.1:15100;branch=z9hG4bK776asdhds;received=127.0.0.2;rport=15100", rvia.entries[0].ToString());
			Assert.Equal("[::1]", ((ViaHeader)back.FindHeader(Header.HeaderType.Via, 2)).entries[1].host);
			Assert.Equal("200", back.status);
		}

		static ResponseMessage BuildResponse(RequestMessage req)
		{
			ResponseMessage res = new ResponseMessage("SIP/2.0", "200", "OK");
			Header h;
			for (int i = 1; (h = req.FindHeader(Header.HeaderType.Via, i)) != null; i++)
			{
				res.AddHeaderLast(h);
			}
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.To, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.From, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.CallId, 1));
			res.AddHeaderLast(req.FindHeader(Header.HeaderType.CSeq, 1));
			return res;
		}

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
		}

		[Fact]
		public void LoggersWriteTheirFiles()
		{
			string log = Path.GetFullPath("sip-test.log");
			string msgs = Path.GetFullPath("sip-test-messages.log");
			File.Delete(log);
			File.Delete(msgs);
			Logger.AddModule(new FileLog(log));
			Logger.Log(LogLevel.NOTICE, "notice line");
			Logger.Debug("debug line");
			string text = File.ReadAllText(log);
			Assert.Contains("NOTICE: notice line", text);
			Assert.Contains("DEBUG: debug line", text);

			MessageLogger ml = new MessageLogger(msgs);
			RequestMessage req = (RequestMessage)Message.Parse(Invite());
			ml.LogSent(req);
			ml.LogReceived(Unauthorized());
			text = File.ReadAllText(msgs);
			Assert.True(text.IndexOf("Sent") < text.IndexOf("INVITE sip:bob@127.0.0.1:15101 SIP/2.0"));
			Assert.Contains("m=audio 21000 RTP/AVP 0 3", text);
			Assert.True(text.IndexOf("Received") < text.IndexOf("SIP/2.0 401 Unauthorized"));
			Assert.True(text.IndexOf("INVITE") < text.IndexOf("401"));
		}
	}
}
