using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace DNSLookup
{

	#region Structures

	/// <summary>
	/// The DNS Lookup Wrapper Type that returns results
	/// </summary>
	public struct DNS_WRAPPER
	{
		/// <summary>
		/// Holds the numeric record type; check it before casting dnsData.
		/// </summary>
		public int dnsType;
		/// <summary>
		/// Boxed structure for the record type, or null for the types GetData does not map.
		/// </summary>
		public object dnsData;
	}

	#region RDATA Structures

	/// <summary>
	/// DNS_A_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DNS_A_DATA
	{
		public uint IpAddress;
	}

	/// <summary>
	/// DNS_PTR_DATA
	/// DNS_PTR_DATA
	/// DNS_NS_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_PTR_DATA
	{
		/// <summary>
		/// With CharSet.Ansi the native char pointer is marshalled into a managed string copy.
		/// </summary>
		public string pNameHost;
	}

	/// <summary>
	/// DNS_AAAA_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DNS_AAAA_DATA
	{
		// first 16 bits
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte0;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte1;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte2;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte3;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte4;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte5;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte6;
		[MarshalAs(UnmanagedType.U2)] public UInt16 IP6Byte7;
	}

	/// <summary>
	/// DNS_ATMA_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_ATMA_DATA
	{
		[MarshalAs(UnmanagedType.U1)] public byte AddressType;
		/// <summary>
		/// Inline fixed buffer of 32 characters, not a pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string Address; 
	}

	/// <summary>
	/// DNS_LOC_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DNS_LOC_DATA
	{
		[MarshalAs(UnmanagedType.U1)] public byte Version;
		[MarshalAs(UnmanagedType.U1)] public byte Size;
		[MarshalAs(UnmanagedType.U1)] public byte HorPrec;
		[MarshalAs(UnmanagedType.U1)] public byte VertPrec;
		[MarshalAs(UnmanagedType.U4)] public UInt32 Latitude;
		[MarshalAs(UnmanagedType.U4)] public UInt32 Longitude;
		[MarshalAs(UnmanagedType.U4)] public UInt32 Altitude;
	}

	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_TXT_DATA
	{
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwStringCount;
		/// <summary>
		/// Only the first string pointer is read; further strings that dwStringCount reports are
		/// not reached through this field.
		/// </summary>
		public string pStringArray;
	}

	/// <summary>
	/// DNS_MINFO_DATA
	/// DNS_MB_DATA
	/// DNS_MR_DATA
	/// DNS_MG_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_MINFO_DATA
	{
		public string pNameMailBox;
		public string pNameErrorsMailBox; 
	}

	/// <summary>
	/// DNS_MX_DATA
	/// DNS_AFSDB_DATA
	/// DNS_RT_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_MX_DATA
	{
		public string pNameExchange; 
		[MarshalAs(UnmanagedType.U2)] public UInt16 wPreference;
		/// <summary>
		/// Keeps the structure the same size as the native layout after the 16-bit preference.
		/// </summary>
		[MarshalAs(UnmanagedType.U2)] public UInt16 Pad;
	}

	/// <summary>
	/// DNS_NULL_DATA
	/// DNS_WKS_DATA
	/// DNS_WINS_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DNS_NULL_DATA
	{
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwByteCount; 
		/// <summary>
		/// Points into native memory owned by the DNS API.
		/// </summary>
		public IntPtr DataStart;
	}

	/// <summary>
	/// DNS_SOA_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_SOA_DATA
	{
		public string pNamePrimaryServer; 
		public string pNameAdministrator;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwSerialNo;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwRefresh;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwRetry;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwExpire;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwDefaultTtl;
	}

	/// <summary>
	/// DNS_SRV_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_SRV_DATA
	{
		public string pNameNext; 
		[MarshalAs(UnmanagedType.U2)] public UInt16 wPriority;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wWeight;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wPort;
		/// <summary>
		/// Pads the three 16-bit fields up to the native structure size.
		/// </summary>
		[MarshalAs(UnmanagedType.U2)] public UInt16 Pad;
	}

	/// <summary>
	/// DNS_TKEY_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_TKEY_DATA
	{
		public string pNameAlgorithm;
		public IntPtr pAlgorithmPacket;
		public IntPtr pKey;
		public IntPtr pOtherData;

		[MarshalAs(UnmanagedType.U4)] public UInt32 dwCreateTime;
		[MarshalAs(UnmanagedType.U4)] public UInt32 dwExpireTime;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wMode;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wError;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wKeyLength;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wOtherLength;
		[MarshalAs(UnmanagedType.U1)] public byte cAlgNameLength;
		[MarshalAs(UnmanagedType.U1)] public byte bPacketPointers;
	}

	/// <summary>
	/// DNS_TSIG_DATA
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
	public struct DNS_TSIG_DATA
	{
		public string pNameAlgorithm;
		public IntPtr pAlgorithmPacket;
		public IntPtr pSignature;
		public IntPtr pOtherData;

		[MarshalAs(UnmanagedType.I8)] public Int64 i64CreateTime;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wFudgeTime;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wOriginalXid;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wError;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wSigLength;
		[MarshalAs(UnmanagedType.U2)] public UInt16 wOtherLength;
		[MarshalAs(UnmanagedType.U1)] public byte cAlgNameLength;
		[MarshalAs(UnmanagedType.U1)] public byte bPacketPointers;
	}

	#endregion

	#endregion

	#region Enumerations

	/// <summary>
	///	DNS Lookup Type
	/// </summary>
	public enum DNS_TYPE
	{
		DNS_TYPE_ZERO        = 0x0000,
		DNS_TYPE_A           = 0x0001,	//	1
		DNS_TYPE_NS          = 0x0002,	//	2
		DNS_TYPE_MD          = 0x0003,	//	3
		DNS_TYPE_MF          = 0x0004,	//	4
		DNS_TYPE_CNAME       = 0x0005,	//	5
		DNS_TYPE_SOA         = 0x0006,	//	6
		DNS_TYPE_MB          = 0x0007,	//	7
		DNS_TYPE_MG          = 0x0008,	//	8
		DNS_TYPE_MR          = 0x0009,	//	9
		DNS_TYPE_NULL        = 0x000a,	//	10
		DNS_TYPE_WKS         = 0x000b,	//	11
		DNS_TYPE_PTR         = 0x000c,	//	12
		DNS_TYPE_HINFO       = 0x000d,	//	13
		DNS_TYPE_MINFO       = 0x000e,	//	14
		DNS_TYPE_MX          = 0x000f,	//	15
		DNS_TYPE_TEXT        = 0x0010,	//	16
		DNS_TYPE_RP          = 0x0011,	//	17
		DNS_TYPE_AFSDB       = 0x0012,	//	18
		DNS_TYPE_X25         = 0x0013,	//	19
		DNS_TYPE_ISDN        = 0x0014,	//	20
		DNS_TYPE_RT          = 0x0015,	//	21

		DNS_TYPE_NSAP        = 0x0016,	//	22
		DNS_TYPE_NSAPPTR     = 0x0017,	//	23
		DNS_TYPE_SIG         = 0x0018,	//	24
		DNS_TYPE_KEY         = 0x0019,	//	25
		DNS_TYPE_PX          = 0x001a,	//	26
		DNS_TYPE_GPOS        = 0x001b,	//	27
		DNS_TYPE_AAAA        = 0x001c,	//	28
		DNS_TYPE_LOC         = 0x001d,	//	29
		DNS_TYPE_NXT         = 0x001e,	//	30
		DNS_TYPE_EID         = 0x001f,	//	31
		DNS_TYPE_NIMLOC      = 0x0020,	//	32

		DNS_TYPE_SRV         = 0x0021,	//	33   
		DNS_TYPE_ATMA        = 0x0022,	//	34
		DNS_TYPE_NAPTR       = 0x0023,	//	35
		DNS_TYPE_KX          = 0x0024,	//	36
		DNS_TYPE_CERT        = 0x0025,	//	37
		DNS_TYPE_A6          = 0x0026,	//	38
		DNS_TYPE_DNAME       = 0x0027,	//	39
		DNS_TYPE_SINK        = 0x0028,	//	40
		DNS_TYPE_OPT         = 0x0029,	//	41

		DNS_TYPE_TKEY        = 0x00f9,	//	249
		DNS_TYPE_TSIG        = 0x00fa,	//	250

		DNS_TYPE_IXFR        = 0x00fb,	//	251
		DNS_TYPE_AXFR        = 0x00fc,	//	252
		DNS_TYPE_MAILB       = 0x00fd,	//	253
		DNS_TYPE_MAILA       = 0x00fe,	//	254
		DNS_TYPE_ALL         = 0x00ff,	//	255

		/// <summary>
		/// Same value as DNS_TYPE_ALL, so either name can be used.
		/// </summary>
		DNS_TYPE_ANY         = 0x00ff,	//	255

		DNS_TYPE_WINS        = 0xff01,	//	65281
		DNS_TYPE_WINSR       = 0xff02	//	65282
	};

	/// <summary>
	/// DNS_QUERY_OPTIONS
	/// </summary>
	public enum DNS_QUERY
	{
		DNS_QUERY_STANDARD                              = 0x00000000,
		DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE             = 0x00000001,
		DNS_QUERY_USE_TCP_ONLY                          = 0x00000002,
		DNS_QUERY_NO_RECURSION                          = 0x00000004,
		DNS_QUERY_BYPASS_CACHE                          = 0x00000008,
		DNS_QUERY_NO_WIRE_QUERY                         = 0x00000010,
		DNS_QUERY_NO_LOCAL_NAME                         = 0x00000020,
		DNS_QUERY_NO_HOSTS_FILE                         = 0x00000040,
		DNS_QUERY_NO_NETBT                              = 0x00000080,
		DNS_QUERY_WIRE_ONLY                             = 0x00000100,
		DNS_QUERY_RETURN_MESSAGE                        = 0x00000200,
		DNS_QUERY_MULTICAST_ONLY                        = 0x00000400,
		DNS_QUERY_TREAT_AS_FQDN                         = 0x00001000,
	}

	#endregion

	public class DNS
	{
		#region DNSAPI.DLL

		/// <summary>
		/// The ANSI entry point, so names are passed as single-byte strings. The fourth and last
		/// arguments are always passed as zero here.
		/// </summary>
		[DllImport("dnsapi.dll", EntryPoint="DnsQuery_A")]
		private static extern UInt32 DnsQuery(
			[MarshalAs(UnmanagedType.LPStr)]   string lpstrName, 
			[MarshalAs(UnmanagedType.U2)] UInt16 wType, 
			[MarshalAs(UnmanagedType.U4)] UInt32 fOptions, 
			[MarshalAs(UnmanagedType.U4)] UInt32 t1, 
			ref IntPtr prr, 
			[MarshalAs(UnmanagedType.U4)] UInt32 t3);

		[DllImport("dnsapi.dll")]
		private static extern void DnsRecordListFree(IntPtr pRecordList, int FreeType);

		#endregion

		#region Structures

		/// <summary>
		/// The main DNS resource record struct
		/// This represents the DNS API DNS_RECORD structure
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Ansi)]
		private struct DNS_RECORD
		{
			/// <summary>
			/// Native pointer to the next record in the list; zero ends the list.
			/// </summary>
			public IntPtr pNext;
			public string pName;
			[MarshalAs(UnmanagedType.U2)] public UInt16 wType;
			[MarshalAs(UnmanagedType.U2)] public UInt16 wDataLength;
			/// <summary>
			/// DW and S overlap at offset 0, so either one reads the same 32 bits.
			/// </summary>
			public DNS_RECORD_FLAGS flags;
			[MarshalAs(UnmanagedType.U4)] public UInt32 dwTtl;
			[MarshalAs(UnmanagedType.U4)] public UInt32 dwReserved;

			[StructLayout(LayoutKind.Explicit)]
			public struct DNS_RECORD_FLAGS
			{
				[MarshalAs(UnmanagedType.U4)] [FieldOffset(0)] public UInt32 DW;
				[MarshalAs(UnmanagedType.U4)] [FieldOffset(0)] public UInt32 S;
			}
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// DNS Lookup All Records
		/// </summary>
		/// <param name="strDomain">The host to resolve.</param>
		/// <returns>An array of DNS_WRAPPER holding the records.</returns>
		public IEnumerator LookupAll(string strDomain)
		{
			return Lookup(ref strDomain, (ushort)DNS_TYPE.DNS_TYPE_ALL, (uint)DNS_QUERY.DNS_QUERY_TREAT_AS_FQDN);
		}

		/// <summary>
		/// DNS Lookup MX Records
		/// </summary>
		/// <param name="strDomain">The host to resolve.</param>
		/// <returns>An array of DNS_WRAPPER holding the DNS_MX_DATA records.</returns>
		public IEnumerator LookupMX(string strDomain)
		{
			return Lookup(ref strDomain, (ushort)DNS_TYPE.DNS_TYPE_MX, (uint)DNS_QUERY.DNS_QUERY_TREAT_AS_FQDN);
		}

		/// <summary>
		/// DNS Lookup A Records
		/// </summary>
		/// <param name="strDomain">The host to resolve.</param>
		/// <returns>An array of DNS_WRAPPER holding the DNS_A_DATA records.</returns>
		public IEnumerator LookupA(string strDomain)
		{
			return Lookup(ref strDomain, (ushort)DNS_TYPE.DNS_TYPE_A, (uint)DNS_QUERY.DNS_QUERY_TREAT_AS_FQDN);
		}

		/// <summary>
		/// The DNS Lookup function heart!
		/// DnsQuery is a Win32 DNS API function
		/// </summary>
		/// <param name="strDomain">The host to resolve.</param>
		/// <param name="dnstype">The DNS_TYPE record to resolve.</param>
		/// <param name="querytype">The DNS_QUERY query options.</param>
		/// <returns></returns>
		public IEnumerator Lookup(string strDomain, ushort dnstype, uint querytype)
		{
			// call the heart function!!!
			return(Lookup(ref strDomain,
				dnstype,
				querytype));
		}		
		#endregion

		#region Private Functions

		/// <summary>
		/// THIS IS WHERE THE HARD WORK IS DONE!
		/// </summary>
		/// <param name="strDomain"></param>
		/// <param name="dnstype"></param>
		/// <param name="querytype"></param>
		/// <returns></returns>
		private IEnumerator Lookup(ref string strDomain, ushort dnstype, uint querytype)
		{
			// Returns an enumerator over DNS_WRAPPER values, one for each record in the native
			// list. A failed query or any exception while walking the list gives an empty or
			// partial list and never throws.
			DNS_RECORD dnsrec;
			DNS_WRAPPER dnswrap;
			// Receives the address of the first native record.
			IntPtr pDnsRecord = IntPtr.Zero;
			object recordData = new object();
			ArrayList arrayList = new ArrayList();
			
			try
			{
				// Zero is success; any other status leaves the list empty.
				if ( DnsQuery(strDomain,dnstype,querytype,(UInt32)(0),ref pDnsRecord,(UInt32)(0)) == 0 )
				{
					IntPtr pCurrent = pDnsRecord;

					do 
					{
						// cast the current dnsrecord info into a DNS_RECORD structure
						dnsrec = (DNS_RECORD)Marshal.PtrToStructure(pCurrent,typeof(DNS_RECORD));
						
						// based on the type get the actual data record
						GetData(pCurrent.ToInt64(),ref dnsrec,ref recordData);

						// build a wrapper structure
						dnswrap = new DNS_WRAPPER();
						dnswrap.dnsType = dnsrec.wType;
						dnswrap.dnsData = recordData;

						// add wrapper to array
						arrayList.Add(dnswrap);

						// move to the next position and keep looping until there are no records
						pCurrent = dnsrec.pNext;
					} 
					while (pCurrent != IntPtr.Zero);
				}
			}
			catch
			{
			}
			finally
			{
				// DnsFreeRecordList (1): the records and their strings
				if (pDnsRecord != IntPtr.Zero)
					DnsRecordListFree(pDnsRecord, 1);
			}

			return arrayList.GetEnumerator();
		}

		/// <summary>
		/// We need to cast the pointer returned to the DNS structure
		/// as specified in WINDNS.H
		/// </summary>
		/// <param name="ptr">Pointer to start of record.</param>
		/// <param name="dnsrec">The server DNS_RECORD.</param>
		/// <param name="Data">The data structure holding the DNS record.</param>
		private void GetData(long ptr,ref DNS_RECORD dnsrec, ref object Data)
		{
			// find the start of the data structure - after the DNS_RECORD struct header
			ptr += Marshal.SizeOf(dnsrec);

			// determine the type and cast it to its corresponding .NET structure
			// copied from dnsapi.h
			switch(dnsrec.wType)
			{
				case (ushort)DNS_TYPE.DNS_TYPE_A:
					Data = (DNS_A_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_A_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_NS:
				case (ushort)DNS_TYPE.DNS_TYPE_MD:
				case (ushort)DNS_TYPE.DNS_TYPE_MF:
				case (ushort)DNS_TYPE.DNS_TYPE_CNAME:
				case (ushort)DNS_TYPE.DNS_TYPE_MB:
				case (ushort)DNS_TYPE.DNS_TYPE_MG:
				case (ushort)DNS_TYPE.DNS_TYPE_MR:
				case (ushort)DNS_TYPE.DNS_TYPE_PTR:
					Data = (DNS_PTR_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_PTR_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_HINFO:
				case (ushort)DNS_TYPE.DNS_TYPE_X25:
				case (ushort)DNS_TYPE.DNS_TYPE_ISDN:
					Data = (DNS_TXT_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TXT_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_MINFO:
				case (ushort)DNS_TYPE.DNS_TYPE_RP:
					Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_MINFO_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_MX:
				case (ushort)DNS_TYPE.DNS_TYPE_AFSDB:
				case (ushort)DNS_TYPE.DNS_TYPE_RT:
					Data = (DNS_MX_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_MX_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_NULL:
					Data = (DNS_NULL_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_NULL_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_SOA:
					Data = (DNS_SOA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_SOA_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_WKS:
					Data = (DNS_WKS_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WKS_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_AAAA:
					Data = (DNS_AAAA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_AAAA_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_ATMA:
					Data = (DNS_ATMA_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_ATMA_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_WINSR:
					Data = (DNS_WINSR_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WINSR_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_SRV:
					Data = (DNS_SRV_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_SRV_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_TKEY:
					Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TKEY_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_TSIG:
					Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_TSIG_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_WINS:
					Data = (DNS_WINS_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_WINS_DATA));
					break;
				case (ushort)DNS_TYPE.DNS_TYPE_LOC:
					Data = (DNS_LOC_DATA)Marshal.PtrToStructure(new IntPtr(ptr),typeof(DNS_LOC_DATA));
					break;
				// Transfer and mailbox query types carry no data structure here, so Data is null.
				case (ushort)DNS_TYPE.DNS_TYPE_IXFR:
				case (ushort)DNS_TYPE.DNS_TYPE_AXFR:
				case (ushort)DNS_TYPE.DNS_TYPE_MAILB:
				case (ushort)DNS_TYPE.DNS_TYPE_MAILA:
					Data = null;
					break;
				default:
					Data = null;
					break;
			}
		}

		#endregion
	}
}
