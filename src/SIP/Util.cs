/*
 * Static helpers used by the SIP code: scanning text outside quotes and angle brackets, hex
 * encoding, Call-ID generation, big-endian integer decoding, local address and DNS server lookups,
 * and random numbers. The methods keep no shared state. GenerateGUID builds on ToHex, and the
 * random helpers build on ByteToUint32.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Net;
using Microsoft.Win32;

namespace SIP
{
	/*
	 *	Utility functions.
	 *
	 */
	public class Util
	{
		/*
		 *	Returns the index of the first unquoted instance of
		 *	character in a given string.
		 */
		public static int IndexOfBareChar(string s, char c) {
			// A match is only reported at level 0, so any c inside quotes or <> is skipped: for
			// the text "a,b" <c,d>, e (quotes included) and c = ',' the result is 11. An unclosed
			// quote or bracket hides everything after it, and the result is -1.
			int i=0;
			int level=0;

			//0 - normal
			//1 - quoted
			//2 - inside angle brackets

			for (i=0; i<s.Length; i++) {
				switch (level) {
					case 0:
						// When c is '"' or '<' itself, the s[i] != c test lets it match at level 0
						// instead of opening a quote or bracket.
						if (s[i] != c) {
							if (s[i] == '"')
								level = 1;
							else if (s[i] == '<')
								level = 2;
						}
						break;

					case 1:
						if (s[i] == '"')
							level=0;
						break;
					case 2:
						if (s[i] == '>')
							level=0;
						break;
				}
				if ((level == 0) && (s[i] == c))
					return i;
			}

			return -1;
		}

		/*
		 *	Converts a byte array to a hexidecimal string.
		 */
		public static string ToHex(byte[] data) {
			string hex_table = "0123456789abcdef";
			byte[] ret = new byte[data.Length*2];
			int i;
			for (i=0; i<data.Length; i++) {
				// High nibble first, in lowercase: {0x0A, 0xFF} becomes "0aff".
				ret[i*2]   = (byte)hex_table[((data[i] >> 4) & 0x0F)];
				ret[i*2+1] = (byte)hex_table[(data[i] & 0x0F)];
			}
			return Encoding.ASCII.GetString(ret);
		}

		/*
		 *	Parses a string of text where item's can be quoted 
		 */
		public static string NextQuotedOrNot(string data, out string left) {
			// Returns the text before the first comma outside double quotes and puts the text
			// after that comma in left. With no such comma, or an unclosed quote, the whole string
			// comes back and left is null: "a,b",c gives "a,b" with its quotes and left "c".
			int i;
			for (i=0; i<data.Length; i++) {
				int comp = data.IndexOf(",", i);
				i = data.IndexOf("\"", i);
				if (comp >= 0)
					if (comp < i || i<0)
						i = comp;
				if (i<0) {
					left = null;

					return data;
				} else {
					if (data[i] == ',') {
						left = data.Substring(i+1);
						return data.Substring(0, i);
					} else {
						// Jumps to the closing quote; the loop's i++ then resumes the search just
						// after it.
						i = data.IndexOf("\"", i+1);
						if (i<0) {
							break;
						}
					}
				}
			}
			left = null;
			return data;
		}

		/*
		 *	Generates a SIP compliant random GUID to use as a "Call-ID."
		 */
		public static string GenerateGUID(string seed) {
			// The thread hash and clock ticks vary the seed between calls, and the MD5 of the seed
			// gives 32 hex characters.
			seed += Thread.CurrentThread.GetHashCode();
			seed += "-" + DateTime.Now.Ticks;

			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(seed));
			return ToHex(hash);
		}
		/*
		 *	Converts an array of bytes to a 32 bit unsigned integer,
		 *	starting at a given offset.
		 */
		public static UInt32 ByteToUint32(byte[] data, int offset) {
			// Big-endian: bytes 01 02 03 04 give 0x01020304; offset + 3 must lie inside data.
			return ( 
				((data[offset]   & (UInt32) 0xff) << 24) +
				((data[offset+1] & (UInt32) 0xff) << 16) +
				((data[offset+2] & (UInt32) 0xff) << 8) +
				(data[offset+3] & (UInt32) 0xff) );
		}

		public static bool IsIPv4(string str) {
			try {
				// Any text IPAddress.Parse accepts passes, IPv6 text included.
				IPAddress.Parse(str);
			} catch (Exception) {
				return false;
			}

			return true;
		}

		public static string GetNameServer() {
			
			// Finds the registry interface whose first IPAddress value equals the host's first
			// resolved address and returns that interface's NameServer string; returns null when
			// no interface matches.
			IPHostEntry host = Dns.GetHostByName(Dns.GetHostName());
			if (host == null) return null;

			RegistryKey rk = Registry.LocalMachine;
			using (RegistryKey ipKey = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces"))
			if (ipKey != null) {
				string [] ifaces = ipKey.GetSubKeyNames();
				foreach (string ifaceName in ifaces) {
					using (RegistryKey iface = ipKey.OpenSubKey(ifaceName))
					if (iface != null) {
						object ob = iface.GetValue("IPAddress");
						if (ob != null && ob is string[]) {
							string[] ips = (string [])ob;

							if (IPAddress.Parse(ips[0]).Equals(host.AddressList[0])) {
								ob = iface.GetValue("NameServer");
								if (ob is string) {
									string server = (string)ob;
									if (server != null)
										return server;
								}
							}
						}
					}
				}
			}

			return null;
		}

		public static IPAddress GetLocalIP() {
			IPHostEntry host;

			try {
				host = Dns.GetHostByName(Dns.GetHostName());
			} catch (Exception) {
				return null;
			}

			if (host == null || host.AddressList.Length == 0)
				return null;

			// The first resolved address is used; the result is null on a lookup failure or an
			// empty address list.
			return host.AddressList[0];
		}

		public static UInt32 RandomUint32()
		{
			byte[] randomBytes = new byte[4];
			RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();

			r.GetBytes(randomBytes);
						
			// Four bytes from the cryptographic generator, read big-endian.
			return Util.ByteToUint32(randomBytes, 0);
		}

		public static UInt16 RandomUint16()
		{
			// Taking the value modulo 0xffff gives 0 to 65534, never 65535.
			return (UInt16)(RandomUint32()%0xffff);
		}
	}
}
