/* Stand-in for pssdk.dll: packets (Pkt*). A packet holds its data, its sizes, id, mark, medium type,
 * time stamp and user data; the checksum and header calls work on the caller's bytes. */
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include "pssdk.h"

#define PKT(h)	((pkt_t *)(h))

EXPORT void *PktCreate(int max)
{
	if (max <= 0) return NULL;
	pkt_t *p = calloc(1, sizeof(pkt_t));
	p->data = calloc(1, max);
	p->max = max;
	return p;
}

EXPORT int PktDestroy(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	free(PKT(h)->data);
	free(h);
	return HNERR_OK;
}

HANDLE_FIELD(pkt_t, int, PktGetMediumType, PktSetMediumType, medium)
HANDLE_FIELD(pkt_t, void *, PktGetUserData, PktSetUserData, user)
HANDLE_FIELD(pkt_t, uint32_t, PktGetPacketSize, PktSetPacketSize, size)
HANDLE_FIELD(pkt_t, uint32_t, PktGetMark, PktSetMark, mark)

EXPORT uint32_t PktGetMaxPacketSize(void *h) { return h ? PKT(h)->max : 0; }
EXPORT uint32_t PktGetIncPacketSize(void *h) { return h ? PKT(h)->inc : 0; }
EXPORT uint8_t *PktGetPacketData(void *h) { return h ? PKT(h)->data : NULL; }

/* The captured part never outgrows the packet's data. */
EXPORT uint32_t PktSetIncPacketSize(void *h, uint32_t inc)
{
	if (!h) return 0;
	uint32_t old = PKT(h)->inc;
	PKT(h)->inc = inc < PKT(h)->max ? inc : PKT(h)->max;
	return old;
}

EXPORT uint32_t PktGetId(void *h, uint32_t *hi) { return split64(h ? PKT(h)->id : 0, hi); }

EXPORT uint32_t PktSetId(void *h, uint32_t lo, uint32_t hi)
{
	if (!h) return 0;
	uint32_t old = (uint32_t)PKT(h)->id;
	PKT(h)->id = ((uint64_t)hi << 32) | lo;
	return old;
}

EXPORT uint32_t PktGetTimeStamp(void *h, int32_t *hi) { return split64(h ? PKT(h)->time : 0, hi); }

EXPORT uint32_t PktSetTimeStamp(void *h, uint32_t lo, int32_t hi)
{
	if (!h) return 0;
	uint32_t old = (uint32_t)PKT(h)->time;
	PKT(h)->time = (int64_t)(((uint64_t)(uint32_t)hi << 32) | lo);
	return old;
}

/* Data, sizes, id, time, mark and medium type; the target keeps its own size and user data. */
EXPORT int PktCopyPacketToPacket(void *dst, void *src)
{
	if (!dst || !src) return HNERR_INVALID_HANDLE;
	pkt_t *d = dst, *s = src;
	if (d->max < s->inc) return HNERR_BUFFER_TOO_SMALL;
	memcpy(d->data, s->data, s->inc);
	d->size = s->size; d->inc = s->inc; d->id = s->id; d->time = s->time;
	d->mark = s->mark; d->medium = s->medium;
	return HNERR_OK;
}

/* The one's complement sum of 16-bit words as they stand in memory (so the result is stored as it
 * is, in the same order), starting from sum. */
static uint32_t sum16(const uint8_t *p, uint32_t len, uint32_t sum)
{
	for (; len > 1; p += 2, len -= 2) sum += *(const uint16_t *)p;
	if (len) {
		uint16_t last = 0;
		*(uint8_t *)&last = *p;
		sum += last;
	}
	return sum;
}

static uint16_t fold(uint32_t sum)
{
	while (sum >> 16) sum = (sum & 0xFFFF) + (sum >> 16);
	return (uint16_t)~sum;
}

/* Internet checksum of the block: 0 over a header whose checksum field is right. */
EXPORT uint16_t PktInetCheckSum(const void *p, uint32_t len)
{
	return p ? fold(sum16(p, len, 0)) : 0;
}

/* TCP or UDP checksum of a segment of len bytes, with the IPv4 pseudo-header (addresses in network
 * order). */
EXPORT uint16_t PktTransportCheckSum(const void *p, int len, int proto, uint32_t src, uint32_t dst)
{
	if (!p || len < 0) return 0;
	uint32_t sum = (src & 0xFFFF) + (src >> 16) + (dst & 0xFFFF) + (dst >> 16) + htons(proto) + htons(len);
	return fold(sum16(p, len, sum));
}

/* A 20-byte IPv4 header for a packet of len bytes in all: no options, TTL 128, its checksum set. */
EXPORT int PktIPGenerate(uint8_t *p, uint32_t len, uint32_t proto, uint32_t src, uint32_t dst)
{
	if (!p) return HNERR_ADDR_ERR;
	if (len < 20 || len > 0xFFFF) return HNERR_SIZE_ERR;
	memset(p, 0, 20);
	p[0] = 0x45;
	*(uint16_t *)(p + 2) = htons(len);
	p[8] = 128;
	p[9] = proto;
	memcpy(p + 12, &src, 4);
	memcpy(p + 16, &dst, 4);
	*(uint16_t *)(p + 10) = PktInetCheckSum(p, 20);
	return HNERR_OK;
}

/* An 8-byte UDP header for a datagram of len bytes; the checksum is left 0 (none) for the caller. */
EXPORT int PktUDPGenerate(uint8_t *p, int len, uint16_t sport, uint16_t dport)
{
	if (!p) return HNERR_ADDR_ERR;
	if (len < 8 || len > 0xFFFF) return HNERR_SIZE_ERR;
	*(uint16_t *)p = htons(sport);
	*(uint16_t *)(p + 2) = htons(dport);
	*(uint16_t *)(p + 4) = htons(len);
	*(uint16_t *)(p + 6) = 0;
	return HNERR_OK;
}

/* A 20-byte TCP header with no flags set; the checksum is left 0 for the caller. */
EXPORT int PktTCPGenerate(uint8_t *p, uint16_t sport, uint16_t dport, uint32_t seq, uint32_t ack, uint16_t win)
{
	if (!p) return HNERR_ADDR_ERR;
	memset(p, 0, 20);
	*(uint16_t *)p = htons(sport);
	*(uint16_t *)(p + 2) = htons(dport);
	seq = htonl(seq);
	ack = htonl(ack);
	memcpy(p + 4, &seq, 4);
	memcpy(p + 8, &ack, 4);
	p[12] = 5 << 4;
	*(uint16_t *)(p + 14) = htons(win);
	return HNERR_OK;
}
