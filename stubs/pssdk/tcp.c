/* Stand-in for pssdk.dll: TCP sessions (TcpMgr*, TcpSes*). A manager follows the TCP conversations
 * (IPv4 and IPv6 in Ethernet frames) in the packets handed to ProcessPacket: a SYN creates a session,
 * the handshake establishes it, each side's payload is handed on in sequence order (an early segment
 * waits as a copy of its packet), and both FINs, a RST, acknowledged data that never came, a time-out
 * or the caller close it. The handlers run on the caller's thread, inside the call. */
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <pthread.h>
#include <arpa/inet.h>
#include "pssdk.h"

/* HNTcpState, HNTcpCloseReason, HNTcpReturnReason, HNTcpSessionType */
enum { tsCreated = 0, tsEstablished = 1, tsClosed = 2 };
enum { crNormal = 0, crTimeOut = 1, crDataLost = 2, crRecvRst = 3, crManual = 4 };
enum { rrNormal = 0, rrUnkType = 1, rrIncPacket = 2, rrIncIpSum = 3, rrIncTcpSum = 4, rrDataRetrans = 5, rrCloseSession = 6 };
enum { stIpv4 = 0, stIpv6 = 1 };
enum { FIN = 1, SYN = 2, RST = 4, ACK = 16, TAKEN = -1 };

typedef struct seg {			/* an early segment, waiting for the gap before it */
	struct seg *next;
	pkt_t *pkt;					/* a copy of its packet */
	uint8_t *data;
	uint32_t seq, len;
	int flags;
} seg_t;

typedef struct {				/* one end of a conversation */
	uint8_t ip[16];				/* IPv4 as ::ffff:a.b.c.d */
	uint16_t port;
	int known, fin;				/* its sequence numbers are known; its FIN came in order */
	uint32_t next;				/* its sequence number that comes next in order */
	uint64_t packets, bytes;
	seg_t *early;
} side_t;

typedef struct ses {
	struct ses *next, *freed;	/* the next in the manager's list; the next deleted one waiting to be freed */
	int type, state, reason;
	uint32_t created, last;		/* milliseconds */
	void *user;
	side_t s[2];				/* client, server */
} ses_t;

#define CB(name, ...)	struct { void (*fn)(void *, __VA_ARGS__); void *param; } name

typedef struct {
	pthread_mutex_t lock;		/* recursive: a handler may call the manager */
	ses_t *list, *dead;			/* the sessions; those deleted while a call is under way */
	int depth, count, pending, check_ip, check_tcp, invader, virtual;
	uint32_t max;				/* 0: no limit */
	CB(on_create, void *, int *);
	CB(on_connect, void *);
	CB(on_data[2], void *, void *, uint8_t *, uint32_t);	/* client, server */
	CB(on_close, void *, int *);
	CB(on_delete, void *);
	CB(on_return, void *, int);
} mgr_t;

#define MGR(h)	((mgr_t *)(h))
#define SES(h)	((ses_t *)(h))
#define CALL(m, cb, ...)	do { if ((m)->cb.fn) (m)->cb.fn((m)->cb.param, __VA_ARGS__); } while (0)

/* The machine's monotonic clock in milliseconds, its low 32 bits */
static uint32_t now_ms(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (uint32_t)(t.tv_sec * 1000ull + t.tv_nsec / 1000000);
}

EXPORT void *TcpMgrCreate(void)
{
	mgr_t *m = calloc(1, sizeof(mgr_t));
	pthread_mutexattr_t a;
	pthread_mutexattr_init(&a);
	pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&m->lock, &a);
	return m;
}

/* Each call that may raise handlers holds the lock; a handler may call the manager again, even on its
 * own session, so a session deleted meanwhile is freed only once the outermost call ends. */
static void enter(mgr_t *m)
{
	pthread_mutex_lock(&m->lock);
	m->depth++;
}

static void leave(mgr_t *m)
{
	if (!--m->depth)
		for (ses_t *s; (s = m->dead); free(s)) m->dead = s->freed;
	pthread_mutex_unlock(&m->lock);
}

static void free_seg(mgr_t *m, seg_t *g)
{
	PktDestroy(g->pkt);
	free(g);
	m->pending--;
}

static void free_early(mgr_t *m, ses_t *s)
{
	for (int i = 0; i < 2; i++)
		for (seg_t *g; (g = s->s[i].early); free_seg(m, g)) s->s[i].early = g->next;
}

/* No handler is called: the caller may be going away. */
EXPORT int TcpMgrDestroy(void *h)
{
	mgr_t *m = h;
	if (!m) return HNERR_INVALID_HANDLE;
	for (ses_t *s; (s = m->list); free(s)) {
		m->list = s->next;
		free_early(m, s);
	}
	pthread_mutex_destroy(&m->lock);
	free(m);
	return HNERR_OK;
}

/* The settings */
HANDLE_BOOL(mgr_t, TcpMgrGetCheckIpSum, TcpMgrSetCheckIpSum, check_ip)
HANDLE_BOOL(mgr_t, TcpMgrGetCheckTcpSum, TcpMgrSetCheckTcpSum, check_tcp)
HANDLE_BOOL(mgr_t, TcpMgrGetInvaderMode, TcpMgrSetInvaderMode, invader)
HANDLE_BOOL(mgr_t, TcpMgrGetVirtualMode, TcpMgrSetVirtualMode, virtual)
HANDLE_FIELD(mgr_t, uint32_t, TcpMgrGetMaxSessionsCount, TcpMgrSetMaxSessionsCount, max)

EXPORT int TcpMgrGetSessionsCount(void *h) { return h ? MGR(h)->count : 0; }
EXPORT int TcpMgrGetPendingPacketsCount(void *h) { return h ? MGR(h)->pending : 0; }

/* Each setter answers the handler it replaces; a NULL one unregisters. */
SET_CALLBACK(TcpMgrSetOnCreate, mgr_t, on_create.fn, on_create.param, void *f)
SET_CALLBACK(TcpMgrSetOnConnect, mgr_t, on_connect.fn, on_connect.param, void *f)
SET_CALLBACK(TcpMgrSetOnClient, mgr_t, on_data[0].fn, on_data[0].param, void *f)
SET_CALLBACK(TcpMgrSetOnServer, mgr_t, on_data[1].fn, on_data[1].param, void *f)
SET_CALLBACK(TcpMgrSetOnClose, mgr_t, on_close.fn, on_close.param, void *f)
SET_CALLBACK(TcpMgrSetOnDelete, mgr_t, on_delete.fn, on_delete.param, void *f)
SET_CALLBACK(TcpMgrSetOnReturn, mgr_t, on_return.fn, on_return.param, void *f)

/* ---- sessions: ending them ---- */

/* The link that holds the session in the manager's list, NULL where it is none of its. */
static ses_t **link_of(mgr_t *m, void *s)
{
	ses_t **l = &m->list;
	while (*l && *l != s) l = &(*l)->next;
	return *l ? l : NULL;
}

static void drop(mgr_t *m, ses_t *s)
{
	ses_t **l = link_of(m, s);
	if (!l) return;				/* a handler deleted it already */
	*l = s->next;
	m->count--;
	CALL(m, on_delete, s);
	s->freed = m->dead;
	m->dead = s;
}

/* Closes an open session; it is deleted too unless the close handler clears Need. */
static void close_ses(mgr_t *m, ses_t *s, int reason, int ask)
{
	int need = 1;
	if (s->state == tsClosed) return;
	s->state = tsClosed;
	s->reason = reason;
	free_early(m, s);
	CALL(m, on_close, s, &need);
	if (need || !ask) drop(m, s);
}

/* A session still open is closed by hand first (its close handler cannot keep it). */
static void delete_ses(mgr_t *m, ses_t *s)
{
	if (s->state != tsClosed) close_ses(m, s, crManual, 0);
	else drop(m, s);
}

EXPORT void TcpMgrCloseSession(void *h, void *s)
{
	if (!h) return;
	enter(h);
	if (link_of(h, s)) close_ses(h, s, crManual, 1);
	leave(h);
}

EXPORT void TcpMgrDeleteSession(void *h, void *s)
{
	if (!h) return;
	enter(h);
	if (link_of(h, s)) delete_ses(h, s);
	leave(h);
}

EXPORT void TcpMgrResetSessions(void *h)
{
	if (!h) return;
	enter(h);
	while (MGR(h)->list) delete_ses(h, MGR(h)->list);
	leave(h);
}

/* Closes (crTimeOut) the open sessions that have had no packet for longer than TimeOut ms. */
EXPORT void TcpMgrResetOnTimeOut(void *h, int TimeOut)
{
	mgr_t *m = h;
	uint32_t now = now_ms();
	if (!m) return;
	enter(m);
	for (ses_t *s = m->list, *next; s; s = next) {
		next = s->next;
		if (s->state != tsClosed && now - s->last > (uint32_t)TimeOut) close_ses(m, s, crTimeOut, 1);
	}
	leave(m);
}

/* ---- packets ---- */

typedef struct {				/* a TCP segment as it stands in a packet */
	int type, flags;
	uint8_t src[16], dst[16];
	uint16_t sport, dport;
	uint32_t seq, ack, len;
	uint8_t *data;
} tcp_t;

/* Reads the segment in the packet's frame; answers rrNormal, or why the packet is none. */
static int parse(mgr_t *m, pkt_t *p, tcp_t *t)
{
	static const uint8_t v4[12] = { [10] = 0xFF, [11] = 0xFF };
	uint8_t *ip = p->data + 14, *tcp;
	uint32_t n, hl;
	uint16_t sum = 0;
	if (p->inc < 14) return rrIncPacket;
	switch (ntohs(*(uint16_t *)(p->data + 12))) {
	case 0x800:
		if (p->inc < 34) return rrIncPacket;
		hl = (ip[0] & 15) * 4;
		n = ntohs(*(uint16_t *)(ip + 2));
		if (ip[0] >> 4 != 4 || hl < 20 || n < hl || 14 + n > p->inc) return rrIncPacket;
		if (ip[9] != 6) return rrUnkType;
		if (m->check_ip && PktInetCheckSum(ip, hl)) return rrIncIpSum;
		t->type = stIpv4;
		memcpy(t->src, v4, 12); memcpy(t->src + 12, ip + 12, 4);
		memcpy(t->dst, v4, 12); memcpy(t->dst + 12, ip + 16, 4);
		tcp = ip + hl;
		n -= hl;
		if (m->check_tcp) sum = PktTransportCheckSum(tcp, n, 6, *(uint32_t *)(ip + 12), *(uint32_t *)(ip + 16));
		break;
	case 0x86DD:
		if (p->inc < 54) return rrIncPacket;
		n = ntohs(*(uint16_t *)(ip + 4));
		if (ip[0] >> 4 != 6 || 54 + n > p->inc) return rrIncPacket;
		if (ip[6] != 6) return rrUnkType;	/* extension headers are not followed */
		t->type = stIpv6;
		memcpy(t->src, ip + 8, 16); memcpy(t->dst, ip + 24, 16);
		tcp = ip + 40;
		/* the pseudo-header's addresses, summed, stand in for the IPv4 source */
		if (m->check_tcp) sum = PktTransportCheckSum(tcp, n, 6, (uint16_t)~PktInetCheckSum(ip + 8, 32), 0);
		break;
	default:
		return rrUnkType;
	}
	hl = (tcp[12] >> 4) * 4;
	if (n < 20 || hl < 20 || hl > n) return rrIncPacket;
	if (sum) return rrIncTcpSum;
	t->sport = ntohs(*(uint16_t *)tcp);
	t->dport = ntohs(*(uint16_t *)(tcp + 2));
	t->seq = ntohl(*(uint32_t *)(tcp + 4));
	t->ack = ntohl(*(uint32_t *)(tcp + 8));
	t->flags = tcp[13];
	t->data = tcp + hl;
	t->len = n - hl;
	return rrNormal;
}

/* The open session of the segment's conversation, and which side (0 client, 1 server) sent it */
static ses_t *find(mgr_t *m, const tcp_t *t, int *side)
{
	for (ses_t *s = m->list; s; s = s->next)
		for (int i = 0; i < 2 && s->state != tsClosed; i++)
			if (s->s[i].port == t->sport && s->s[!i].port == t->dport &&
				!memcmp(s->s[i].ip, t->src, 16) && !memcmp(s->s[!i].ip, t->dst, 16)) {
				*side = i;
				return s;
			}
	return NULL;
}

/* A new session whose side `side` sent the segment, unless the limit or the create handler says no */
static ses_t *create(mgr_t *m, const tcp_t *t, int side)
{
	int need = 1;
	if (m->max && (uint32_t)m->count >= m->max) return NULL;
	ses_t *s = calloc(1, sizeof(ses_t));
	s->type = t->type;
	memcpy(s->s[side].ip, t->src, 16); s->s[side].port = t->sport;
	memcpy(s->s[!side].ip, t->dst, 16); s->s[!side].port = t->dport;
	s->created = s->last = now_ms();
	CALL(m, on_create, s, &need);
	if (!need) {
		free(s);
		return NULL;
	}
	s->next = m->list;
	m->list = s;
	m->count++;
	return s;
}

static void establish(mgr_t *m, ses_t *s)
{
	s->state = tsEstablished;
	CALL(m, on_connect, s);
}

/* Hands on what is new of the segment at seq (its SYN, data and FIN) and moves the side on past it. */
static void deliver(mgr_t *m, ses_t *s, int i, pkt_t *p, uint32_t seq, int flags, uint8_t *data, uint32_t len)
{
	side_t *a = &s->s[i];
	if (flags & SYN) {
		if (a->next == seq) a->next++;
		seq++;
	}
	uint32_t skip = a->next - seq;
	if (skip < len) {
		a->next += len - skip;
		a->bytes += len - skip;
		CALL(m, on_data[i], s, p, data + skip, len - skip);
	}
	if ((flags & FIN) && a->next == seq + len) {
		a->next++;
		a->fin = 1;
	}
}

/* Delivers the side's early segments that the gap no longer keeps waiting. */
static void drain(mgr_t *m, ses_t *s, int i)
{
	side_t *a = &s->s[i];
	for (seg_t **l = &a->early, *g; (g = *l); )
		if ((int32_t)(g->seq - a->next) > 0) l = &g->next;
		else {
			*l = g->next;
			deliver(m, s, i, g->pkt, g->seq, g->flags, g->data, g->len);
			free_seg(m, g);
			l = &a->early;
		}
}

/* An early segment waits with a copy of its packet. */
static void wait_gap(mgr_t *m, side_t *a, pkt_t *p, const tcp_t *t)
{
	seg_t *g = malloc(sizeof(seg_t));
	g->pkt = PktCreate(p->inc);
	PktCopyPacketToPacket(g->pkt, p);
	g->data = g->pkt->data + (t->data - p->data);
	g->seq = t->seq;
	g->len = t->len;
	g->flags = t->flags;
	g->next = a->early;
	a->early = g;
	m->pending++;
}

static int waiting(const side_t *a, uint32_t seq)
{
	for (seg_t *g = a->early; g; g = g->next)
		if (g->seq == seq) return 1;
	return 0;
}

/* Puts the segment into its session; answers TAKEN, or why the packet comes back. */
static int take(mgr_t *m, pkt_t *p, const tcp_t *t)
{
	int i, syn = (t->flags & SYN) != 0;
	uint32_t end = t->seq + syn + t->len + ((t->flags & FIN) != 0);
	ses_t *s = find(m, t, &i);
	if (!s) {
		/* a SYN starts a session; in invader mode anything but a RST does, and a SYN-ACK's sender is the server */
		if ((t->flags & (SYN | ACK | RST)) != SYN && (!m->invader || (t->flags & RST))) return rrNormal;
		i = (t->flags & (SYN | ACK)) == (SYN | ACK);
		if (!(s = create(m, t, i))) return rrNormal;
		if (!syn) establish(m, s);
	}
	side_t *a = &s->s[i], *b = &s->s[!i];
	if (!(t->flags & RST)) {
		if (a->known && end != t->seq && ((int32_t)(end - a->next) <= 0 || waiting(a, t->seq))) return rrDataRetrans;
		if ((t->flags & ACK) && b->known && (int32_t)(t->ack - b->next) > 0) {
			close_ses(m, s, crDataLost, 1);
			return rrCloseSession;
		}
	}
	a->packets++;
	s->last = now_ms();
	if (t->flags & RST) {
		close_ses(m, s, crRecvRst, 1);
		return TAKEN;
	}
	if (!a->known) {
		a->known = 1;
		a->next = t->seq;
	}
	if (s->state == tsCreated && i == 0 && (t->flags & ACK) && b->known) establish(m, s);
	if (s->state == tsClosed) return TAKEN;	/* its connect handler ended it */
	if ((int32_t)(t->seq - a->next) > 0) {
		if (end != t->seq) wait_gap(m, a, p, t);
		return TAKEN;
	}
	deliver(m, s, i, p, t->seq, t->flags, t->data, t->len);
	drain(m, s, i);
	if (a->fin && b->fin) close_ses(m, s, crNormal, 1);
	return TAKEN;
}

/* What no open session takes comes back through the return handler with its reason. */
EXPORT void TcpMgrProcessPacket(void *h, void *pkt)
{
	mgr_t *m = h;
	tcp_t t;
	int r;
	if (!m || !pkt) return;
	enter(m);
	if ((r = parse(m, pkt, &t)) == rrNormal) r = take(m, pkt, &t);
	if (r != TAKEN) CALL(m, on_return, pkt, r);
	leave(m);
}

/* ---- a session's own calls ---- */

EXPORT int TcpSesGetState(void *h) { return h ? SES(h)->state : 0; }
EXPORT int TcpSesGetCloseReason(void *h) { return h ? SES(h)->reason : 0; }
EXPORT uint32_t TcpSesGetCreateTime(void *h) { return h ? SES(h)->created : 0; }
EXPORT uint32_t TcpSesGetLastPacketTime(void *h) { return h ? SES(h)->last : 0; }
EXPORT int TcpSesGetType(void *h) { return h ? SES(h)->type : 0; }
HANDLE_FIELD(ses_t, void *, TcpSesGetUserData, TcpSesSetUserData, user)

EXPORT void TcpSesSwapClientServer(void *h)
{
	if (!h) return;
	side_t t = SES(h)->s[0];
	SES(h)->s[0] = SES(h)->s[1];
	SES(h)->s[1] = t;
}

/* An IPv4 session's address as it stands in the packet (an IPv6 one reads 0) */
static uint32_t ip4(ses_t *s, int i)
{
	uint32_t a = 0;
	if (s && s->type == stIpv4) memcpy(&a, s->s[i].ip + 12, 4);
	return a;
}

/* 16 bytes: the IPv6 address, or an IPv4 one mapped (::ffff:a.b.c.d) */
static int ip6(ses_t *s, int i, uint8_t *buf, uint32_t size)
{
	if (!s) return HNERR_INVALID_HANDLE;
	if (!buf) return HNERR_ADDR_ERR;
	if (size < 16) return HNERR_BUFFER_TOO_SMALL;
	memcpy(buf, s->s[i].ip, 16);
	return HNERR_OK;
}

#define SES_SIDE(Side, i) \
	EXPORT uint32_t TcpSesGet##Side##IP(void *h) { return ip4(h, i); } \
	EXPORT uint16_t TcpSesGet##Side##Port(void *h) { return h ? SES(h)->s[i].port : 0; } \
	EXPORT int TcpSesGet##Side##IPv6(void *h, uint8_t *buf, uint32_t size) { return ip6(h, i, buf, size); } \
	EXPORT uint32_t TcpSesGet##Side##PacketsCount(void *h, uint32_t *hi) { return split64(h ? SES(h)->s[i].packets : 0, hi); } \
	EXPORT uint32_t TcpSesGet##Side##DataSize(void *h, uint32_t *hi) { return split64(h ? SES(h)->s[i].bytes : 0, hi); }
SES_SIDE(Client, 0)
SES_SIDE(Server, 1)
