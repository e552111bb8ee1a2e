namespace RTP
{
	/// <summary>
	/// A codec of one call's RTP channel: the payload number we receive it under (type) and the one
	/// the remote side wants it sent under (outboundType, -1 until the remote's SDP maps it).
	/// </summary>
	public class RTPCodec
	{
		public string name;
		public int type;
		public int outboundType;
		public Codecs.Codec codec;
		public string encoding;
		public int freq;
		public int channels;

		public RTPCodec(string name, int type, int outboundType, Codecs.Codec codec, string encoding, int freq, int channels)
		{
			this.name = name;
			this.type = type;
			this.outboundType = outboundType;
			this.codec = codec;
			this.encoding = encoding;
			this.freq = freq;
			this.channels = channels;
		}
	}
}
