/*
 * Checks the audio codecs and DNS lookups. G.711 must round-trip every 16-bit sample within a
 * tolerance and give fixed code values, and GSM must round-trip a sine closely enough by
 * correlation. iLBC must fail without its native library, and A and SRV lookups go through the
 * system resolver.
 */
using System;
using System.Collections;
using DNSLookup;
using RTP;
using RTP.Codecs;
using Xunit;

namespace BelbeVo.Tests
{
	public class NativeTests
	{
		// 16-bit PCM as the audio capture writes it into RTPOutStream
		static byte[] Bytes(short[] pcm)
		{
			// BlockCopy copies the shorts' raw bytes in the machine's byte order. data.Length
			// counts bytes, twice the sample count.
			byte[] data = new byte[pcm.Length * 2];
			Buffer.BlockCopy(pcm, 0, data, 0, data.Length);
			return data;
		}

		[Fact]
		public void G711KeepsEverySampleWithinItsStep()
		{
			short[] all = new short[65536];
			// Every short from -32768 to 32767 appears once.
			for (int i = 0; i < all.Length; i++)
				all[i] = (short)(i - 32768);
			foreach (AVP avp in new AVP[] { AVP.PCMU, AVP.PCMA })
			{
				Codec codec = AVP.GetCodec(avp.type);
				short[] back = codec.ToLinear(codec.FromLinear(Bytes(all)));
				// The allowed error grows with magnitude: 1/16 of it plus 16, so at 1000 it is up
				// to 78 and at 32767 up to 2063. The cast to int comes before Math.Abs because
				// Math.Abs of the short -32768 would overflow.
				for (int i = 0; i < all.Length; i++)
					Assert.True(Math.Abs(back[i] - all[i]) <= Math.Abs((int)all[i]) / 16 + 16, avp.name + " " + all[i] + " -> " + back[i]);
			}
			// Code values of G.711 (ITU-T tables)
			Assert.Equal(new byte[] { 0xff, 0x80, 0x00, 0xeb }, new PCMU().FromLinear(new short[] { 0, 32767, -32768, 200 }));
			Assert.Equal(new short[] { -32124, 32124, 0, 196 }, new PCMU().ToLinear(new byte[] { 0x00, 0x80, 0xff, 0xeb }));
			Assert.Equal(new byte[] { 0xd5, 0xaa, 0x2a, 0x55 }, new PCMA().FromLinear(new short[] { 0, 32767, -32768, -1 }));
			Assert.Equal(new short[] { 8, -8, 32256, -32256 }, new PCMA().ToLinear(new byte[] { 0xd5, 0x55, 0xaa, 0x2a }));
		}

		[Fact]
		public void GsmKeepsASine()
		{
			Codec gsm = AVP.GetCodec(AVP.GSM.type);
			short[] sine = new short[1600];
			// This is a 440 Hz tone sampled 8000 times a second with amplitude 8000.
			for (int i = 0; i < sine.Length; i++)
				sine[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / 8000));
			byte[] frames = gsm.FromLinear(Bytes(sine));
			// 1600 samples make 10 frames of 160, and each frame encodes to 33 bytes.
			Assert.Equal(10 * 33, frames.Length);
			short[] back = gsm.ToLinear(frames);
			Assert.Equal(sine.Length, back.Length);
			double xy = 0, xx = 0, yy = 0;
			// The first 160 samples, one frame, are left out, and the normalized correlation of
			// the rest must exceed 0.9.
			for (int i = 160; i < sine.Length; i++)
			{
				xy += sine[i] * back[i];
				xx += sine[i] * sine[i];
				yy += back[i] * back[i];
			}
			Assert.True(xy / Math.Sqrt(xx * yy) > 0.9, "correlation " + xy / Math.Sqrt(xx * yy));
		}

		[Fact]
		public void ILbcNeedsItsLibrary()
		{
			// Getting the codec loads its native library, so the lookup itself throws when the
			// library is absent.
			Assert.Throws<DllNotFoundException>(delegate { AVP.GetCodec(AVP.iLBC.type); });
		}

		[Fact]
		public void DnsLooksUpThroughTheSystemResolver()
		{
			DNS dns = new DNS();
			IEnumerator records = dns.LookupA("localhost");
			Assert.True(records.MoveNext());
			DNS_WRAPPER record = (DNS_WRAPPER)records.Current;
			Assert.Equal((int)DNS_TYPE.DNS_TYPE_A, record.dnsType);
			Assert.Equal(0x0100007fu, ((DNS_A_DATA)record.dnsData).IpAddress);
			// A name without SRV records gives an empty list
			Assert.False(dns.Lookup("_sip._udp.localhost", (ushort)DNS_TYPE.DNS_TYPE_SRV, (uint)DNS_QUERY.DNS_QUERY_STANDARD).MoveNext());
		}
	}
}
