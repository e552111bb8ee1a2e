using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SIP {

	/// <summary>
	/// TCP-transport
	/// </summary>
	public class TransportTCP : Transport {

		// Listen socket and callbacks
		private Socket sock;
		private AsyncCallback recvCallback;
		private Mutex mutex;

		private TransportTCPPool pool;

		// The User-Agent
		private UA ua;

		// State for listen-sockets
		public class AsyncTCPListenSocket {
			public Socket sock;
			public EndPoint remote;

			public AsyncTCPListenSocket() {
				remote = new IPEndPoint(0, 0);
			}
		}

		// State for connection-sockets
		public class AsyncTCPConnSocket {
			public Socket sock;
			public EndPoint remote;
			public int read; // Bytes read so far
			public byte[] buffer;  // Buffer for read data

			public AsyncTCPConnSocket() {
				buffer = new byte[65535];
				read = 0;
			}
		}

		/// <summary>
		/// Create a transport. This function may not block.
		/// </summary>
		public TransportTCP(string iface, int port, UA ua) {
			this.iface = iface;
			this.port = port;
			this.protocol = "tcp";
			this.ua = ua;
			this.sock = null;
			this.recvCallback = new AsyncCallback(AsyncRecvCallback);
			this.mutex = new Mutex();
			this.pool = new TransportTCPPool();
		}

		/// <summary>
		/// Is the transport reliable?
		/// </summary>
		public override bool Reliable {
			get {
				return true;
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
		/// An asynchronous connect has finished.
		/// </summary>
		/// <param name="ar">The I/O asynchronous result.</param>
		public void HandleConnect(IAsyncResult ar) {
			AsyncTCPListenSocket @async;
			AsyncTCPConnSocket asynConn;
			Socket connSocket;

			@async = (AsyncTCPListenSocket) ar.AsyncState;
			try {
				connSocket = @async.sock.EndAccept(ar);

				asynConn = new AsyncTCPConnSocket();
				asynConn.sock = connSocket;

				pool.AddConnection(connSocket);
				
				if (!AsyncRecvStart(asynConn)) {
					Console.WriteLine("AsyncRecvStart failed");
				}

				AsyncAcceptStart();
			} catch(SocketException se) {
				Console.WriteLine("Socket exception: " + se);
				AsyncAcceptStart();
			}
		}

		/// <summary>
		/// Add NATified parameters to Via entry. This is similar to the UDP receiver
		/// but handled separately due to the reliable nature of TCP.
		/// </summary>
		public bool AddNATParams(Socket sock, RequestMessage msg) {
			ViaHeader via;
			IPHostEntry vhost;
			IPEndPoint rhost;

			via = (ViaHeader) msg.FindHeader(Header.HeaderType.Via, 1);
			if (via == null) {
				Logger.Log(LogLevel.NOTICE, "Request without Via-header");
				return false;
			}
			rhost = (IPEndPoint) sock.RemoteEndPoint;
			vhost = ua.resolver.ResolveA(via.entries[0].host);

			if (vhost == null || vhost.AddressList.Length <= 0) {
				Logger.Log(LogLevel.NOTICE, "Unresolvable host '" + via.entries[0].host + "' in Via-header");
				return false;
			}

			/*
			 * If the received address and Via:s address differ, add received
			 * parameter with the received address.
			 */
			if (!vhost.AddressList[0].Equals(rhost.Address)) {
				via.entries[0].AddParameter("received", rhost.Address.ToString());
				Logger.Debug("Setting received parameter to: " + rhost.Address.ToString());
			}

			/*
			 * Add rport-parameter, see RFC3581
			 */
			HeaderParam hp;

			hp = via.entries[0].FindParameter("rport");
			if (hp != null && hp.val == null) {
				hp.val = rhost.Port.ToString();
				Logger.Debug("Setting rport to '" + hp.val + "'");
			}
			return true;
		}

		/// <summary>
		/// A message has been received. Handle the possibly partially read messages.
		/// </summary>
		public bool HandleMessage(Socket sock, byte[] data, ref int datalen) {
			int i;
			bool seenl = false, seenlcr = false;

			for(i = 0; i < datalen; i++) {
				if (data[i] == '\r') {
					seenlcr = true;
				} else if (data[i] == '\n') {
					if (seenlcr) {
						if (seenl) {
							int parsed = 0;
							Message msg;

							try {
								msg = Message.ParseHeaders(data, datalen, ref parsed);
								msg.ParseBody(data, datalen, parsed);

								if (msg.body != null) {
									parsed += msg.body.Length;
								}
								datalen -= parsed;
								// the next message moves to the buffer's start
								Buffer.BlockCopy(data, parsed, data, 0, datalen);
								// Direct TCP-connection, add nat params
								if (msg is RequestMessage && !AddNATParams(sock, (RequestMessage) msg)) {
									return false;
								}
								Console.WriteLine("Data left: " + datalen);
								this.Unlock();

								msg.received = DateTime.Now;

								ua.Lock();
								ua.transactions.HandleRemoteMessage(msg);
								ua.Unlock();

								this.Lock();
							} catch(InvalidMessageException) {
								Console.WriteLine("Invalid SIP message");
								datalen -= parsed;
								Buffer.BlockCopy(data, parsed, data, 0, datalen);
								return false;
							} catch(IncompleteMessageException) {
								Console.WriteLine("Incomplete SIP message");
								return false;
							}
							// a further message in the same read
							HandleMessage(sock, data, ref datalen);
							return true;
						}
						seenl = true;
					}
				} else { 
					seenlcr = false;
					seenl = false;
				}
			}
			return false;
		}

		/// <summary>
		/// An asynchronous data receive has finished.
		/// </summary>
		/// <param name="ar">The asynchronous I/O result.</param>
		public void HandleReceive(IAsyncResult ar) {
			this.Lock();
			int read;
			AsyncTCPConnSocket @async = (AsyncTCPConnSocket) ar.AsyncState;

			try {
				read = @async.sock.EndReceive(ar);
				if (read == 0) {
					Logger.Debug("Remote closed connection");
					pool.RemoveConnection(@async.sock);
					@async.sock.Close();
					this.Unlock();
					return;
				}

				@async.read += read;

				Logger.Debug("Read " + read + "  bytes of data");

				if (HandleMessage(@async.sock, @async.buffer, ref @async.read)) {
					Logger.Debug("Have complete message!");
				} else {
					Logger.Debug("Message not complete");
				}
			} catch (SocketException se) {
				Logger.Debug("Exception: " + se);
			} catch (ObjectDisposedException) {
				this.Unlock();
				return;
			}

			AsyncRecvStart(@async);
			this.Unlock();
		}

		/// <summary>
		/// Start a connect.
		/// </summary>
		public void StartConnect() {
		}

		/// <summary>
		/// A callback for asynchronous receive.
		/// </summary>
		/// <param name="ar">The I/O asynchronous result.</param>
		public void AsyncRecvCallback(IAsyncResult ar) {
			this.Lock();
			if (ar.AsyncState is AsyncTCPListenSocket) {
				Console.WriteLine("TCP connection");
				HandleConnect(ar);
			} else if (ar.AsyncState is AsyncTCPConnSocket) {
				Console.WriteLine("TCP data");
				HandleReceive(ar);
			} else {
				Console.WriteLine("Unknown callback class type");
			}
			this.Unlock();
		}

		/// <summary>
		/// Start the transport on the specified local interface.
		/// </summary>
		public override bool Start() {
			bool ret = false;
			port += port % 2;

			this.Lock();

			while(sock == null && port <= 65535) {
				sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				EndPoint ep = new IPEndPoint(IPAddress.Parse(iface), port);
				try {
					sock.Bind(ep);
					sock.Listen(10);
				} catch(SocketException e) {
					if (e.ErrorCode == 10048) {
						port++;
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

			if (sock != null) {
				AsyncAcceptStart();
				ret = true;
			}

			this.Unlock();
			return ret;
		}

		/// <summary>
		/// Stop the transport
		/// </summary>
		public override bool Stop() {
			return true;
		}

		/// <summary>
		/// Setup the socket for an asynchronous accept.
		/// </summary>
		/// <returns>See the start() function.</returns>
		private bool AsyncAcceptStart() {
			AsyncTCPListenSocket @async = new AsyncTCPListenSocket();
			@async.sock = sock;

			try {
				sock.BeginAccept(recvCallback, @async);
			} catch (SocketException se) {
				Console.WriteLine("Accept failure: " + se);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Setup the socket for an asynchronous receive.
		/// </summary>
		/// <returns>See the start() function.</returns>
		private bool AsyncRecvStart(AsyncTCPConnSocket @async) {
			int attempts = 1;

			if (sock == null) {
				return false;
			}

			while(attempts > 0) {
				try {
					@async.sock.BeginReceive(@async.buffer, @async.read, @async.buffer.Length - @async.read, SocketFlags.None, recvCallback, @async);
					break;
				} catch (SocketException se) {
					// Rinse, lather, repeat
					Console.WriteLine("Failed to begin receiving: " + se);
					attempts--;
				}
			}

			if (attempts == 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Send a SIP message. 
		/// Note: For TCP/TLS the "ip"-parameter is the actual destination and not the
		/// "nearest" hop as for other protocols (new complication).
		/// </summary>
		/// <param name="ip">The address to send to.</param>
		/// <param name="port">The port to send to.</param>
		/// <param name="msg">The SIP message.</param>
		public override bool Send(IPAddress ip, int port, Message msg) {
			Socket sock;
			byte[] data;
			
			Console.WriteLine("Looking for: " + ip.ToString());
			sock = pool.FindConnection(ip.ToString(), port);
			if (sock != null) {
				data = msg.Assemble();
				try {
					sock.Send(data, 0, data.Length, SocketFlags.None);
				} catch (SocketException e) {
					Logger.Log(LogLevel.NOTICE, "Failed to send data: " + e.Message);
					return false;
				}
				return true;
			} else {
				IPEndPoint remote;
				byte[] hello;
				AsyncTCPConnSocket asynConn;

				try {
					sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					remote = new IPEndPoint(ip, port);

					sock.Connect(remote);
					hello = msg.Assemble();
					
					sock.Send(hello, 0, hello.Length, SocketFlags.None);

					asynConn = new AsyncTCPConnSocket();
					asynConn.sock = sock;

					pool.AddConnection(sock);
					AsyncRecvStart(asynConn);
				} catch (SocketException e) {
					Logger.Log(LogLevel.NOTICE, "Failed to send message: " + e.Message);
					return false;
				}
				return true;
			}
		}
	}
}
