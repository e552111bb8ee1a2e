/*
 * Stands in for the Windows system DLLs the program calls by DllImport (mapped to this library
 * by <dllmap> in the program's config): iphlpapi GetIpAddrTable (from getifaddrs), dnsapi
 * DnsQuery_A (the system resolver) and DnsRecordListFree, and winmm waveOutSetVolume /
 * waveOutGetVolume (a plain device stand-in keeping the level). Each takes its arguments as the
 * program's C# passes them.
 */
#define _GNU_SOURCE
#include <arpa/nameser.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netdb.h>
#include <netinet/in.h>
#include <resolv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INSUFFICIENT_BUFFER 122
#define DNS_ERROR_RCODE_SERVER_FAILURE 9002
#define DNS_ERROR_RCODE_NAME_ERROR 9003
#define DNS_INFO_NO_RECORDS 9501

/* MIB_IPADDRTABLE: a 4-byte count, then 24-byte rows */
typedef struct
{
	uint32_t dwAddr, dwIndex, dwMask, dwBCastAddr, dwReasmSize;
	uint16_t unused1, wType;
} MIB_IPADDRROW;

uint32_t GetIpAddrTable(void *table, uint32_t *size, int order)
{
	struct ifaddrs *list, *ifa;
	MIB_IPADDRROW *row;
	uint32_t n = 0;

	if (getifaddrs(&list) != 0)
		return 1;
	for (ifa = list; ifa; ifa = ifa->ifa_next)
		if (ifa->ifa_addr && ifa->ifa_addr->sa_family == AF_INET)
			n++;
	if (table == NULL || *size < 4 + n * sizeof(MIB_IPADDRROW))
	{
		*size = 4 + n * sizeof(MIB_IPADDRROW);
		freeifaddrs(list);
		return ERROR_INSUFFICIENT_BUFFER;
	}
	*(uint32_t *)table = n;
	row = (MIB_IPADDRROW *)((char *)table + 4);
	for (ifa = list; ifa; ifa = ifa->ifa_next)
	{
		if (!ifa->ifa_addr || ifa->ifa_addr->sa_family != AF_INET)
			continue;
		memset(row, 0, sizeof(*row));
		row->dwAddr = ((struct sockaddr_in *)ifa->ifa_addr)->sin_addr.s_addr;
		if (ifa->ifa_netmask)
			row->dwMask = ((struct sockaddr_in *)ifa->ifa_netmask)->sin_addr.s_addr;
		if ((ifa->ifa_flags & IFF_BROADCAST) && ifa->ifa_broadaddr)
			row->dwBCastAddr = ((struct sockaddr_in *)ifa->ifa_broadaddr)->sin_addr.s_addr;
		row->dwIndex = if_nametoindex(ifa->ifa_name);
		row->dwReasmSize = 65535;
		row->wType = 1;	/* MIB_IPADDR_PRIMARY */
		row++;
	}
	freeifaddrs(list);
	return 0;
}

/* DNS_RECORD as windns.h lays it out, with room for its strings */
typedef struct record
{
	struct record *pNext;
	char *pName;
	uint16_t wType, wDataLength;
	uint32_t flags, dwTtl, dwReserved;
	union
	{
		uint32_t a;
		char *name;	/* CNAME, PTR */
		struct { char *pNameTarget; uint16_t wPriority, wWeight, wPort, Pad; } srv;
	} data;
	char owner[NS_MAXDNAME];
	char target[NS_MAXDNAME];
} record;

/* A query's records are one block, freed by the program with DnsRecordListFree */
void DnsRecordListFree(record *list, int type)
{
	free(list);
}

static void link_records(record *r, int n, record **result)
{
	int i;

	for (i = 0; i < n; i++)
	{
		r[i].pNext = i + 1 < n ? &r[i + 1] : NULL;
		r[i].pName = r[i].owner;
		r[i].flags = 1 | (3 << 3);	/* answer section, ANSI names */
	}
	*result = r;
}

/* A records: hosts file first, then DNS, as Windows does */
static uint32_t query_a(const char *name, record **result)
{
	struct addrinfo hints, *list, *ai;
	record *r;
	int n = 0;

	memset(&hints, 0, sizeof(hints));
	hints.ai_family = AF_INET;
	hints.ai_socktype = SOCK_DGRAM;
	if (getaddrinfo(name, NULL, &hints, &list) != 0)
		return DNS_ERROR_RCODE_NAME_ERROR;
	for (ai = list; ai; ai = ai->ai_next)
		n++;
	if ((r = calloc(n, sizeof(record))) == NULL)
	{
		freeaddrinfo(list);
		return DNS_ERROR_RCODE_SERVER_FAILURE;
	}
	for (n = 0, ai = list; ai; ai = ai->ai_next, n++)
	{
		snprintf(r[n].owner, NS_MAXDNAME, "%s", name);
		r[n].wType = ns_t_a;
		r[n].wDataLength = 4;
		r[n].data.a = ((struct sockaddr_in *)ai->ai_addr)->sin_addr.s_addr;
	}
	freeaddrinfo(list);
	link_records(r, n, result);
	return 0;
}

uint32_t DnsQuery_A(const char *name, uint16_t type, uint32_t options, uint32_t extra, record **result, uint32_t reserved)
{
	unsigned char answer[NS_PACKETSZ * 4];
	ns_msg msg;
	ns_rr rr;
	record *r;
	int len, i, n;

	*result = NULL;
	if (type == ns_t_a)
		return query_a(name, result);
	len = res_query(name, ns_c_in, type, answer, sizeof(answer));
	if (len < 0)
		return h_errno == HOST_NOT_FOUND ? DNS_ERROR_RCODE_NAME_ERROR :
			h_errno == NO_DATA ? DNS_INFO_NO_RECORDS : DNS_ERROR_RCODE_SERVER_FAILURE;
	if (ns_initparse(answer, len, &msg) < 0)
		return DNS_ERROR_RCODE_SERVER_FAILURE;
	if (ns_msg_count(msg, ns_s_an) == 0)
		return DNS_INFO_NO_RECORDS;
	if ((r = calloc(ns_msg_count(msg, ns_s_an), sizeof(record))) == NULL)
		return DNS_ERROR_RCODE_SERVER_FAILURE;
	for (i = n = 0; i < ns_msg_count(msg, ns_s_an); i++)
	{
		const unsigned char *rd;

		if (ns_parserr(&msg, ns_s_an, i, &rr) < 0)
			continue;
		rd = ns_rr_rdata(rr);
		snprintf(r[n].owner, NS_MAXDNAME, "%s", ns_rr_name(rr));
		r[n].wType = ns_rr_type(rr);
		r[n].dwTtl = ns_rr_ttl(rr);
		switch (ns_rr_type(rr))
		{
		case ns_t_a:
			r[n].wDataLength = 4;
			memcpy(&r[n].data.a, rd, 4);
			break;
		case ns_t_cname:
		case ns_t_ptr:
			r[n].wDataLength = sizeof(char *);
			dn_expand(ns_msg_base(msg), ns_msg_end(msg), rd, r[n].target, NS_MAXDNAME);
			r[n].data.name = r[n].target;
			break;
		case ns_t_srv:
			r[n].wDataLength = sizeof(r[n].data.srv);
			r[n].data.srv.wPriority = ns_get16(rd);
			r[n].data.srv.wWeight = ns_get16(rd + 2);
			r[n].data.srv.wPort = ns_get16(rd + 4);
			dn_expand(ns_msg_base(msg), ns_msg_end(msg), rd + 6, r[n].target, NS_MAXDNAME);
			r[n].data.srv.pNameTarget = r[n].target;
			break;
		default:
			continue;	/* no layout here: left out */
		}
		n++;
	}
	if (n == 0)
		return DNS_INFO_NO_RECORDS;
	link_records(r, n, result);
	return 0;
}

/* The sound device's volume: left channel in the low word, right in the high word */
static uint32_t volume = 0xffffffff;

uint32_t waveOutSetVolume(void *device, uint32_t level)
{
	volume = level;
	return 0;
}

uint32_t waveOutGetVolume(void *device, uint32_t *level)
{
	*level = volume;
	return 0;
}
