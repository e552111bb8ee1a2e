using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SIP;

namespace RTP
{
	/// <summary>
	/// The RTP session of one call: a UDP port, the codecs both sides agreed on, the stream the
	/// audio capture writes into and the stream that plays what arrives.
	/// </summary>
	public class RTPChannel
	{
		public int localPort;
		public int localPortLow;
		public int localPortHigh;
		public bool up;
		public RTPInputStream inStream;
		public RTPOutStream outStream;

		ArrayList codecs;
		IPEndPoint remote;
		Socket sock;
		Thread thread;

		/// <summary>
		/// rtcpPort is kept for the RTCP session, which is not sent.
		/// </summary>
		public RTPChannel(int localPort, int rtcpPort, string remoteAddr, int remotePort)
		{
			this.localPort = localPort;
			localPortLow = 0;
			localPortHigh = 0;
			up = false;
			codecs = new ArrayList();
			inStream = new RTPInputStream(this);
			outStream = new RTPOutStream(this);
			UpdateRemote(remoteAddr, remotePort);
		}

		/// <summary>
		/// Binds the local port (the first free even one from localPortLow to localPortHigh, any
		/// when they are 0) and starts receiving.
		/// </summary>
		public bool Start()
		{
			lock (this)
			{
				if (up)
					return true;
				int low = localPort, high = localPort;
				if (localPort == 0 && localPortLow > 0)
				{
					low = localPortLow;
					high = localPortHigh >= localPortLow ? localPortHigh : localPortLow;
				}
				for (int port = low; port <= high; port += 2)
				{
					Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					try
					{
						s.Bind(new IPEndPoint(IPAddress.Any, port));
						sock = s;
						break;
					}
					catch (SocketException)
					{
						s.Close();
					}
				}
				if (sock == null)
				{
					Logger.Log(LogLevel.ERROR, "No free RTP port from " + low + " to " + high);
					return false;
				}
				localPort = ((IPEndPoint)sock.LocalEndPoint).Port;
				up = true;
				thread = new Thread(new ThreadStart(ReceiveThread));
				thread.Name = "RTP receive thread";
				thread.IsBackground = true;
				thread.Start();
				Logger.Debug("RTP channel up on port " + localPort);
				return true;
			}
		}

		public void Stop()
		{
			lock (this)
			{
				up = false;
				if (sock != null)
				{
					sock.Close();
					sock = null;
				}
			}
			inStream.Stop();
		}

		void ReceiveThread()
		{
			Socket s = sock;
			byte[] buf = new byte[2048];
			EndPoint from = new IPEndPoint(IPAddress.Any, 0);
			while (up)
			{
				int len;
				try
				{
					len = s.ReceiveFrom(buf, ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					break;
				}
				byte[] data = new byte[len];
				Array.Copy(buf, data, len);
				RTPPacket pkt = RTPPacket.Parse(data);
				if (pkt != null)
				{
					pkt.received = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
					inStream.Process(pkt);
				}
			}
		}

		public void UpdateRemote(string addr, int port)
		{
			IPAddress ip;
			try
			{
				ip = IPAddress.Parse(addr);
			}
			catch (FormatException)
			{
				IPHostEntry host = Dns.GetHostEntry(addr);
				ip = host.AddressList[0];
			}
			lock (this)
			{
				remote = new IPEndPoint(ip, port);
			}
		}

		public void SendRTP(byte[] data)
		{
			lock (this)
			{
				if (!up || remote.Port == 0 || remote.Address.Equals(IPAddress.Any))
					return;
				try
				{
					sock.SendTo(data, remote);
				}
				catch (SocketException e)
				{
					Logger.Debug("RTP send failed: " + e.Message);
				}
			}
		}

		public void AddCodec(RTPCodec codec)
		{
			lock (codecs)
			{
				codecs.Add(codec);
			}
		}

		/// <summary>
		/// The codec that packets of payload type arrive in.
		/// </summary>
		public RTPCodec InboundCodec(int type)
		{
			lock (codecs)
			{
				foreach (RTPCodec c in codecs)
				{
					if (c.type == type)
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// The first audio codec, in our order, that the remote side takes.
		/// </summary>
		public RTPCodec OutboundCodec()
		{
			lock (codecs)
			{
				foreach (RTPCodec c in codecs)
				{
					if (c.outboundType >= 0 && c.codec != null && c.codec.Outbound())
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// The codec of that name if the remote side takes it.
		/// </summary>
		public RTPCodec SpecificCodec(string name)
		{
			lock (codecs)
			{
				foreach (RTPCodec c in codecs)
				{
					if (c.outboundType >= 0 && c.name.ToLower().Equals(name.ToLower()))
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Sets the payload number the remote side wants avp sent under.
		/// </summary>
		public void MapOutboundCodec(AVP avp, int payloadType)
		{
			lock (codecs)
			{
				foreach (RTPCodec c in codecs)
				{
					if (c.name.ToLower().Equals(avp.name.ToLower()))
						c.outboundType = payloadType;
				}
			}
		}

		public void SendDTMF(char key, int ms)
		{
			outStream.SendDTMF(key, ms);
		}

		public string LatestRxCodec
		{
			get
			{
				return inStream.LatestCodec;
			}
		}

		public string LatestTxCodec
		{
			get
			{
				return outStream.LatestCodec;
			}
		}
	}
}
