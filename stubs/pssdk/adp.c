/* Stand-in for pssdk.dll: network adapters (Adp*). No frame reaches a real network: what an opened
 * adapter sends travels on an in-memory wire to every opened adapter of the same configuration (the
 * sender too, unless UseDontLoopBack). There the receive path works as the driver's would: the MAC
 * filter, a pool of PacketPool frames (Missed counts those that find it full), the adapter's threads,
 * the user filter (what its RET returns caps the bytes captured), then OnPacketReceive or the
 * ReceiveQueue (LostCount counts those that find no free item). */
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include "pssdk.h"

/* HNMacFilter */
enum { mfBroadcast = 1, mfOwnerRecv = 2, mfOwnerAll = 4, mfAll = 8 };
/* HNNetAdapterStateChange */
enum { scConnect = 1, scDisconnect = 2, scInterfaceBind = 4, scInterfaceUnbind = 8 };
/* NDIS */
enum { NdisRequestSetInformation = 1 };
#define NDIS_STATUS_SUCCESS				0x00000000u
#define NDIS_STATUS_NOT_SUPPORTED		0xC00000BBu
#define NDIS_STATUS_BUFFER_TOO_SHORT	0xC0010016u
#define OID_GEN_MAXIMUM_FRAME_SIZE		0x00010106u
#define OID_GEN_LINK_SPEED				0x00010107u
#define OID_GEN_CURRENT_PACKET_FILTER	0x0001010Eu
#define OID_GEN_MEDIA_CONNECT_STATUS	0x00010114u
#define OID_GEN_XMIT_OK					0x00020101u
#define OID_GEN_RCV_OK					0x00020102u
#define OID_802_3_PERMANENT_ADDRESS		0x01010101u
#define OID_802_3_CURRENT_ADDRESS		0x01010102u

typedef struct frame { struct frame *next; uint64_t id; int64_t time; uint32_t len; uint8_t data[]; } frame_t;

typedef struct adp {
	struct adp *next;			/* on the wire while opened */
	pthread_mutex_t lock;
	pthread_cond_t cond;
	void *cfg, *bpf, *rq, *sq;
	int mac_filter, bpf_active, fast, hiprec, noloop, nthreads, running, opened, stop, async, carrier;
	uint32_t pool, pooled;
	frame_t *head, *tail;
	int64_t open_time, polled;	/* polled: when the carrier was last read */
	uint64_t ids, live[NSTAT], shown[NSTAT];
	pthread_t th[MAXTH], sender;
	void (*on_begin)(void *, void **); void *p_begin;
	void (*on_end)(void *, void *); void *p_end;
	on_recv_t on_recv; void *p_recv;
	void (*on_sent)(void *, void *, uint32_t); void *p_sent;
	void (*on_state)(void *, int); void *p_state;
	void (*on_stat)(void *, int, int64_t *); void *p_stat;
	void (*on_req)(void *, void *, int, uint32_t, void *, uint32_t, uint32_t, uint32_t, uint32_t); void *p_req;
} adp_t;

/* An asynchronous send, request or statistics call, run on a thread of its own */
typedef struct { adp_t *a; void *key, *buf; int type, count; uint32_t oid, size; uint8_t data[]; } job_t;

#define ADP(h)	((adp_t *)(h))

static pthread_mutex_t g_wire = PTHREAD_MUTEX_INITIALIZER;
static adp_t *g_open;			/* the opened adapters */

int64_t now_us(void)
{
	struct timespec t;
	clock_gettime(CLOCK_REALTIME, &t);
	return (int64_t)t.tv_sec * 1000000 + t.tv_nsec / 1000;
}

int max_threads(void)
{
	long n = sysconf(_SC_NPROCESSORS_ONLN);
	return n < 1 ? 1 : n > MAXTH ? MAXTH : (int)n;
}

EXPORT void *AdpCreate(void)
{
	adp_t *a = calloc(1, sizeof(adp_t));
	pthread_mutex_init(&a->lock, NULL);
	pthread_cond_init(&a->cond, NULL);
	a->mac_filter = mfAll;
	a->nthreads = 1;
	a->pool = 256;
	return a;
}

/* ---- the wire ---- */

static int mac_pass(adp_t *b, const uint8_t *d, uint32_t len)
{
	static const uint8_t bcast[6] = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
	uint8_t own[32] = { 0 };
	int mf = b->mac_filter, is_b, is_own;
	if (mf & mfAll) return 1;
	if (len < 6) return 0;
	AdpCfgGetMACAddress(b->cfg, own, sizeof own);
	is_b = !memcmp(d, bcast, 6);
	is_own = !memcmp(d, own, 6);
	return (mf & mfBroadcast && is_b) || (mf & mfOwnerRecv && is_own) || (mf & mfOwnerAll && (is_b || is_own));
}

/* Every opened adapter of a's configuration whose MAC filter lets the frame through gets it in its pool. */
static void wire_send(adp_t *a, const uint8_t *data, uint32_t len)
{
	COUNT(a->live, TRAN_OK);
	pthread_mutex_lock(&g_wire);
	for (adp_t *b = g_open; b; b = b->next) {
		if (b->cfg != a->cfg || (b == a && a->noloop)) continue;
		COUNT(b->live, RECV_OK);
		if (!mac_pass(b, data, len)) continue;
		pthread_mutex_lock(&b->lock);
		if (b->pooled >= b->pool) COUNT(b->live, MISSED);
		else {
			frame_t *f = malloc(sizeof(frame_t) + len);
			f->next = NULL;
			f->id = ++b->ids;
			f->time = now_us();
			if (!b->hiprec) f->time -= f->time % 1000;
			f->len = len;
			memcpy(f->data, data, len);
			if (b->tail) b->tail->next = f; else b->head = f;
			b->tail = f;
			b->pooled++;
			pthread_cond_signal(&b->cond);
		}
		pthread_mutex_unlock(&b->lock);
	}
	pthread_mutex_unlock(&g_wire);
}

/* What a send must pass: an opened adapter, its driver, a count of one or more, and a frame no longer
 * than the configuration's MaxPacketSize plus its MAC header. */
static int send_check(adp_t *a, const void *p, uint32_t size, int count)
{
	if (!a) return HNERR_INVALID_HANDLE;
	if (!a->opened) return HNERR_ADAPTER_NOT_OPENED;
	if (!g_protocol_installed) return HNERR_DRIVER_NOT_LOADED;
	if (!p) return HNERR_ADDR_ERR;
	if (count < 1) return HNERR_COUNT_ERR;
	if (size > (uint32_t)(AdpCfgGetMaxPacketSize(a->cfg) + AdpCfgGetMACHeaderSize(a->cfg))) {
		COUNT(a->live, TRAN_ERR);
		return HNERR_SIZE_ERR;
	}
	return HNERR_OK;
}

EXPORT int AdpSyncSend(void *h, const uint8_t *p, uint32_t size)
{
	int r = send_check(h, p, size, 1);
	if (r == HNERR_OK) wire_send(h, p, size);
	return r;
}

/* ---- receiving ---- */

int rx_deliver(pkt_t *k, void *bpf, void *q, on_recv_t cb, void *param, void *thp, uint64_t *c)
{
	COUNT(c, RECV);
	if (bpf) {
		uint32_t n = bpf_filter(bpf, k->data, k->inc, &k->mark);
		if (!n) { COUNT(c, REJECT); return 0; }
		if (n < k->inc) k->inc = n;
	}
	COUNT(c, ACCEPT);
	if (!q) {
		COUNT(c, PROCESS);
		if (cb) cb(param, thp, k, k->data, k->inc);
		return 1;
	}
	pkt_t *p = que_take(q, 0, 0);
	if (!p) { COUNT(c, LOST); return 1; }
	p->size = k->size; p->id = k->id; p->time = k->time; p->mark = k->mark; p->medium = k->medium;
	p->inc = k->inc < p->max ? k->inc : p->max;
	memcpy(p->data, k->data, p->inc);
	COUNT(c, PROCESS);
	que_put(q, 1, p);
	return 1;
}

static void deliver(adp_t *a, void *thp, frame_t *f)
{
	pkt_t k = { .max = f->len, .size = f->len, .inc = f->len, .id = f->id, .time = f->time, .data = f->data };
	rx_deliver(&k, a->bpf_active ? a->bpf : NULL, a->rq, a->on_recv, a->p_recv, thp, a->live);
}

static void *receiver(void *arg)
{
	adp_t *a = arg;
	void *thp = NULL;
	frame_t *f;
	if (a->on_begin) a->on_begin(a->p_begin, &thp);
	pthread_mutex_lock(&a->lock);
	for (;;) {
		while (!a->stop && !a->head) pthread_cond_wait(&a->cond, &a->lock);
		if (a->stop) break;
		f = a->head;
		if (!(a->head = f->next)) a->tail = NULL;
		a->pooled--;
		pthread_mutex_unlock(&a->lock);
		deliver(a, thp, f);
		free(f);
		pthread_mutex_lock(&a->lock);
	}
	pthread_mutex_unlock(&a->lock);
	if (a->on_end) a->on_end(a->p_end, thp);
	return NULL;
}

static int connected(adp_t *a);

/* Sends what is put into the full list of the send queue, and returns it to the free one; watches the
 * interface's carrier and raises OnStateChange when the cable goes (scDisconnect) or comes back
 * (scConnect). */
static void *sender(void *arg)
{
	adp_t *a = arg;
	while (!__atomic_load_n(&a->stop, __ATOMIC_RELAXED)) {
		void *q = a->sq;
		int64_t t = now_us();
		if (t - a->polled >= 50000) {
			int c = connected(a);
			a->polled = t;
			if (c != a->carrier) {
				a->carrier = c;
				if (a->on_state) a->on_state(a->p_state, c ? scConnect : scDisconnect);
			}
		}
		pkt_t *p = q ? que_take(q, 1, 50) : NULL;
		if (!q) usleep(50000);
		if (!p) continue;
		if (send_check(a, p->data, p->inc, 1) == HNERR_OK) wire_send(a, p->data, p->inc);
		que_put(q, 0, p);
	}
	return NULL;
}

/* ---- opening ---- */

EXPORT int AdpOpenAdapter(void *h)
{
	adp_t *a = h;
	int r = HNERR_OK;
	if (!a) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&g_wire);
	if (a->opened) r = HNERR_ADAPTER_ALREADY_OPENED;
	else if (!a->cfg) r = HNERR_CONFIG_NOT_DEFINED;
	else if (!g_protocol_installed) r = HNERR_DRIVER_NOT_LOADED;
	else {
		memset(a->live, 0, sizeof a->live);
		memset(a->shown, 0, sizeof a->shown);
		a->ids = 0;
		a->stop = 0;
		a->open_time = now_us();
		a->carrier = connected(a);
		for (a->running = 0; a->running < a->nthreads; a->running++) pthread_create(&a->th[a->running], NULL, receiver, a);
		pthread_create(&a->sender, NULL, sender, a);
		a->opened = 1;
		a->next = g_open;
		g_open = a;
	}
	pthread_mutex_unlock(&g_wire);
	return r;
}

/* Takes the adapter off the wire, ends its threads (OnThreadEnd) and waits for its asynchronous calls. */
EXPORT int AdpCloseAdapter(void *h)
{
	adp_t *a = h, **at;
	frame_t *f;
	if (!a) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&g_wire);
	if (!a->opened) { pthread_mutex_unlock(&g_wire); return HNERR_ADAPTER_NOT_OPENED; }
	for (at = &g_open; *at != a; at = &(*at)->next);
	*at = a->next;
	a->opened = 0;
	pthread_mutex_unlock(&g_wire);
	pthread_mutex_lock(&a->lock);
	a->stop = 1;
	pthread_cond_broadcast(&a->cond);
	pthread_mutex_unlock(&a->lock);
	for (int i = 0; i < a->running; i++) pthread_join(a->th[i], NULL);
	pthread_join(a->sender, NULL);
	pthread_mutex_lock(&a->lock);
	while (a->async) pthread_cond_wait(&a->cond, &a->lock);
	while ((f = a->head)) { a->head = f->next; free(f); }
	a->tail = NULL;
	a->pooled = 0;
	pthread_mutex_unlock(&a->lock);
	return HNERR_OK;
}

/* Dispose or the finalizer destroys it: no callback any more. */
EXPORT int AdpDestroy(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	adp_t *a = h;
	a->on_begin = NULL; a->on_end = NULL; a->on_recv = NULL; a->on_sent = NULL;
	a->on_state = NULL; a->on_stat = NULL; a->on_req = NULL;
	AdpCloseAdapter(h);
	free(h);
	return HNERR_OK;
}

void adp_driver_state(int installed)
{
	struct { void (*fn)(void *, int); void *param; } calls[64];
	int n = 0;
	pthread_mutex_lock(&g_wire);
	for (adp_t *a = g_open; a && n < 64; a = a->next)
		if (a->on_state) { calls[n].fn = a->on_state; calls[n++].param = a->p_state; }
	pthread_mutex_unlock(&g_wire);
	while (n--) calls[n].fn(calls[n].param, installed ? scInterfaceBind : scInterfaceUnbind);
}

EXPORT int AdpIsOpened(void *h) { return h ? ADP(h)->opened : 0; }

EXPORT uint32_t AdpGetOpenTime(void *h, int32_t *hi) { return split64(h && ADP(h)->opened ? ADP(h)->open_time : 0, hi); }

EXPORT int AdpGetMaxThreadCount(void *h) { return max_threads(); }
EXPORT int AdpGetThreadCount(void *h) { return h ? ADP(h)->nthreads : 0; }

/* The threads of the next OpenAdapter: one to MaxThreadCount. */
int threads_set(int *nthreads, int n)
{
	if (!nthreads) return HNERR_INVALID_HANDLE;
	if (n < 1 || n > max_threads()) return HNERR_ADAPTER_THREAD_COUNT;
	*nthreads = n;
	return HNERR_OK;
}

EXPORT int AdpSetThreadCount(void *h, int n) { return threads_set(h ? &ADP(h)->nthreads : NULL, n); }

/* ---- the configuration's link ---- */

static uint32_t link_speed(adp_t *a)
{
	char buf[32];
	long mbps;
	if (!a || !a->cfg) return 0;
	read_sys(AdpCfgGetAdapterName(a->cfg), "speed", buf, sizeof buf);
	mbps = strtol(buf, NULL, 10);
	return mbps > 0 ? (uint32_t)mbps * 10000 : 0;	/* NDIS counts in 100 bit/s */
}

static int connected(adp_t *a)
{
	char buf[8];
	return a && a->cfg && read_sys(AdpCfgGetAdapterName(a->cfg), "carrier", buf, sizeof buf) && buf[0] == '1';
}

EXPORT uint32_t AdpGetLinkSpeed(void *h) { return link_speed(h); }
EXPORT int AdpGetConnectStatus(void *h) { return connected(h); }

/* ---- statistics ---- */

HANDLE_COUNTER(adp_t, AdpGetTranWithoutErr, shown, TRAN_OK)
HANDLE_COUNTER(adp_t, AdpGetRecvWithoutErr, shown, RECV_OK)
HANDLE_COUNTER(adp_t, AdpGetTranWithErr, shown, TRAN_ERR)
HANDLE_COUNTER(adp_t, AdpGetRecvWithErr, shown, RECV_ERR)
HANDLE_COUNTER(adp_t, AdpGetMissed, shown, MISSED)
HANDLE_COUNTER(adp_t, AdpGetRecvCount, shown, RECV)
HANDLE_COUNTER(adp_t, AdpGetAcceptCount, shown, ACCEPT)
HANDLE_COUNTER(adp_t, AdpGetRejectCount, shown, REJECT)
HANDLE_COUNTER(adp_t, AdpGetProcessCount, shown, PROCESS)
HANDLE_COUNTER(adp_t, AdpGetLostCount, shown, LOST)

/* The counters above read what the last update took: the NDIS ones or the user ones. */
int stats_take(int opened, uint64_t *shown, uint64_t *live, int from, int to)
{
	if (!opened) return HNERR_ADAPTER_NOT_OPENED;
	for (int i = from; i < to; i++) shown[i] = __atomic_load_n(&live[i], __ATOMIC_RELAXED);
	return HNERR_OK;
}

static int update(adp_t *a, int from, int to)
{
	return a ? stats_take(a->opened, a->shown, a->live, from, to) : HNERR_INVALID_HANDLE;
}

EXPORT int AdpUpdateAdapterStatistics(void *h) { return update(h, TRAN_OK, RECV); }
EXPORT int AdpUpdateUserStatistics(void *h) { return update(h, RECV, NSTAT); }

/* ---- asynchronous calls ---- */

static int spawn(adp_t *a, void *(*fn)(void *), job_t *j)
{
	pthread_t t;
	j->a = a;
	pthread_mutex_lock(&a->lock);
	a->async++;
	pthread_mutex_unlock(&a->lock);
	if (!pthread_create(&t, NULL, fn, j)) { pthread_detach(t); return HNERR_OK; }
	pthread_mutex_lock(&a->lock);
	a->async--;
	pthread_mutex_unlock(&a->lock);
	free(j);
	return HNERR_THREAD_ERR;
}

static void *job_done(job_t *j)
{
	adp_t *a = j->a;
	free(j);
	pthread_mutex_lock(&a->lock);
	a->async--;
	pthread_cond_broadcast(&a->cond);
	pthread_mutex_unlock(&a->lock);
	return NULL;
}

static void *async_send(void *arg)
{
	job_t *j = arg;
	int i;
	for (i = 0; i < j->count && j->a->opened; i++) wire_send(j->a, j->data, j->size);
	if (j->a->on_sent) j->a->on_sent(j->a->p_sent, j->key, i);
	return job_done(j);
}

/* Count copies of the frame, then OnAsyncSend with the Key and the number sent. */
EXPORT int AdpAsyncSend(void *h, const uint8_t *p, uint32_t size, int count, void *key)
{
	int r = send_check(h, p, size, count);
	if (r != HNERR_OK) return r;
	job_t *j = malloc(sizeof(job_t) + size);
	j->key = key; j->count = count; j->size = size;
	memcpy(j->data, p, size);
	return spawn(h, async_send, j);
}

static void *async_stat(void *arg)
{
	job_t *j = arg;
	int64_t v = (int64_t)__atomic_load_n(&j->a->live[j->type], __ATOMIC_RELAXED);
	if (j->a->on_stat) j->a->on_stat(j->a->p_stat, j->type, &v);
	return job_done(j);
}

/* OnStatistics with the counter that the HNStatisticsType names. */
EXPORT int AdpGetAsyncStatistics(void *h, int type)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (!ADP(h)->opened) return HNERR_ADAPTER_NOT_OPENED;
	if (type < TRAN_OK || type > PROCESS) return HNERR_WRONG_PARAMETER;
	job_t *j = calloc(1, sizeof(job_t));
	j->type = type;
	return spawn(h, async_stat, j);
}

/* Answers a query OID from the configuration and the counters as NDIS does: the bytes used, or the
 * bytes needed where the buffer is too short. */
static uint32_t request(adp_t *a, uint32_t oid, int type, void *buf, uint32_t size, uint32_t *used, uint32_t *needed)
{
	uint8_t v[8] = { 0 };
	uint32_t n = 4, u = 0;
	uint64_t count;
	int mf = a->mac_filter;
	*used = *needed = 0;
	if (type == NdisRequestSetInformation) return NDIS_STATUS_NOT_SUPPORTED;
	switch (oid) {
	case OID_GEN_MAXIMUM_FRAME_SIZE: u = AdpCfgGetMaxPacketSize(a->cfg); break;
	case OID_GEN_LINK_SPEED: u = link_speed(a); break;
	case OID_GEN_MEDIA_CONNECT_STATUS: u = !connected(a); break;	/* 0 connected, 1 disconnected */
	case OID_GEN_CURRENT_PACKET_FILTER:	/* directed 1, broadcast 4, promiscuous 0x20 */
		u = (mf & (mfOwnerRecv | mfOwnerAll) ? 1 : 0) | (mf & (mfBroadcast | mfOwnerAll) ? 4 : 0) | (mf & mfAll ? 0x20 : 0);
		break;
	case OID_802_3_CURRENT_ADDRESS: case OID_802_3_PERMANENT_ADDRESS:
		AdpCfgGetMACAddress(a->cfg, v, sizeof v);
		n = 6;
		break;
	case OID_GEN_XMIT_OK: case OID_GEN_RCV_OK:	/* 4 bytes where the buffer holds only those, else 8 */
		count = __atomic_load_n(&a->live[oid == OID_GEN_XMIT_OK ? TRAN_OK : RECV_OK], __ATOMIC_RELAXED);
		memcpy(v, &count, 8);
		n = size >= 4 && size < 8 ? 4 : 8;
		break;
	default:
		return NDIS_STATUS_NOT_SUPPORTED;
	}
	if (u) memcpy(v, &u, 4);
	if (size < n || !buf) { *needed = n; return NDIS_STATUS_BUFFER_TOO_SHORT; }
	memcpy(buf, v, n);
	*used = n;
	return NDIS_STATUS_SUCCESS;
}

EXPORT int AdpSyncRequest(void *h, uint32_t oid, int type, void *buf, uint32_t size, uint32_t *used, uint32_t *needed, uint32_t *status)
{
	uint32_t u, n, s;
	if (!h) return HNERR_INVALID_HANDLE;
	if (!ADP(h)->opened) return HNERR_ADAPTER_NOT_OPENED;
	s = request(h, oid, type, buf, size, &u, &n);
	if (used) *used = u;
	if (needed) *needed = n;
	if (status) *status = s;
	return s == NDIS_STATUS_SUCCESS ? HNERR_OK : HNERR_ADAPTER_REQ_ERR;
}

static void *async_request(void *arg)
{
	job_t *j = arg;
	uint32_t u, n, s = request(j->a, j->oid, j->type, j->buf, j->size, &u, &n);
	if (j->a->on_req) j->a->on_req(j->a->p_req, j->key, j->type, j->oid, j->buf, j->size, u, n, s);
	return job_done(j);
}

/* The answer comes in OnAsyncRequest with the Key. */
EXPORT int AdpAsyncRequest(void *h, uint32_t oid, int type, void *buf, uint32_t size, void *key)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (!ADP(h)->opened) return HNERR_ADAPTER_NOT_OPENED;
	job_t *j = calloc(1, sizeof(job_t));
	j->key = key; j->oid = oid; j->type = type; j->buf = buf; j->size = size;
	return spawn(h, async_request, j);
}

/* ---- properties: the setters answer what they replace (1 for a bool) ---- */

HANDLE_FIELD(adp_t, void *, AdpGetConfig, AdpSetConfig, cfg)
HANDLE_FIELD(adp_t, void *, AdpGetUserFilter, AdpSetUserFilter, bpf)
HANDLE_FIELD(adp_t, void *, AdpGetReceiveQueue, AdpSetReceiveQueue, rq)
HANDLE_FIELD(adp_t, void *, AdpGetSendQueue, AdpSetSendQueue, sq)
HANDLE_FIELD(adp_t, int, AdpGetMacFilter, AdpSetMacFilter, mac_filter)
HANDLE_FIELD(adp_t, uint32_t, AdpGetPacketPool, AdpSetPacketPool, pool)
HANDLE_BOOL(adp_t, AdpGetUserFilterActive, AdpSetUserFilterActive, bpf_active)
HANDLE_BOOL(adp_t, AdpGetUseFastUserFilter, AdpSetUseFastUserFilter, fast)
HANDLE_BOOL(adp_t, AdpGetUseHighPrecisionTime, AdpSetUseHighPrecisionTime, hiprec)
HANDLE_BOOL(adp_t, AdpGetUseDontLoopBack, AdpSetUseDontLoopBack, noloop)

SET_CALLBACK(AdpSetOnThreadBegin, adp_t, on_begin, p_begin, void (*f)(void *, void **))
SET_CALLBACK(AdpSetOnThreadEnd, adp_t, on_end, p_end, void (*f)(void *, void *))
SET_CALLBACK(AdpSetOnPacketRecv, adp_t, on_recv, p_recv, void (*f)(void *, void *, void *, void *, uint32_t))
SET_CALLBACK(AdpSetOnAsyncSend, adp_t, on_sent, p_sent, void (*f)(void *, void *, uint32_t))
SET_CALLBACK(AdpSetOnStateChange, adp_t, on_state, p_state, void (*f)(void *, int))
SET_CALLBACK(AdpSetOnStatistics, adp_t, on_stat, p_stat, void (*f)(void *, int, int64_t *))
SET_CALLBACK(AdpSetOnAsyncRequest, adp_t, on_req, p_req, void (*f)(void *, void *, int, uint32_t, void *, uint32_t, uint32_t, uint32_t, uint32_t))
