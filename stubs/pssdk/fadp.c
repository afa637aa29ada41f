/* Stand-in for pssdk.dll: capture-file adapters (FAdp*). They write and read tcpdump (pcap) files: a
 * 24-byte file header (magic, version 2.4, snap length = MaxPacketSize, link type of the MediumType),
 * then a 16-byte record header (seconds, microseconds, bytes kept, bytes on the wire) before each
 * packet. A file is read packet by packet with GetNextPacket or, in AutoMode, by a thread of the
 * adapter that hands each packet to OnPacketReceive or the PacketsQueue and closes the file at its
 * end; either way through the user filter and the counters, as on a network adapter. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pthread.h>
#include <byteswap.h>
#include "pssdk.h"

#define PCAP_US		0xA1B2C3D4u
#define PCAP_NS		0xA1B23C4Du
#define HEADER		24

enum { fmNone, fmRead, fmWrite };
enum { cfTcpdump };	/* HNCapFormat: the one format */

typedef struct {
	pthread_mutex_t lock;
	FILE *f;
	int mode, automode, bpf_active, fast, medium, swap, nano, stop, thread;
	void *bpf, *q;
	uint32_t max, limit, snap;		/* snap: the snapshot length of the file being written */
	uint64_t size, ids, live[NSTAT];
	int64_t open_time;
	pthread_t th;
	void (*on_begin)(void *, void **); void *p_begin;
	void (*on_end)(void *, void *); void *p_end;
	on_recv_t on_recv; void *p_recv;
	void (*on_close)(void *, void *, uint32_t); void *p_close;
} fadp_t;

#define FADP(h)	((fadp_t *)(h))

/* HNNetAdapterType and the pcap link type of the same medium */
static const int links[][2] = { { atEthernet, 1 }, { atTokenRing, 6 }, { atFDDI, 10 } };

static int link_of(int medium, int from, int to)
{
	for (size_t i = 0; i < sizeof links / sizeof links[0]; i++)
		if (links[i][from] == medium) return links[i][to];
	return -1;
}

EXPORT void *FAdpCreate(void)
{
	fadp_t *a = calloc(1, sizeof(fadp_t));
	pthread_mutex_init(&a->lock, NULL);
	a->max = 65535;
	a->medium = atEthernet;
	return a;
}

/* ---- opening and closing ---- */

static int open_file(fadp_t *a, const uint16_t *name, int mode)
{
	if (!a) return HNERR_INVALID_HANDLE;
	if (a->mode) return HNERR_ADAPTER_ALREADY_OPENED;
	if (a->thread) { pthread_join(a->th, NULL); a->thread = 0; }
	char *u = utf8_of(name);
	a->f = fopen(u, mode == fmRead ? "rb" : "wb");
	free(u);
	if (!a->f) return HNERR_OPEN_FILE;
	memset(a->live, 0, sizeof a->live);
	a->ids = a->size = a->stop = 0;
	a->open_time = now_us();
	a->mode = mode;
	return HNERR_OK;
}

static void close_file(fadp_t *a)
{
	pthread_mutex_lock(&a->lock);
	fclose(a->f);
	a->f = NULL;
	a->mode = fmNone;
	pthread_mutex_unlock(&a->lock);
}

static uint32_t rd32(fadp_t *a, uint32_t v) { return a->swap ? bswap_32(v) : v; }

/* Reads the next record into p (at most p->max bytes): HNERR_EOF at the end of the file. */
static int read_record(fadp_t *a, pkt_t *p)
{
	uint32_t r[4];
	size_t n = fread(r, 1, sizeof r, a->f);
	if (n == 0) return HNERR_EOF;
	if (n < sizeof r) return HNERR_READ_FILE;
	uint32_t inc = rd32(a, r[2]);
	if (inc > p->max) { fseek(a->f, -(long)sizeof r, SEEK_CUR); return HNERR_BAD_PACKET_LEN; }
	if (fread(p->data, 1, inc, a->f) < inc) return HNERR_READ_FILE;
	p->inc = inc;
	p->size = rd32(a, r[3]);
	p->time = (int64_t)rd32(a, r[0]) * 1000000 + rd32(a, r[1]) / (a->nano ? 1000 : 1);
	p->id = ++a->ids;
	p->mark = 0;
	p->medium = a->medium;
	return HNERR_OK;
}

/* Reads on until a packet that the user filter accepts, counting as a network adapter does; the
 * AutoMode thread (deliver) hands it to OnPacketReceive or, once it has a free item, the queue. */
static int next_packet(fadp_t *a, pkt_t *p, int deliver, void *thp)
{
	int r;
	void *q = deliver ? a->q : NULL;
	while ((r = read_record(a, p)) == HNERR_OK) {
		if (q) while (!a->stop && !QueGetFreeCount(q)) usleep(1000);
		if (rx_deliver(p, a->bpf_active ? a->bpf : NULL, q, deliver ? a->on_recv : NULL, a->p_recv, thp, a->live)) break;
	}
	return r;
}

/* AutoMode: delivers every packet, then closes the file and tells with what result. */
static void *reader(void *arg)
{
	fadp_t *a = arg;
	void *thp = NULL;
	pkt_t *p = PktCreate(a->max ? a->max : 1);
	int r = HNERR_OK;
	if (a->on_begin) a->on_begin(a->p_begin, &thp);
	while (!a->stop && (r = next_packet(a, p, 1, thp)) == HNERR_OK);
	if (a->stop) r = HNERR_OK;
	PktDestroy(p);
	if (a->on_end) a->on_end(a->p_end, thp);
	close_file(a);
	if (a->on_close) a->on_close(a->p_close, thp, r);
	return NULL;
}

EXPORT int FAdpOpenFileW(void *h, const uint16_t *name)
{
	fadp_t *a = h;
	uint32_t hd[HEADER / 4];
	int r = open_file(a, name, fmRead), medium;
	if (r != HNERR_OK) return r;
	if (fread(hd, 1, sizeof hd, a->f) < sizeof hd) r = HNERR_BAD_FILE_FORMAT;
	else {
		a->swap = hd[0] == bswap_32(PCAP_US) || hd[0] == bswap_32(PCAP_NS);
		a->nano = rd32(a, hd[0]) == PCAP_NS;
		if (rd32(a, hd[0]) != PCAP_US && !a->nano) r = HNERR_BAD_FILE_FORMAT;
		else if ((a->swap ? bswap_16(((uint16_t *)hd)[2]) : ((uint16_t *)hd)[2]) != 2) r = HNERR_FORMAT_VER;
		else if ((medium = link_of(rd32(a, hd[5]), 1, 0)) < 0) r = HNERR_BAD_MEDIUM_TYPE;
		else { a->max = rd32(a, hd[4]); a->medium = medium; }
	}
	if (r == HNERR_OK) {
		fseek(a->f, 0, SEEK_END);
		a->size = ftell(a->f);
		fseek(a->f, HEADER, SEEK_SET);
		if (a->automode) a->thread = !pthread_create(&a->th, NULL, reader, a);
	} else close_file(a);
	return r;
}

EXPORT int FAdpCreateFileW(void *h, const uint16_t *name)
{
	fadp_t *a = h;
	int r = open_file(a, name, fmWrite);
	if (r != HNERR_OK) return r;
	uint32_t hd[HEADER / 4] = { PCAP_US, 2 | 4 << 16, 0, 0, a->max, link_of(a->medium, 0, 1) };
	if (fwrite(hd, sizeof hd, 1, a->f) != 1 || fflush(a->f)) { close_file(a); return HNERR_WRITE_FILE; }
	a->size = sizeof hd;
	a->snap = a->max;
	return HNERR_OK;
}

/* Ends the AutoMode thread (which closes the file itself) or closes the file; OnFileClose follows. */
EXPORT int FAdpCloseFile(void *h)
{
	fadp_t *a = h;
	if (!a) return HNERR_INVALID_HANDLE;
	if (!a->mode) return HNERR_ADAPTER_NOT_OPENED;
	if (a->thread) {
		a->stop = 1;
		if (pthread_equal(a->th, pthread_self())) return HNERR_OK;
		pthread_join(a->th, NULL);
		a->thread = 0;
		return HNERR_OK;
	}
	close_file(a);
	if (a->on_close) a->on_close(a->p_close, NULL, HNERR_OK);
	return HNERR_OK;
}

/* Dispose or the finalizer destroys it: no callback any more. */
EXPORT int FAdpDestroy(void *h)
{
	fadp_t *a = h;
	if (!a) return HNERR_INVALID_HANDLE;
	a->on_begin = NULL; a->on_end = NULL; a->on_recv = NULL; a->on_close = NULL;
	FAdpCloseFile(a);
	if (a->thread) pthread_join(a->th, NULL);
	free(a);
	return HNERR_OK;
}

/* ---- writing and reading ---- */

static int mode_check(fadp_t *a, int mode)
{
	if (!a) return HNERR_INVALID_HANDLE;
	if (!a->mode) return HNERR_ADAPTER_NOT_OPENED;
	return a->mode == mode && !a->thread ? HNERR_OK : HNERR_INCOMPATIBLE_MODE;
}

/* Appends a record of the inc bytes at p (at most the file's snapshot length kept) from a packet of
 * size bytes, stamped with time. */
static int write_record(fadp_t *a, const void *p, uint32_t inc, uint32_t size, int64_t time)
{
	int r = mode_check(a, fmWrite);
	if (r != HNERR_OK) return r;
	if (!p) return HNERR_ADDR_ERR;
	if (inc > a->snap) inc = a->snap;
	uint32_t hd[4] = { time / 1000000, time % 1000000, inc, size < inc ? inc : size };
	pthread_mutex_lock(&a->lock);
	if (a->limit && a->size + sizeof hd + inc > a->limit) r = HNERR_FILE_SIZE_LIMIT;
	else if (fwrite(hd, sizeof hd, 1, a->f) != 1 || fwrite(p, 1, inc, a->f) != inc || fflush(a->f)) r = HNERR_WRITE_FILE;
	else a->size += sizeof hd + inc;
	pthread_mutex_unlock(&a->lock);
	return r;
}

EXPORT int FAdpSyncSend(void *h, const void *p, uint32_t size) { return write_record(h, p, size, size, now_us()); }

EXPORT int FAdpSyncSendEx(void *h, void *hPkt)
{
	pkt_t *p = hPkt;
	return p ? write_record(h, p->data, p->inc, p->size, p->time) : HNERR_INVALID_HANDLE;
}

EXPORT int FAdpGetNextPacket(void *h, void *hPkt)
{
	int r = mode_check(h, fmRead);
	if (r != HNERR_OK) return r;
	if (!hPkt) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&FADP(h)->lock);
	r = next_packet(h, hPkt, 0, NULL);
	pthread_mutex_unlock(&FADP(h)->lock);
	return r;
}

EXPORT int FAdpRewindFile(void *h)
{
	int r = mode_check(h, fmRead);
	if (r == HNERR_OK && fseek(FADP(h)->f, HEADER, SEEK_SET)) r = HNERR_READ_FILE;
	return r;
}

/* ---- properties: the setters answer what they replace (1 for a bool) ---- */

EXPORT int FAdpIsOpened(void *h) { return h && FADP(h)->mode; }

EXPORT int FAdpSetMediumType(void *h, int medium)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (link_of(medium, 0, 1) < 0) return HNERR_BAD_MEDIUM_TYPE;
	FADP(h)->medium = medium;
	return HNERR_OK;
}

EXPORT int FAdpSetCapFormat(void *h, int format)
{
	if (!h) return HNERR_INVALID_HANDLE;
	return format == cfTcpdump ? HNERR_OK : HNERR_UNKNOWN_FILE_FORMAT;
}

EXPORT int FAdpGetMediumType(void *h) { return h ? FADP(h)->medium : atUnknown; }
EXPORT int FAdpGetCapFormat(void *h) { return cfTcpdump; }
EXPORT uint32_t FAdpGetFileSize(void *h, uint32_t *hi) { return split64(h ? FADP(h)->size : 0, hi); }
EXPORT uint32_t FAdpGetOpenTime(void *h, int32_t *hi) { return split64(h && FADP(h)->mode ? FADP(h)->open_time : 0, hi); }

HANDLE_COUNTER(fadp_t, FAdpGetRecvCount, live, RECV)
HANDLE_COUNTER(fadp_t, FAdpGetAcceptCount, live, ACCEPT)
HANDLE_COUNTER(fadp_t, FAdpGetRejectCount, live, REJECT)
HANDLE_COUNTER(fadp_t, FAdpGetProcessCount, live, PROCESS)

HANDLE_FIELD(fadp_t, void *, FAdpGetUserFilter, FAdpSetUserFilter, bpf)
HANDLE_FIELD(fadp_t, void *, FAdpGetQueue, FAdpSetQueue, q)
HANDLE_FIELD(fadp_t, uint32_t, FAdpGetMaxPacketSize, FAdpSetMaxPacketSize, max)
HANDLE_FIELD(fadp_t, uint32_t, FAdpGetSizeLimit, FAdpSetSizeLimit, limit)
HANDLE_BOOL(fadp_t, FAdpGetUserFilterActive, FAdpSetUserFilterActive, bpf_active)
HANDLE_BOOL(fadp_t, FAdpGetUseFastUserFilter, FAdpSetUseFastUserFilter, fast)
HANDLE_BOOL(fadp_t, FAdpGetAutoMode, FAdpSetAutoMode, automode)

SET_CALLBACK(FAdpSetOnThreadBegin, fadp_t, on_begin, p_begin, void (*f)(void *, void **))
SET_CALLBACK(FAdpSetOnThreadEnd, fadp_t, on_end, p_end, void (*f)(void *, void *))
SET_CALLBACK(FAdpSetOnPacketRecv, fadp_t, on_recv, p_recv, on_recv_t f)
SET_CALLBACK(FAdpSetOnFileClose, fadp_t, on_close, p_close, void (*f)(void *, void *, uint32_t))
