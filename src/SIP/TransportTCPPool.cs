/*
 * Pool of sockets found by remote address and port, kept in a synchronized list so threads can add
 * and remove them.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace SIP {
    public class TransportTCPPool {
	private ArrayList connections;
	
	public TransportTCPPool() {
	    connections = ArrayList.Synchronized(new ArrayList());
	}

	public Socket FindConnection(string ip, int port) {
		// Iterates a snapshot so concurrent changes don't disturb the loop, and returns the first
		// socket whose address string and port equal the arguments.
		foreach(Socket sock in connections.ToArray()) {
			if(sock.RemoteEndPoint is IPEndPoint) {
				
				IPEndPoint ep = (IPEndPoint) sock.RemoteEndPoint;
				Console.WriteLine("Comparing {0}:{1} and {2}:{3}", ep.Address.ToString(), ep.Port, ip, port);
				if(ep.Address.ToString().Equals(ip) && ep.Port == port) {
					Console.WriteLine("Match");
					return sock;
				}
			}
		}
		return null;
	}

	public void AddConnection(Socket sock) {
	    connections.Add(sock);
	}

	public void RemoveConnection(Socket sock) {
	    connections.Remove(sock);
	}
    }
}
