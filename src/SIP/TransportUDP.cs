using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace SIP {

	/// <summary>
	/// UDP transport
	/// </summary>
	public class TransportUDP : Transport {

		// The datagram socket and callback
		private Socket sock;
		private AsyncCallback recvCallback;
		private Mutex mutex;

		// The User-Agent
		private UA ua;

		// UDP-state
		public class AsyncUDPSocket {
			public Socket sock;
			public byte[] buffer; // Receive buffer
			public EndPoint remote; // The address data was received from

			public AsyncUDPSocket() {
				buffer = new byte[65535];
				remote = new IPEndPoint(0, 0);
			}
		}

		/// <summary>
		/// Create a transport. This function may not block.
		/// </summary>
		public TransportUDP(string iface, int port, UA ua) {
			this.iface = iface;
			this.port = port;
			this.protocol = "udp";
			this.ua = ua;
			this.sock = null;
			this.recvCallback = new AsyncCallback(AsyncRecvCallback);
			this.mutex = new Mutex();
		}

		/// <summary>
		/// Is the transport reliable?
		/// </summary>
		public override bool Reliable {
			get {
				return false;
			}
		}

		/// <summary>
		/// Check if this transport handles the specified port.
		/// </summary>
		/// <param name="port">The port to check.</param>
		/// <returns>True if port is handled, false otherwise.</returns>
		public override bool HandlesPort(int port) {
			return true;
		}

		/// <summary>
		/// Get the port this transport listens to.
		/// </summary>
		public override int LocalPort {
			get {
				return ((IPEndPoint) sock.LocalEndPoint).Port;
			}
		}

		/// <summary>
		/// Lock access to the transport.
		/// </summary>
		public void Lock() {
			mutex.WaitOne();
		}

		/// <summary>
		/// Unlock access to the transport.
		/// </summary>
		public void Unlock() {
			mutex.ReleaseMutex();
		}

		/// <summary>
		/// Discover the local address for a given destination.
		/// </summary>
		/// <param name="remoteAddr">The destination to get the local address for.</param>
		/// <returns>The local address.</returns>
		public static string DiscoverLocalAddr(string remoteAddr) {
			return Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
		}

		/// <summary>
		/// An asynchronous receive has finished.
		/// </summary>
		/// <param name="ar">The I/O asynchronous result.</param>
		public void AsyncRecvCallback(IAsyncResult ar) {
			int recvSize = 0;
			bool exception = false;
			this.Lock();

			AsyncUDPSocket @async = (AsyncUDPSocket) ar.AsyncState;
			try {
				recvSize = @async.sock.EndReceiveFrom(ar, ref @async.remote);
				Logger.Debug("Remote endpoint: " + @async.remote);
			} catch(SocketException e) {
				Logger.Debug("Exception: " + e);
				exception = true;
			} catch (ObjectDisposedException) {
				this.Unlock();
				return;
			}

			if (!exception) {
				byte[] msg;
				msg = new byte[recvSize];
				Array.Copy(@async.buffer, msg, recvSize);

				try {
					Message mess = Message.Parse(msg);
					
					if (mess.type == Message.MessageType.Request) {
						RequestMessage req;
						ViaHeader via;
						IPHostEntry vhost;
						HeaderParam hp;

						req = (RequestMessage) mess;
						via = (ViaHeader) req.FindHeader(Header.HeaderType.Via, 1);
						if (via == null) {
							Logger.Log(LogLevel.NOTICE, "Request without Via-header");
							AsyncRecvStart();
							this.Unlock();
							return;
						}

						/*
						 * We need to find the received address.
						 */
						vhost = ua.resolver.ResolveA(via.entries[0].host);
						if (vhost == null || vhost.AddressList.Length <= 0) {
							Logger.Log(LogLevel.NOTICE, "Unresolvable host '" + via.entries[0].host + "' in Via-header");
							AsyncRecvStart();
							this.Unlock();
							return;
						}

						/*
						 * If the received address and Via:s address differ, add received
						 * parameter with the received address.
						 */
						if (!vhost.AddressList[0].Equals(((IPEndPoint)@async.remote).Address)) {
							via.entries[0].AddParameter("received", ((IPEndPoint)@async.remote).Address.ToString());
							Logger.Debug("Setting received parameter to: " + ((IPEndPoint)@async.remote).Address.ToString());
						}

						/*
						 * Add rport-parameter, see RFC3581
						 */
						hp = via.entries[0].FindParameter("rport");
						if (hp != null && hp.val == null) {
							hp.val = ((IPEndPoint)@async.remote).Port.ToString();
							Logger.Debug("Setting rport to '" + hp.val + "'");
						}

						Logger.Log(LogLevel.DEBUG, "---> " + req.method + " " + req.reqURI + " " + req.sipVer);
					} else {
						ResponseMessage res;

						res = (ResponseMessage) mess;
						Logger.Log(LogLevel.DEBUG, "---> " + res.sipVer + " " + res.status + " " + res.reason);
					}
					this.Unlock();

					mess.received = DateTime.Now;

					ua.Lock();
					ua.transactions.HandleRemoteMessage(mess);
					ua.Unlock();

					this.Lock();
				} catch(InvalidMessageException) {
					Logger.Log(LogLevel.NOTICE, "Invalid SIP message");
				} catch(IncompleteMessageException) {
					Logger.Log(LogLevel.NOTICE, "Incomplete SIP message");
				}
			} else {
				Logger.Debug("Receive exception");
			}

			AsyncRecvStart();
			this.Unlock();
		}

		/// <summary>
		/// Setup the socket for an asynchronous receive.
		/// </summary>
		/// <returns>See the start() function.</returns>
		private bool AsyncRecvStart() {
			AsyncUDPSocket @async = new AsyncUDPSocket();
			@async.sock = sock;
			int attempts = 10;

			if (sock == null) {
				return false;
			}

			while(attempts > 0) {
				try {
					sock.BeginReceiveFrom(@async.buffer, 0, @async.buffer.Length, SocketFlags.None, ref @async.remote, recvCallback, @async);
					break;
				} catch (SocketException) {
					// Rinse, lather, repeat
					attempts--;
				}
			}
			return true;
		}

		/// <summary>
		/// Start the transport on the specified local interface.
		/// </summary>
		public override bool Start() {
			port += port % 2;

			this.Lock();

			while(sock == null && port <= 65535) {
				sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				EndPoint ep = new IPEndPoint(IPAddress.Parse(iface), port);
				try {
					sock.Bind(ep);
				} catch(SocketException e) {
					if (e.ErrorCode == 10048) {
						port += 2;
						sock.Close();
						sock = null;
						continue;
					}
					Logger.Log(LogLevel.ERROR, "Failed to bind to local address: " + e.Message + " - " + e.ErrorCode);
					sock.Close();
					this.Unlock();
					return false;
				}
			}
			AsyncRecvStart();
			this.Unlock();

			return true;
		}

		/// <summary>
		/// Stop the transport
		/// </summary>
		public override bool Stop() {
			this.Lock();
			if (sock != null) {
				sock.Close();
				sock = null;
			}
			this.Unlock();
			return true;
		}

		/// <summary>
		/// Send a SIP message. 
		/// </summary>
		/// <param name="ip">The address to send to.</param>
		/// <param name="port">The port to send to.</param>
		/// <param name="msg">The SIP message.</param>
		public override bool Send(IPAddress ip, int port, Message msg) {
			EndPoint ep;

			this.Lock();

			if (msg.type == Message.MessageType.Request) {
				RequestMessage req = (RequestMessage) msg;
				Logger.Log(LogLevel.DEBUG, "<--- " + req.method + " " + req.reqURI + " " + req.sipVer + " (" + ip + ":" + port + ")");
			} else {
				ResponseMessage res = (ResponseMessage) msg;
				Logger.Log(LogLevel.DEBUG, "<--- " + res.sipVer + " " + res.status + " " + res.reason + " (" + ip + ":" + port + ")");
			}

			ep = new IPEndPoint(ip, port);
			try {
				sock.SendTo(msg.Assemble(), ep);
			} catch(SocketException e) {
				Logger.Log(LogLevel.NOTICE, "Failed to send datagram: " + e.Message);
				this.Unlock();
				return false;
			}
			this.Unlock();
			return true;
		}
	}
}
