/* Stand-in for pssdk.dll: the loopback adapter (LbAdp*) with its sessions (LbSes*) and hosts (LbHst*).
 * It watches this machine's loopback interface: each of the adapter's threads reads an AF_PACKET
 * socket bound to lo (receive only; the copies lo shows as outgoing are passed over, so each packet
 * counts once), the sockets in one fanout group that hashes each conversation to one thread. Of the
 * IPv4 TCP (CaptureTcp) and UDP (CaptureUdp) traffic the port filters let through, a SYN starts a
 * session (OnConnect), each TCP segment with data raises OnTcpPktReceive, both FINs or a RST end it
 * (OnDisconnect, its last event: its handle is freed after it), and each datagram raises
 * OnUdpPktReceive. Then the whole packet (an Ethernet header before it with EthEmulation, its checksums
 * set with CalcCheckSum) takes the receive path of a network adapter: the user filter, then
 * OnPacketReceive or the ReceiveQueue, and the counters.
 *
 * Both ends on loopback are processes of this machine. Local is the side that connected (the SYN's
 * sender), remote the side that listened; for UDP, local is the side that sent the first datagram
 * seen. A packet's direction is ldL2R where the local side sends it, ldR2L where the remote one does,
 * so a connection is ldL2R and a disconnect has the direction of the first FIN or of the RST. A
 * session's process is the local one. The process of a side is the one that holds its socket: the
 * socket's inode from /proc/net/tcp|udp(6) by its addresses and ports, then /proc/PID/fd; 0 where none
 * is found. UDP hosts stay until the adapter closes. PacketPool and UseFastUserFilter are only kept. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <dirent.h>
#include <poll.h>
#include <unistd.h>
#include <pthread.h>
#include <arpa/inet.h>
#include <net/if.h>
#include <linux/if_ether.h>
#include <linux/if_packet.h>
#include "pssdk.h"

#define ETH		14
#define MAXPKT	65536

/* HNLBAddrType, HNLBDirection, HNLBPortFilter */
enum { latUnknown = -1, latIPv4 = 0 };
enum { ldUnknown = -1, ldL2R = 0, ldR2L = 1 };
enum { lpfLocal = 0, lpfRemote = 1, lpfAny = 2 };
enum { FIN = 1, SYN = 2, RST = 4, ACK = 16 };

typedef struct hst {			/* the two ends of a TCP session or of UDP datagrams */
	struct hst *next;
	int proto;
	uint32_t ip[2];				/* local, remote */
	uint16_t port[2];
	int pid[2];					/* the processes that hold their sockets, 0 until found */
} hst_t;

typedef struct {
	hst_t h;					/* first: the session's hosts */
	int64_t created, closed;
	uint64_t size[2];			/* the payload bytes each side sent */
	int fin, closer;			/* the sides whose FIN came (bits); the side that closed first, plus 1 */
	void *user;
} ses_t;

typedef struct lb lb_t;

typedef struct {
	lb_t *a;
	int fd;
	pthread_t id;
} lbth_t;

struct lb {
	pthread_mutex_t lock;		/* the hosts list */
	hst_t *hosts;
	void *bpf, *rq;
	int tcp, udp, ports_on[2], bpf_active, fast, hiprec, eth, csum, nthreads, running, opened, stop;
	uint8_t ports[2][65536];	/* TCP, UDP: a port's HNLBPortFilter plus 1, 0 for none */
	uint32_t pool;
	int64_t open_time;
	uint64_t ids, live[NSTAT], shown[NSTAT];
	lbth_t th[MAXTH];
	void (*on_begin)(void *, void **); void *p_begin;
	void (*on_end)(void *, void *); void *p_end;
	on_recv_t on_recv; void *p_recv;
	void (*on_connect)(void *, void *, void *, void *, int); void *p_connect;
	void (*on_disconnect)(void *, void *, void *, int); void *p_disconnect;
	void (*on_tcp)(void *, void *, void *, int, int, void *, void *, uint32_t); void *p_tcp;
	void (*on_udp)(void *, void *, void *, int, int, void *, void *, uint32_t); void *p_udp;
};

#define LB(h)	((lb_t *)(h))
#define SES(h)	((ses_t *)(h))
#define HST(h)	((hst_t *)(h))

EXPORT void *LbAdpCreate(void)
{
	lb_t *a = calloc(1, sizeof(lb_t));
	pthread_mutex_init(&a->lock, NULL);
	a->tcp = a->udp = 1;
	a->nthreads = 1;
	a->pool = 256;
	return a;
}

/* ---- processes ---- */

/* Whether an address of /proc/net (hex, as the kernel holds it) is the IPv4 address ip, plain or
 * v4-mapped (any: 0). */
static int addr_is(const char *hex, uint32_t ip)
{
	size_t n = strlen(hex);
	if (n == 32 && (strncmp(hex, "0000000000000000", 16) || (strncmp(hex + 16, "FFFF0000", 8) && strncmp(hex + 16, "00000000", 8)))) return 0;
	return n >= 8 && strtoul(hex + n - 8, NULL, 16) == ip;
}

/* The inode of the socket bound to ip:port and connected to rip:rport, or else of one listening or
 * unconnected on ip:port or on any address; 0 if none. */
static unsigned long inode_of(int proto, uint32_t ip, uint16_t port, uint32_t rip, uint16_t rport)
{
	char path[32], line[512], la[33], ra[33];
	unsigned lp, rp;
	unsigned long ino, found = 0;
	for (int v6 = 0; v6 < 2 && !found; v6++) {
		snprintf(path, sizeof path, "/proc/net/%s%s", proto == 6 ? "tcp" : "udp", v6 ? "6" : "");
		FILE *f = fopen(path, "r");
		while (f && fgets(line, sizeof line, f))
			if (sscanf(line, "%*d: %32[0-9A-F]:%x %32[0-9A-F]:%x %*x %*x:%*x %*x:%*x %*x %*u %*u %lu",
					la, &lp, ra, &rp, &ino) == 5 && ino && lp == port) {
				if (addr_is(la, ip) && addr_is(ra, rip) && rp == rport) { found = ino; break; }
				if ((addr_is(la, ip) || addr_is(la, 0)) && addr_is(ra, 0) && !found) found = ino;
			}
		if (f) fclose(f);
	}
	return found;
}

/* The process that holds the socket with that inode (/proc/PID/fd), 0 if none. */
static int pid_of(unsigned long ino)
{
	char want[32], path[300], link[32];
	DIR *procs = ino ? opendir("/proc") : NULL, *fds;
	int pid = 0;
	snprintf(want, sizeof want, "socket:[%lu]", ino);
	for (struct dirent *p; !pid && procs && (p = readdir(procs)); ) {
		snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
		if (!isdigit((unsigned char)p->d_name[0]) || !(fds = opendir(path))) continue;
		for (struct dirent *d; !pid && (d = readdir(fds)); ) {
			ssize_t n = readlinkat(dirfd(fds), d->d_name, link, sizeof link - 1);
			if (n > 0 && (link[n] = 0, !strcmp(link, want))) pid = atoi(p->d_name);
		}
		closedir(fds);
	}
	if (procs) closedir(procs);
	return pid;
}

/* The process of a side of the hosts, looked up once found */
static int owner(hst_t *f, int side)
{
	if (!f->pid[side]) f->pid[side] = pid_of(inode_of(f->proto, f->ip[side], f->port[side], f->ip[!side], f->port[!side]));
	return f->pid[side];
}

/* A live process's name (/proc/PID/comm) or file (/proc/PID/exe) into buf of size characters, UTF-16
 * where wide, else 8-bit. */
static int proc_text(int pid, int exe, void *buf, int size, int wide)
{
	char path[64], s[4096];
	ssize_t n = -1;
	size_t len = 0;
	pstr t = { 0 };
	FILE *f;
	snprintf(path, sizeof path, exe ? "/proc/%d/exe" : "/proc/%d/comm", pid);
	if (exe) n = readlink(path, s, sizeof s - 1);
	else if ((f = fopen(path, "r"))) {
		n = fgets(s, sizeof s, f) ? (ssize_t)strcspn(s, "\n") : -1;
		fclose(f);
	}
	if (n <= 0) return HNERR_WRONG_PARAMETER;
	if (!buf) return HNERR_ADDR_ERR;
	s[n] = 0;
	pstr_set(&t, s);
	if (wide) while (t.w[len]) len++;
	else len = strlen(s);
	int res = size > 0 && (size_t)size > len ? HNERR_OK : HNERR_BUFFER_TOO_SMALL;
	if (res == HNERR_OK) memcpy(buf, wide ? (void *)t.w : s, (len + 1) * (wide ? 2 : 1));
	pstr_free(&t);
	return res;
}

EXPORT int LbAdpGetProcessNameByID(int pid, char *buf, int size) { return proc_text(pid, 0, buf, size, 0); }
EXPORT int LbAdpGetProcessFileByID(int pid, char *buf, int size) { return proc_text(pid, 1, buf, size, 0); }
EXPORT int LbAdpGetProcessNameByIdW(int pid, uint16_t *buf, int size) { return proc_text(pid, 0, buf, size, 1); }
EXPORT int LbAdpGetProcessFileByIdW(int pid, uint16_t *buf, int size) { return proc_text(pid, 1, buf, size, 1); }

/* ---- capture ---- */

/* Whether the port filters of the protocol (0 TCP, 1 UDP) let the traffic of these hosts through */
static int ports_pass(lb_t *a, int udp, uint16_t local, uint16_t remote)
{
	uint8_t l = a->ports[udp][local], r = a->ports[udp][remote];
	return !a->ports_on[udp] || l == lpfLocal + 1 || l == lpfAny + 1 || r == lpfRemote + 1 || r == lpfAny + 1;
}

/* The hosts of the conversation between src:sp and dst:dp; new ones (src local) where add */
static hst_t *hosts(lb_t *a, int proto, uint32_t src, uint16_t sp, uint32_t dst, uint16_t dp, int add)
{
	hst_t *f;
	pthread_mutex_lock(&a->lock);
	for (f = a->hosts; f; f = f->next)
		if (f->proto == proto && ((f->ip[0] == src && f->port[0] == sp && f->ip[1] == dst && f->port[1] == dp) ||
				(f->ip[0] == dst && f->port[0] == dp && f->ip[1] == src && f->port[1] == sp))) break;
	if (!f && add && ports_pass(a, proto == 17, sp, dp)) {
		f = calloc(1, proto == 6 ? sizeof(ses_t) : sizeof(hst_t));
		f->proto = proto;
		f->ip[0] = src; f->port[0] = sp; f->ip[1] = dst; f->port[1] = dp;
		f->next = a->hosts;
		a->hosts = f;
	}
	pthread_mutex_unlock(&a->lock);
	return f;
}

static void unlink_hosts(lb_t *a, hst_t *f)
{
	pthread_mutex_lock(&a->lock);
	for (hst_t **at = &a->hosts; *at; at = &(*at)->next)
		if (*at == f) { *at = f->next; break; }
	pthread_mutex_unlock(&a->lock);
}

/* The IPv4 header's and the TCP or UDP checksum, set */
static void checksums(uint8_t *ip, uint32_t hl, uint32_t len, int proto, uint32_t src, uint32_t dst)
{
	uint8_t *at = ip + hl + (proto == 6 ? 16 : 6);
	uint16_t c;
	memset(ip + 10, 0, 2);
	c = PktInetCheckSum(ip, hl);
	memcpy(ip + 10, &c, 2);
	memset(at, 0, 2);
	c = PktTransportCheckSum(ip + hl, len - hl, proto, src, dst);
	if (!c && proto == 17) c = 0xFFFF;
	memcpy(at, &c, 2);
}

/* A packet that lo carried, n bytes at buf + ETH: its session's or datagram's events, then the whole
 * packet on the receive path. */
static void seen(lb_t *a, void *thp, uint8_t *buf, uint32_t n)
{
	uint8_t *ip = buf + ETH, *l4;
	uint32_t hl = (ip[0] & 15) * 4, len, thl, src, dst;
	int proto = ip[9], flags = 0, side;
	if (n < 20 || ip[0] >> 4 != 4 || hl < 20 || (len = ntohs(*(uint16_t *)(ip + 2))) > n) return;
	if (ntohs(*(uint16_t *)(ip + 6)) & 0x3FFF) return;	/* a fragment */
	if (!(proto == 6 && a->tcp) && !(proto == 17 && a->udp)) return;
	l4 = ip + hl;
	if (len < hl + (proto == 6 ? 20 : 8)) return;
	thl = proto == 6 ? (l4[12] >> 4) * 4 : 8;
	if (proto == 6) flags = l4[13];
	if (len < hl + thl) return;
	memcpy(&src, ip + 12, 4);
	memcpy(&dst, ip + 16, 4);
	uint16_t sp = ntohs(*(uint16_t *)l4), dp = ntohs(*(uint16_t *)(l4 + 2));
	hst_t *f = hosts(a, proto, src, sp, dst, dp, proto == 17 || (flags & (SYN | ACK | RST)) == SYN);
	ses_t *s = SES(f);
	if (!f || !ports_pass(a, proto == 17, f->port[0], f->port[1])) return;
	side = f->ip[0] != src || f->port[0] != sp;
	pkt_t k = { .max = len + ETH, .size = len, .inc = len, .data = ip, .time = now_us(),
		.medium = proto == 6 ? atLBTcp : atLBUdp, .id = __atomic_add_fetch(&a->ids, 1, __ATOMIC_RELAXED) };
	if (!a->hiprec) k.time -= k.time % 1000;
	if (a->csum) checksums(ip, hl, len, proto, src, dst);
	if (a->eth) {
		memset(buf, 0, 12);
		buf[12] = 8; buf[13] = 0;
		k.data = buf; k.size = k.inc = len + ETH; k.medium = atEthernet;
	}
	uint8_t *data = l4 + thl;
	uint32_t size = len - hl - thl;
	if (proto == 17) {
		if (a->on_udp) a->on_udp(a->p_udp, thp, f, side, owner(f, side), &k, data, size);
	} else {
		if (!s->created) {
			s->created = k.time;
			owner(f, 0);
			if (a->on_connect) a->on_connect(a->p_connect, thp, s, f, ldL2R);
		}
		if (size) {
			s->size[side] += size;
			if (a->on_tcp) a->on_tcp(a->p_tcp, thp, s, side, owner(f, side), &k, data, size);
		}
	}
	rx_deliver(&k, a->bpf_active ? a->bpf : NULL, a->rq, a->on_recv, a->p_recv, thp, a->live);
	if (!(flags & (FIN | RST))) return;
	if (!s->closer) s->closer = side + 1;
	if (flags & FIN) s->fin |= 1 << side;
	if (!(flags & RST) && s->fin != 3) return;
	s->closed = k.time;
	unlink_hosts(a, f);
	if (a->on_disconnect) a->on_disconnect(a->p_disconnect, thp, s, s->closer - 1);
	free(s);
}

/* An adapter's thread: what its socket receives, until the adapter closes */
static void *capture(void *arg)
{
	lbth_t *t = arg;
	lb_t *a = t->a;
	void *thp = NULL;
	uint8_t *buf = malloc(ETH + MAXPKT);
	struct sockaddr_ll from;
	socklen_t fl;
	if (a->on_begin) a->on_begin(a->p_begin, &thp);
	while (!__atomic_load_n(&a->stop, __ATOMIC_RELAXED)) {
		struct pollfd p = { .fd = t->fd, .events = POLLIN };
		if (poll(&p, 1, 100) < 1) continue;
		fl = sizeof from;
		ssize_t n = recvfrom(t->fd, buf + ETH, MAXPKT, 0, (struct sockaddr *)&from, &fl);
		if (n > 0 && from.sll_pkttype != PACKET_OUTGOING && from.sll_protocol == htons(ETH_P_IP)) seen(a, thp, buf, n);
	}
	free(buf);
	if (a->on_end) a->on_end(a->p_end, thp);
	return NULL;
}

/* ---- opening ---- */

/* One socket a thread, bound to lo; with more than one, a fanout group hashes each conversation to
 * one of them. */
EXPORT int LbAdpOpenAdapter(void *h)
{
	lb_t *a = h;
	struct sockaddr_ll sa = { .sll_family = AF_PACKET, .sll_protocol = htons(ETH_P_ALL), .sll_ifindex = if_nametoindex("lo") };
	int i, group = 0, fan;
	socklen_t gl = sizeof group;
	if (!a) return HNERR_INVALID_HANDLE;
	if (a->opened) return HNERR_ADAPTER_ALREADY_OPENED;
	if (!g_loopback_installed) return HNERR_DRIVER_NOT_LOADED;
	for (i = 0; i < a->nthreads; i++) {
		int fd = a->th[i].fd = socket(AF_PACKET, SOCK_DGRAM, 0);
		fan = group | (PACKET_FANOUT_HASH | (i ? 0 : PACKET_FANOUT_FLAG_UNIQUEID)) << 16;
		if (fd < 0 || bind(fd, (struct sockaddr *)&sa, sizeof sa) || (a->nthreads > 1 &&
				(setsockopt(fd, SOL_PACKET, PACKET_FANOUT, &fan, sizeof fan) || getsockopt(fd, SOL_PACKET, PACKET_FANOUT, &group, &gl))))
			break;
		group &= 0xFFFF;
	}
	if (i < a->nthreads) {
		for (int j = 0; j <= i; j++) if (a->th[j].fd >= 0) close(a->th[j].fd);
		return HNERR_ADAPTER_OPEN_ERR;
	}
	memset(a->live, 0, sizeof a->live);
	memset(a->shown, 0, sizeof a->shown);
	a->ids = 0;
	a->stop = 0;
	a->open_time = now_us();
	for (a->running = 0; a->running < a->nthreads; a->running++) {
		a->th[a->running].a = a;
		pthread_create(&a->th[a->running].id, NULL, capture, &a->th[a->running]);
	}
	a->opened = 1;
	return HNERR_OK;
}

/* Ends the threads (OnThreadEnd); the sessions and hosts go without an event. */
EXPORT int LbAdpCloseAdapter(void *h)
{
	lb_t *a = h;
	if (!a) return HNERR_INVALID_HANDLE;
	if (!a->opened) return HNERR_ADAPTER_NOT_OPENED;
	__atomic_store_n(&a->stop, 1, __ATOMIC_RELAXED);
	for (int i = 0; i < a->running; i++) {
		pthread_join(a->th[i].id, NULL);
		close(a->th[i].fd);
	}
	for (hst_t *f; (f = a->hosts); free(f)) a->hosts = f->next;
	a->opened = 0;
	return HNERR_OK;
}

/* Dispose or the finalizer destroys it: no callback any more. */
EXPORT int LbAdpDestroy(void *h)
{
	lb_t *a = h;
	if (!a) return HNERR_INVALID_HANDLE;
	a->on_begin = NULL; a->on_end = NULL; a->on_recv = NULL; a->on_connect = NULL;
	a->on_disconnect = NULL; a->on_tcp = NULL; a->on_udp = NULL;
	LbAdpCloseAdapter(h);
	free(h);
	return HNERR_OK;
}

EXPORT uint32_t LbAdpGetOpenTime(void *h, int32_t *hi) { return split64(h && LB(h)->opened ? LB(h)->open_time : 0, hi); }

EXPORT int LbAdpGetMaxThreadCount(void *h) { return max_threads(); }
EXPORT int LbAdpGetThreadCount(void *h) { return h ? LB(h)->nthreads : 0; }
EXPORT int LbAdpSetThreadCount(void *h, int n) { return threads_set(h ? &LB(h)->nthreads : NULL, n); }

/* ---- statistics ---- */

HANDLE_COUNTER(lb_t, LbAdpGetRecvCount, shown, RECV)
HANDLE_COUNTER(lb_t, LbAdpGetAcceptCount, shown, ACCEPT)
HANDLE_COUNTER(lb_t, LbAdpGetRejectCount, shown, REJECT)
HANDLE_COUNTER(lb_t, LbAdpGetProcessCount, shown, PROCESS)
HANDLE_COUNTER(lb_t, LbAdpGetLostCount, shown, LOST)

EXPORT int LbAdpUpdateUserStatistics(void *h)
{
	return h ? stats_take(LB(h)->opened, LB(h)->shown, LB(h)->live, RECV, NSTAT) : HNERR_INVALID_HANDLE;
}

/* ---- port filters: a port's last filter type stands ---- */

EXPORT void LbAdpAddFilterTcpPort(void *h, uint16_t port, int type) { if (h) LB(h)->ports[0][port] = type + 1; }
EXPORT void LbAdpRemoveFilterTcpPort(void *h, uint16_t port) { if (h) LB(h)->ports[0][port] = 0; }
EXPORT void LbAdpRemoveAllTcpPortFilters(void *h) { if (h) memset(LB(h)->ports[0], 0, sizeof LB(h)->ports[0]); }
EXPORT void LbAdpAddFilterUdpPort(void *h, uint16_t port, int type) { if (h) LB(h)->ports[1][port] = type + 1; }
EXPORT void LbAdpRemoveFilterUdpPort(void *h, uint16_t port) { if (h) LB(h)->ports[1][port] = 0; }
EXPORT void LbAdpRemoveAllUdpPortFilters(void *h) { if (h) memset(LB(h)->ports[1], 0, sizeof LB(h)->ports[1]); }

/* ---- callbacks and properties: the setters answer what they replace (1 for a bool) ---- */

SET_CALLBACK(LbAdpSetOnConnect, lb_t, on_connect, p_connect, void (*f)(void *, void *, void *, void *, int))
SET_CALLBACK(LbAdpSetOnDisconnect, lb_t, on_disconnect, p_disconnect, void (*f)(void *, void *, void *, int))
SET_CALLBACK(LbAdpSetOnTcpPacketRecv, lb_t, on_tcp, p_tcp, void (*f)(void *, void *, void *, int, int, void *, void *, uint32_t))
SET_CALLBACK(LbAdpSetOnUdpPacketRecv, lb_t, on_udp, p_udp, void (*f)(void *, void *, void *, int, int, void *, void *, uint32_t))
SET_CALLBACK(LbAdpSetOnThreadBegin, lb_t, on_begin, p_begin, void (*f)(void *, void **))
SET_CALLBACK(LbAdpSetOnThreadEnd, lb_t, on_end, p_end, void (*f)(void *, void *))
SET_CALLBACK(LbAdpSetOnPacketRecv, lb_t, on_recv, p_recv, on_recv_t f)

HANDLE_FIELD(lb_t, void *, LbAdpGetUserFilter, LbAdpSetUserFilter, bpf)
HANDLE_FIELD(lb_t, void *, LbAdpGetReceiveQueue, LbAdpSetReceiveQueue, rq)
HANDLE_FIELD(lb_t, uint32_t, LbAdpGetPacketPool, LbAdpSetPacketPool, pool)
HANDLE_BOOL(lb_t, LbAdpGetCaptureTcp, LbAdpSetCaptureTcp, tcp)
HANDLE_BOOL(lb_t, LbAdpGetCaptureUdp, LbAdpSetCaptureUdp, udp)
HANDLE_BOOL(lb_t, LbAdpGetUseTcpPortFilters, LbAdpSetUseTcpPortFilters, ports_on[0])
HANDLE_BOOL(lb_t, LbAdpGetUseUdpPortFilters, LbAdpSetUseUdpPortFilters, ports_on[1])
HANDLE_BOOL(lb_t, LbAdpGetUserFilterActive, LbAdpSetUserFilterActive, bpf_active)
HANDLE_BOOL(lb_t, LbAdpGetUseFastUserFilter, LbAdpSetUseFastUserFilter, fast)
HANDLE_BOOL(lb_t, LbAdpGetUseHighPrecisionTime, LbAdpSetUseHighPrecisionTime, hiprec)
HANDLE_BOOL(lb_t, LbAdpGetEthEmulation, LbAdpSetEthEmulation, eth)
HANDLE_BOOL(lb_t, LbAdpGetCalcCheckSum, LbAdpSetCalcCheckSum, csum)

/* ---- sessions and hosts: valid until OnDisconnect returns (a session) or the adapter closes ---- */

EXPORT uint32_t LbSesGetCreateTime(void *h, int32_t *hi) { return split64(h ? SES(h)->created : 0, hi); }
EXPORT uint32_t LbSesGetCloseTime(void *h, int32_t *hi) { return split64(h ? SES(h)->closed : 0, hi); }
EXPORT uint32_t LbSesGetLocalDataSize(void *h, uint32_t *hi) { return split64(h ? SES(h)->size[0] : 0, hi); }
EXPORT uint32_t LbSesGetRemoteDataSize(void *h, uint32_t *hi) { return split64(h ? SES(h)->size[1] : 0, hi); }
EXPORT int LbSesGetProcessId(void *h) { return h ? SES(h)->h.pid[0] : 0; }
EXPORT int LbSesGetDirection(void *h) { return h ? ldL2R : ldUnknown; }
EXPORT void *LbSesGetHosts(void *h) { return h ? &SES(h)->h : NULL; }
HANDLE_FIELD(ses_t, void *, LbSesGetUserData, LbSesSetUserData, user)

EXPORT int LbHstGetAddrType(void *h) { return h ? latIPv4 : latUnknown; }
EXPORT uint32_t LbHstGetLocalIPv4(void *h) { return h ? HST(h)->ip[0] : 0; }
EXPORT uint32_t LbHstGetRemoteIPv4(void *h) { return h ? HST(h)->ip[1] : 0; }
EXPORT uint16_t LbHstGetLocalPort(void *h) { return h ? HST(h)->port[0] : 0; }
EXPORT uint16_t LbHstGetRemotePort(void *h) { return h ? HST(h)->port[1] : 0; }
