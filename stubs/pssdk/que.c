/* Stand-in for pssdk.dll: packet queues (Que*). A queue owns ItemsCount packets of MaxPacketSize
 * bytes, each either in its free list or in its full one. A producer takes a free item, fills it and
 * returns it as full; a consumer (the caller, the queue's own thread, an adapter's send thread) takes
 * a full item and returns it as free. An adapter with a receive queue is such a producer. */
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <time.h>
#include <pthread.h>
#include "pssdk.h"

#define BATCH 64	/* the most packets one OnPacketsReceive hands on */

typedef struct {
	pthread_mutex_t lock;
	pthread_cond_t cond;
	uint32_t items, max, allocated;
	pkt_t *all, **list[2];			/* list[0] free, list[1] full */
	uint32_t n[2];
	unsigned unblock[2];			/* UnblockWait*: every waiter of that list gives up */
	int ordering, many, started, stop;
	pthread_t th;
	void (*on_begin)(void *, void **); void *p_begin;
	void (*on_end)(void *, void *); void *p_end;
	void (*on_recv)(void *, void *, void *, void *, uint32_t); void *p_recv;
	void (*on_recvs)(void *, void *, void **, uint32_t); void *p_recvs;
	void (*on_del)(void *); void *p_del;
} que_t;

#define QUE(h)	((que_t *)(h))

EXPORT void *QueCreate(void)
{
	que_t *q = calloc(1, sizeof(que_t));
	pthread_mutex_init(&q->lock, NULL);
	pthread_cond_init(&q->cond, NULL);
	q->items = 64;
	q->max = 1514;
	return q;
}

/* Takes the first item of a list, waiting up to ms milliseconds (< 0: no limit); the lock is held. */
static pkt_t *take(que_t *q, int full, int ms)
{
	struct timespec t;
	unsigned gen = q->unblock[full];
	clock_gettime(CLOCK_REALTIME, &t);
	t.tv_sec += ms / 1000;
	t.tv_nsec += ms % 1000 * 1000000L;
	if (t.tv_nsec >= 1000000000L) { t.tv_sec++; t.tv_nsec -= 1000000000L; }
	while (!q->n[full] && ms && q->unblock[full] == gen)
		if (ms < 0) pthread_cond_wait(&q->cond, &q->lock);
		else if (pthread_cond_timedwait(&q->cond, &q->lock, &t) == ETIMEDOUT) break;
	if (!q->n[full]) return NULL;
	pkt_t *p = q->list[full][0];
	memmove(q->list[full], q->list[full] + 1, --q->n[full] * sizeof(pkt_t *));
	return p;
}

/* Puts an item at the end of a list, or in packet-id order where the full list is ordered. */
static void put(que_t *q, int full, pkt_t *p)
{
	uint32_t i = q->n[full];
	if (!p || i >= q->allocated) return;
	if (full && q->ordering)
		while (i > 0 && q->list[1][i - 1]->id > p->id) i--;
	memmove(q->list[full] + i + 1, q->list[full] + i, (q->n[full]++ - i) * sizeof(pkt_t *));
	q->list[full][i] = p;
	pthread_cond_broadcast(&q->cond);
}

pkt_t *que_take(void *h, int full, int ms)
{
	if (!h) return NULL;
	pthread_mutex_lock(&QUE(h)->lock);
	pkt_t *p = take(QUE(h), full, ms);
	pthread_mutex_unlock(&QUE(h)->lock);
	return p;
}

void que_put(void *h, int full, pkt_t *p)
{
	if (!h) return;
	pthread_mutex_lock(&QUE(h)->lock);
	put(QUE(h), full, p);
	pthread_mutex_unlock(&QUE(h)->lock);
}

/* The many-at-once forms: count items, the first waited for as above; HNERR_COUNT_ERR where there
 * are fewer, those taken first in pkts and the rest NULL. */
static int take_many(void *h, int full, int ms, void **pkts, uint32_t count)
{
	uint32_t k = 0;
	if (!h) return HNERR_INVALID_HANDLE;
	if (!pkts) return HNERR_ADDR_ERR;
	pthread_mutex_lock(&QUE(h)->lock);
	while (k < count && (pkts[k] = take(QUE(h), full, k ? 0 : ms))) k++;
	pthread_mutex_unlock(&QUE(h)->lock);
	memset(pkts + k, 0, (count - k) * sizeof *pkts);
	return k < count ? HNERR_COUNT_ERR : HNERR_OK;
}

static void put_many(void *h, int full, void **pkts, uint32_t count)
{
	if (!h || !pkts) return;
	pthread_mutex_lock(&QUE(h)->lock);
	while (count--) put(QUE(h), full, *pkts++);
	pthread_mutex_unlock(&QUE(h)->lock);
}

EXPORT void *QueGetFreeItem(void *h, int ms) { return que_take(h, 0, ms); }
EXPORT void *QueGetFullItem(void *h, int ms) { return que_take(h, 1, ms); }
EXPORT void QueReturnFreeItem(void *h, void *p) { que_put(h, 0, p); }
EXPORT void QueReturnFullItem(void *h, void *p) { que_put(h, 1, p); }
EXPORT int QueGetFreeItems(void *h, int ms, void **p, uint32_t n) { return take_many(h, 0, ms, p, n); }
EXPORT int QueGetFullItems(void *h, int ms, void **p, uint32_t n) { return take_many(h, 1, ms, p, n); }
EXPORT void QueReturnFreeItems(void *h, void **p, uint32_t n) { put_many(h, 0, p, n); }
EXPORT void QueReturnFullItems(void *h, void **p, uint32_t n) { put_many(h, 1, p, n); }

static int unblock(void *h, int full)
{
	if (!h) return 0;
	pthread_mutex_lock(&QUE(h)->lock);
	QUE(h)->unblock[full]++;
	pthread_cond_broadcast(&QUE(h)->cond);
	pthread_mutex_unlock(&QUE(h)->lock);
	return 1;
}

EXPORT int QueUnblockWaitFree(void *h) { return unblock(h, 0); }
EXPORT int QueUnblockWaitFull(void *h) { return unblock(h, 1); }

/* The queue's thread hands each full item to OnPacketReceive (or up to BATCH of them to
 * OnPacketsReceive) and returns it as free. */
static void *worker(void *arg)
{
	que_t *q = arg;
	void *thp = NULL, *b[BATCH];
	uint32_t k;
	if (q->on_begin) q->on_begin(q->p_begin, &thp);
	pthread_mutex_lock(&q->lock);
	while (!q->stop) {
		if (!q->n[1]) { pthread_cond_wait(&q->cond, &q->lock); continue; }
		k = 0;
		do b[k++] = take(q, 1, 0); while (q->many && k < BATCH && q->n[1]);
		pthread_mutex_unlock(&q->lock);
		if (!q->many) { pkt_t *p = b[0]; if (q->on_recv) q->on_recv(q->p_recv, thp, p, p->data, p->inc); }
		else if (q->on_recvs) q->on_recvs(q->p_recvs, thp, b, k);
		pthread_mutex_lock(&q->lock);
		while (k) put(q, 0, b[--k]);
	}
	pthread_mutex_unlock(&q->lock);
	if (q->on_end) q->on_end(q->p_end, thp);
	return NULL;
}

EXPORT int QueStart(void *h)
{
	int r = HNERR_OK;
	if (!h) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&QUE(h)->lock);
	if (!QUE(h)->started) {
		QUE(h)->stop = 0;
		if (pthread_create(&QUE(h)->th, NULL, worker, h)) r = HNERR_THREAD_ERR;
		else QUE(h)->started = 1;
	}
	pthread_mutex_unlock(&QUE(h)->lock);
	return r;
}

EXPORT int QueStop(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&QUE(h)->lock);
	int started = QUE(h)->started;
	QUE(h)->stop = 1;
	QUE(h)->started = 0;
	pthread_cond_broadcast(&QUE(h)->cond);
	pthread_mutex_unlock(&QUE(h)->lock);
	if (started) pthread_join(QUE(h)->th, NULL);
	return HNERR_OK;
}

EXPORT int QueIsStarted(void *h) { return h ? QUE(h)->started : 0; }

/* Frees the items; OnDeleteItems first, where asked, so that the owner can let their user data go. */
static void free_items(que_t *q, int notify)
{
	if (!q->allocated) return;
	if (notify && q->on_del) q->on_del(q->p_del);
	pthread_mutex_lock(&q->lock);
	for (uint32_t i = 0; i < q->allocated; i++) free(q->all[i].data);
	free(q->all); free(q->list[0]); free(q->list[1]);
	q->all = NULL; q->list[0] = q->list[1] = NULL;
	q->allocated = q->n[0] = q->n[1] = 0;
	pthread_mutex_unlock(&q->lock);
}

EXPORT int QueAllocItems(void *h)
{
	que_t *q = h;
	if (!q) return HNERR_INVALID_HANDLE;
	if (!q->items || !q->max) return HNERR_SIZE_ERR;
	free_items(q, 1);
	pthread_mutex_lock(&q->lock);
	q->all = calloc(q->items, sizeof(pkt_t));
	q->list[0] = calloc(q->items, sizeof(pkt_t *));
	q->list[1] = calloc(q->items, sizeof(pkt_t *));
	q->allocated = q->items;
	for (uint32_t i = 0; i < q->items; i++) {
		q->all[i].max = q->max;
		q->all[i].data = calloc(1, q->max);
		q->list[0][q->n[0]++] = &q->all[i];
	}
	pthread_cond_broadcast(&q->cond);
	pthread_mutex_unlock(&q->lock);
	return HNERR_OK;
}

EXPORT int QueFreeItems(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	free_items(h, 1);
	return HNERR_OK;
}

/* Dispose or the finalizer destroys it: no callback any more. */
EXPORT int QueDestroy(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	QUE(h)->on_begin = NULL; QUE(h)->on_end = NULL; QUE(h)->on_recv = NULL; QUE(h)->on_recvs = NULL;
	QueStop(h);
	free_items(h, 0);
	free(h);
	return HNERR_OK;
}

/* Sizes take effect at the next AllocItems; the setters answer the value they replace. */
HANDLE_FIELD(que_t, uint32_t, QueGetItemsCount, QueSetItemsCount, items)
HANDLE_FIELD(que_t, uint32_t, QueGetMaxPacketSize, QueSetMaxPacketSize, max)
EXPORT size_t QueGetAllocatedSize(void *h) { return h && QUE(h)->allocated ? (size_t)QUE(h)->allocated * QUE(h)->all[0].max : 0; }
EXPORT uint32_t QueGetFreeCount(void *h) { return h ? QUE(h)->n[0] : 0; }
EXPORT uint32_t QueGetFullCount(void *h) { return h ? QUE(h)->n[1] : 0; }
HANDLE_BOOL(que_t, QueGetOrderingById, QueSetOrderingById, ordering)
HANDLE_BOOL(que_t, QueGetReceiveManyAtOnce, QueSetReceiveManyAtOnce, many)

SET_CALLBACK(QueSetOnThreadBegin, que_t, on_begin, p_begin, void (*f)(void *, void **))
SET_CALLBACK(QueSetOnThreadEnd, que_t, on_end, p_end, void (*f)(void *, void *))
SET_CALLBACK(QueSetOnPacketRecv, que_t, on_recv, p_recv, void (*f)(void *, void *, void *, void *, uint32_t))
SET_CALLBACK(QueSetOnPacketsRecv, que_t, on_recvs, p_recvs, void (*f)(void *, void *, void **, uint32_t))
SET_CALLBACK(QueSetOnDeleteItems, que_t, on_del, p_del, void (*f)(void *))
