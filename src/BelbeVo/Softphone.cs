using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

using BelbeVo.Debug;
using BelbeVo.Entities;
using BelbeVo.Settings;
using SIP;

namespace BelbeVo
{
	/// <summary>
	/// The softphone engine between the main window and the SIP stack. It sets up the user agent
	/// and the sound device from the settings, and turns the stack's events into rings and state
	/// messages. One call at a time.
	/// </summary>
	internal class Softphone : SIP.UICallback
	{
		public SIP.UA SipUA;
		public SIP.Call Call;
		public SIP.AudioDevice Audio;
		public SIP.Filters.Gain CaptureGainFilter = new SIP.Filters.Gain();
		public SIP.Filters.Gain PlaybackGainFilter = new SIP.Filters.Gain();
		// Set when the service is asked to call this PC back: that call is answered at once.
		public bool AcceptIncomingSIP = false;
		public ArrayList MissedCallList = new ArrayList();

		public RingTone InbRing = new RingTone(440, 1000, 2000);
		public RingTone OutbRing = new RingTone(425, 1000, 4000);
		public RingTone BusyRing = new RingTone(425, 500, 500);

		public event SIPStateChangeHandler StateChange;

		private Form form;
		private MyDebug D;

		/// <summary>
		/// Returns 0 when ready, -1 when the SIP port is taken, -2 when the sound device cannot be
		/// opened and -3 when DirectSound is missing.
		/// </summary>
		public int initSoftPhone(Form form, bool enableSip, string version)
		{
			this.form = form;
			D = MyDebug.GetInstance();

			int port = 5060;
			if (RegistrySetting.SipPort != string.Empty)
			{
				port = Int32.Parse(RegistrySetting.SipPort);
			}
			// Another softphone on the port: exclusive, since Mono would share it otherwise.
			Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			probe.ExclusiveAddressUse = true;
			try
			{
				probe.Bind(new IPEndPoint(IPAddress.Any, port));
			}
			catch (SocketException)
			{
				D.Write("SIP port " + port + " is taken");
				return -1;
			}
			finally
			{
				probe.Close();
			}

			AccountInfo accountInfo = AccountInfo.GetInstance();
			UAConfig config = new UAConfig();
			// Without the account (service out of reach) the UA goes by this computer's name.
			config.SetAddress("sip:" + (accountInfo.RegisterAddress != string.Empty ? accountInfo.RegisterAddress : Dns.GetHostName()));
			config.userAgent = "EltaRex/" + version;
			// DTMF goes out as telephone-event packets (RTPOutStream.SendDTMF), so that is offered too.
			config.AddCodec(RTP.AVP.TelephoneEvent, 100);
			if (RegistrySetting.RtpPortLow != string.Empty && RegistrySetting.RtpPortHigh != string.Empty)
			{
				config.RtpPortLow = UInt16.Parse(RegistrySetting.RtpPortLow);
				config.RtpPortHigh = UInt16.Parse(RegistrySetting.RtpPortHigh);
			}
			if (RegistrySetting.UseSipProxy && RegistrySetting.SipProxy != string.Empty)
			{
				Address proxy = Address.Parse(RegistrySetting.SipProxy);
				config.proxy = new Proxy(proxy.host, proxy.port);
			}
			if (RegistrySetting.UseSipAuth)
			{
				// The registrar's realm is taken to be the domain of the SIP address.
				string secret = RegistrySetting.SipAuth != string.Empty ? RegistrySetting.SipAuth : accountInfo.Password;
				config.AddAuthorization(config.address.host, config.address.user, secret);
			}
			if (RegistrySetting.LogMessages == "true")
			{
				config.logMessages = Path.Combine(Application.StartupPath, "sipmessages.log");
			}
			if (RegistrySetting.LogSIP == "true")
			{
				config.logFile = Path.Combine(Application.StartupPath, "sip.log");
			}
			// On failure the service gives a message instead of an address.
			string publicIP = WebServiceHandler.GetInstance().getMyPublicIP();
			try
			{
				IPAddress.Parse(publicIP);
				config.natIP = publicIP;
			}
			catch (FormatException)
			{
				D.Write("No public IP: " + publicIP);
			}

			SipUA = new UA(config, null, this);
			SipUA.AddTransport(new TransportUDP("0.0.0.0", port, SipUA));

			try
			{
				Audio = new AudioDevice(form);
				if (!Audio.SetDevice(
					DeviceGuid(RegistrySetting.OutputDev),
					DeviceGuid(RegistrySetting.InputDev),
					RegistrySetting.EchoCanceling))
				{
					return -2;
				}
			}
			catch (FileNotFoundException e)
			{
				D.Write("DirectSound not found: " + e.Message);
				return -3;
			}
			Audio.AddCaptureFilter(CaptureGainFilter);
			Audio.AddPlaybackFilter(PlaybackGainFilter);

			if (enableSip)
			{
				SipUA.Start();
			}
			return 0;
		}

		/// <summary>
		/// The saved device; no GUID opens the default device.
		/// </summary>
		private static Guid DeviceGuid(string saved)
		{
			return saved == string.Empty ? Guid.Empty : new Guid(saved);
		}

		public void TellStateChange(string message)
		{
			TellStateChange(message, false);
		}

		/// <summary>
		/// The event runs on the window's thread when there is one.
		/// </summary>
		private void TellStateChange(string message, bool hangup)
		{
			SIPStateChangeHandler handler = StateChange;
			if (handler == null)
			{
				return;
			}
			SIPStateChangeEventArg arg = new SIPStateChangeEventArg(message, hangup);
			if (form != null && form.IsHandleCreated)
			{
				form.BeginInvoke(handler, new object[] {this, arg});
			}
			else
			{
				handler(this, arg);
			}
		}

		public void PlayDTMF(char key)
		{
			SIP.Call call = Call;
			if (call != null)
			{
				call.SendDTMF(key, 100);
			}
		}

		public void Cleanup(object sender, EventArgs e)
		{
			SipUA.Lock();
			SipUA.Stop();
			SipUA.Unlock();
			Audio.Stop();
		}

		/// <summary>
		/// The captured sound goes out on the call's RTP stream, and what comes in plays.
		/// </summary>
		private void StartAudio(SIP.Call call)
		{
			InbRing.StopRing();
			OutbRing.StopRing();
			Audio.Start(call.rtpChannel.outStream);
			call.rtpChannel.inStream.SetCallback(Audio.Playback);
			call.rtpChannel.inStream.Start();
		}

		/// <summary>
		/// The caller's number (user part), by which the main window finds the contact.
		/// </summary>
		private static string Caller(SIP.Call call)
		{
			Address from = Address.Parse(call.remoteAddr);
			return from.user != null ? from.user : call.remoteAddr;
		}

		// UICallback

		public void UAOutput(string message)
		{
			D.Write(message);
		}

		public bool Ring(SIP.Call call)
		{
			if (Call != null)
			{
				D.Write("Busy, refusing call from " + call.remoteAddr);
				return false;
			}
			Call = call;
			if (AcceptIncomingSIP)
			{
				// The service's call back to this PC.
				AcceptIncomingSIP = false;
				TellStateChange("Establishing call...");
				SipUA.AcceptCall(call);
				return true;
			}
			InbRing.Ring();
			TellStateChange("Incoming call: " + Caller(call) + " Answer?");
			return true;
		}

		public void Hangup(SIP.Call call)
		{
			// UA.RemoteHangup has ended the call's RTP already
			Audio.Stop();
			Call = null;
			TellStateChange("Call ended", true);
		}

		public void Connected(SIP.Call call)
		{
			StartAudio(call);
			TellStateChange("Connected");
		}

		public void Canceled(SIP.Call call)
		{
			InbRing.StopRing();
			if (Call == call)
			{
				Call = null;
			}
			if (call.accepted)
			{
				return;
			}
			FromHeader from = (FromHeader)call.invite.FindHeader(Header.HeaderType.From, 1);
			MissedCallList.Add(new MissedSIPCall(from.from.displayName, call.remoteAddr));
			TellStateChange("Missed call from " + Caller(call), true);
		}

		public void Authenticate(string realm)
		{
			D.Write("Authentication asked for realm " + realm);
		}

		public void OptionsCompleted(ResponseMessage res)
		{
			D.Write("OPTIONS completed: " + res.status);
		}

		public void InboundIM(RequestMessage msg)
		{
			D.Write("Instant message ignored");
		}

		public void SendIMCompleted(ResponseMessage res)
		{
			D.Write("MESSAGE completed: " + res.status);
		}

		public void RegisterCompleted(string uri, ResponseMessage res)
		{
			if (res != null && res.status == "200")
			{
				TellStateChange("Registered " + uri);
			}
			else
			{
				TellStateChange("Registration failed" + (res != null ? ": " + res.status + " " + res.reason : ""));
			}
		}

		public void RegisterTimeout(string uri)
		{
			TellStateChange("Registration timed out");
		}

		public void OutboundProceeding(SIP.Call call, ResponseMessage res)
		{
			if (res.status == "180" || res.status == "183")
			{
				OutbRing.Ring();
				TellStateChange("Ringing...");
			}
		}

		public void OutboundCompleted(SIP.Call call, ResponseMessage res)
		{
			OutbRing.StopRing();
			if (Call == call)
			{
				Call = null;
			}
			if (call.canceled)
			{
				return;
			}
			BusyRing.Ring();
			TellStateChange(res.status + " " + res.reason, true);
		}

		public void OutboundConnected(SIP.Call call)
		{
			StartAudio(call);
			TellStateChange("Connected");
		}

		public void OutboundTimeout(SIP.Call call)
		{
			OutbRing.StopRing();
			if (Call == call)
			{
				Call = null;
			}
			TellStateChange("No answer", true);
		}

		public void OutboundRedirect(SIP.Call orig, SIP.Call redirect)
		{
			D.Write("Call redirected to " + redirect.remoteAddr);
			if (Call == orig)
			{
				Call = redirect;
			}
		}
	}
}
