using System;

namespace DNSLookup
{
	/// <summary>
	/// The IntPtr fields are raw native addresses. The 64-bit creation time is not truncated.
	/// </summary>
	public struct DNS_TSIG_DATA
	{
		public string pNameAlgorithm;

		public IntPtr pAlgorithmPacket;

		public IntPtr pKey;

		public IntPtr pOtherData;

		public ulong i64CreateTime;

		/// <summary>
		/// This is the allowed clock difference in seconds when checking i64CreateTime.
		/// </summary>
		public ushort wFudgeTime;

		public ushort wOriginalXid;

		public ushort wError;

		public ushort wKeyLength;

		public ushort wOtherLength;

		public char cAlgNameLength;

		public bool bPacketPointers;
	}
}
