using System;

namespace DNSLookup
{
	/// <summary>
	/// The IntPtr fields hold raw native addresses, not managed copies of the data.
	/// </summary>
	public struct DNS_TKEY_DATA
	{
		public string pNameAlgorithm;

		public IntPtr pAlgorithmPacket;

		public IntPtr pKey;

		public IntPtr pOtherData;

		public uint dwCreateTime;

		public uint ExpireTime;

		public ushort wMode;

		public ushort wError;

		public ushort wKeyLength;

		public ushort wOtherLength;

		public char cAlgNameLength;

		public bool bPacketPointers;
	}
}
