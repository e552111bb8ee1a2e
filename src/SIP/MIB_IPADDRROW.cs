/*
 * Matches one row of the Windows IP Helper address table: address, interface index, mask,
 * broadcast, reassembly size and two unused shorts.
 */
using System.Runtime.CompilerServices;

namespace SIP
{
	public struct MIB_IPADDRROW
	{
		public int dwAddr;

		public int dwIndex;

		public uint dwMask;

		public int dwBCastAddr;

		public int dwReasmSize;

		public short unused1;

		public short unused2;
	}
}
