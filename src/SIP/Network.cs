/*
 * Decides whether an IPv4 address lies on the subnet of any of this machine's interfaces. It reads
 * the Windows IP address table and compares each row's address with the target under that row's
 * mask.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SIP
{
	class Network
	{
		[DllImport("iphlpapi.dll")]
		private static extern int GetIpAddrTable(IntPtr pIpAddrTable, ref int pdwSize, bool bOrder);
		
		public unsafe static bool AddrIsLocal(IPAddress addr)
		{
			IntPtr pIPAddrTable = IntPtr.Zero;
			int result;
			
			Logger.Debug("Checking if '"+addr+"' is local");
			int bufSize = 0;
			// With a null buffer the call only reports the needed size in bufSize, and the second
			// call fills the buffer allocated from that size.
			GetIpAddrTable(IntPtr.Zero, ref bufSize, false);
			
			try
			{
				pIPAddrTable = Marshal.AllocHGlobal(bufSize);

				result = GetIpAddrTable(pIPAddrTable, ref bufSize, false);
			
				if (result != 0)
				{
					Logger.Log(LogLevel.ERROR, "GetIpAddrTable failed");
					return false;
				}
			
				// The table starts with a 4-byte row count, and the rows follow it.
				int nEntries = *(int*)(void*)pIPAddrTable;
			
				// decode the address we're looking for:
				byte[] bAddr = addr.GetAddressBytes();
				uint dwAddr = (uint)(bAddr[0]) +
					(((uint)bAddr[1]) << 8) +
					(((uint)bAddr[2]) << 16) +
					(((uint)bAddr[3]) << 24);

				MIB_IPADDRROW* pRow = (MIB_IPADDRROW*)(void*)(IntPtr)((long)pIPAddrTable + 4);

				while (nEntries-- > 0)
				{
					if (pRow->dwMask > 0)
					{
						System.Console.WriteLine("Comparing: {0} and {1}", pRow->dwAddr & pRow->dwMask, dwAddr & pRow->dwMask);
						if ((pRow->dwAddr & pRow->dwMask)
							== (dwAddr & pRow->dwMask))
						{
							return true;
						}
					}
					pRow++;
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.Message);
			}
			finally
			{
				if (pIPAddrTable != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pIPAddrTable);
				}
			}
			return false;
		}
	}
}
