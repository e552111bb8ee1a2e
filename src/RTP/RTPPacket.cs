/*
 * Converts RTP packets between raw bytes and named fields. Parse reads the 12-byte fixed header in
 * big-endian order, then the CSRC list whose length the header's count gives, and keeps every
 * remaining byte as payload. Assemble writes the same layout back from the fields. The padding and
 * extension bits are only carried as flags, so padding bytes and extension headers stay inside the
 * payload. Neither method sets received.
 */
using SIP;
using System;
using System.Net.Sockets;

// http://www.freesoft.org/CIE/RFC/1889

namespace RTP
{
	public class RTPPacket
	{
		public byte ver;	// protocol version
		public bool pad;	// pad bit
		public bool ext;	// extensions bit
		public byte cc;		// csrc count
		public bool mark;	// mark bit
		public uint type;	// payload type
		public ushort seq;	// sequence number
		public uint timestamp;
		public uint ssrc;
		public uint[] csrc;
		public byte[] payload;
		public long received;

		/// <summary>
		/// Only the version is set; every other field keeps its default, including a null csrc and
		/// payload.
		/// </summary>
		public RTPPacket()
		{
			ver = 2;
		}

		public static RTPPacket Parse(byte[] data)
		{
			RTPPacket pack = new RTPPacket();

			// A packet shorter than the fixed header returns null instead of throwing, so callers
			// must check for null.
			if (data.Length < 12)
			{
				Logger.Debug("Invalid RTP packet length: " + data.Length);
				return null;
			}
			// The first byte packs the version in its top two bits, then padding, extension and a
			// four-bit CSRC count; for example, 0x80 gives version 2 with no CSRCs.
			pack.ver = (byte)((data[0] & 0xC0) >> 6);
			pack.pad = (data[0] & 0x20) != 0 ? true : false;
			pack.ext = (data[0] & 0x10) != 0 ? true : false;
			pack.cc = (byte)(data[0] & 0x0F);
			// The second byte holds the marker bit and a 7-bit payload type.
			pack.mark = (data[1] & 0x80) != 0 ? true : false;
			pack.type = (uint)(data[1] & 0x7F);
			pack.seq = (ushort)((data[2] << 8) + data[3]);
			pack.timestamp = (((uint)data[4]) << 24) + (((uint)data[5]) << 16) + (((uint)data[6]) << 8) + (uint)data[7];
			pack.ssrc = (((uint)data[8]) << 24) + (((uint)data[9]) << 16) + (((uint)data[10]) << 8) + (uint)data[11];

			// Each CSRC takes four bytes, so with cc = 2 the packet needs at least 20 bytes.
			if (data.Length < 12 + pack.cc * 4)
			{
				Logger.Debug("Invalid RTP packet length 2: " + data.Length);
				return null;
			}
			pack.csrc = new uint[pack.cc];
			int i = 0;
			for (; i < pack.csrc.Length; i++)
			{
				pack.csrc[i] = (((uint)data[12 + i * 4]) << 24) + (((uint)data[13 + i * 4]) << 16) + (((uint)data[14 + i * 4]) << 8) + (uint)data[15 + i * 4];
			}
			// After the loop i equals cc, so the payload starts at byte 12 + 4 * cc and runs to
			// the end of data.
			pack.payload = new byte[data.Length - (12 + i * 4)];
			Array.Copy(data, 12 + i * 4, pack.payload, 0, pack.payload.Length);
			return pack;
		}

		/// <summary>
		/// Needs a non-null payload and a csrc array with at least cc entries, because cc, not
		/// csrc.Length, drives the loop. ver, cc and type are added without masking, so they must
		/// stay below 4, 16 and 128.
		/// </summary>
		public byte[] Assemble()
		{
			byte[] d = new byte[12 + cc * 4 + payload.Length];

			d[0] = (byte)((ver << 6) + (pad ? 0x20 : 0x00) + (ext ? 0x10 : 0x00) + cc);
			d[1] = (byte)((mark ? 0x80 : 0x00) + type);
			d[2] = (byte)((seq >> 8) & 0xFF);
			d[3] = (byte)(seq & 0xFF);
			d[4] = (byte)((timestamp >> 24) & 0xFF);
			d[5] = (byte)((timestamp >> 16) & 0xFF);
			d[6] = (byte)((timestamp >> 8) & 0xFF);
			d[7] = (byte)(timestamp & 0xFF);
			d[8] = (byte)((ssrc >> 24) & 0xFF);
			d[9] = (byte)((ssrc >> 16) & 0xFF);
			d[10] = (byte)((ssrc >> 8) & 0xFF);
			d[11] = (byte)(ssrc & 0xFF);

			int i = 0;
			for (; i < cc; i++)
			{
				d[12 + i * 4] = (byte)((csrc[i] >> 24) & 0xFF);
				d[13 + i * 4] = (byte)((csrc[i] >> 16) & 0xFF);
				d[14 + i * 4] = (byte)((csrc[i] >> 8) & 0xFF);
				d[15 + i * 4] = (byte)(csrc[i] & 0xFF);
			}
			payload.CopyTo(d, 12 + i * 4);
			return d;
		}

		/// <summary>
		/// Reads csrc.Length, so csrc must be non-null, as it is after Parse.
		/// </summary>
		public override string ToString()
		{
			string s = "Version: " + ver + "\n";
			s += "Padding: " + pad + "\n";
			s += "Extended: " + ext + "\n";
			s += "CC: " + cc + "\n";
			s += "Mark: " + mark + "\n";
			s += "Type: " + type + "\n";
			s += "Seq: " + seq + "\n";
			s += "Timestamp: " + timestamp + "\n";
			s += "SSRC: " + ssrc + "\n";
			s += "CSRC: " + csrc.Length + "\n";
			for (int i = 0; i < csrc.Length; i++)
			{
				s += "  " + csrc[i] + "\n";
			}

			return s;
		}
	}
}
