/* Stand-in for pssdk.dll: the manager (Mgr*), the drivers' state and the adapter configurations
 * (AdpCfg*). The configurations are this machine's own interfaces, read from /sys/class/net,
 * getifaddrs, /proc/net/route and /etc/resolv.conf; what Linux cannot tell (DHCP) reads as none. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pthread.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <net/route.h>
#include <arpa/inet.h>
#include "pssdk.h"

#define PSSDK_VERSION	"1.0 (stand-in)"
#define PSSDK_BUILD		"1"
#define MAXA			16

void pstr_free(pstr *s)
{
	free(s->a); free(s->w);
	s->a = NULL; s->w = NULL;
}

/* UTF-8 to UTF-16, with surrogate pairs past the BMP */
void pstr_set(pstr *s, const char *u)
{
	size_t n = strlen(u), j = 0;
	const unsigned char *p = (const unsigned char *)u;
	pstr_free(s);
	s->a = strdup(u);
	s->w = malloc((n + 1) * sizeof(uint16_t));
	while (*p) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		for (; more && (*p & 0xC0) == 0x80; more--) c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			s->w[j++] = 0xD800 | (c >> 10);
			c = 0xDC00 | (c & 0x3FF);
		}
		s->w[j++] = (uint16_t)c;
	}
	s->w[j] = 0;
}

/* UTF-16 to UTF-8, the reverse of pstr_set */
char *utf8_of(const uint16_t *w)
{
	size_t n = 0, j = 0;
	while (w && w[n]) n++;
	char *u = malloc(n * 3 + 1);
	for (size_t i = 0; i < n; i++) {
		uint32_t c = w[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
		if (c < 0x80) u[j++] = c;
		else {
			int more = c >= 0x10000 ? 3 : c >= 0x800 ? 2 : 1;
			u[j++] = (char)((0xFF00 >> (more + 1)) | (c >> (6 * more)));
			while (more--) u[j++] = 0x80 | ((c >> (6 * more)) & 0x3F);
		}
	}
	u[j] = 0;
	return u;
}

typedef struct { int n; pstr s[MAXA]; } plist;

typedef struct cfg {
	struct cfg *next;
	int gone;				/* the interface vanished: the handle stays readable, enumeration skips it */
	pstr name, desc;
	int type, up, wireless, zero_bcast;
	uint32_t mtu, mac_len, hdr_len;
	uint8_t mac[32];
	plist ip, mask, gw, dns;
} cfg_t;

typedef struct mgr {
	int init, wan;
	void (*on_change)(void *Param, void *hConfig, int ChangeType);
	void *param;
} mgr_t;

int g_protocol_installed = 1, g_loopback_installed = 1;

static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static cfg_t *g_cfgs;		/* shared by every manager: configurations are the machine's */

static void plist_add(plist *l, const char *v)
{
	if (l->n < MAXA) pstr_set(&l->s[l->n++], v);
}

static void plist_free(plist *l)
{
	while (l->n) pstr_free(&l->s[--l->n]);
}

static int plist_differ(const plist *a, const plist *b)
{
	int i;
	if (a->n != b->n) return 1;
	for (i = 0; i < a->n; i++)
		if (strcmp(a->s[i].a, b->s[i].a)) return 1;
	return 0;
}

int read_sys(const char *ifname, const char *attr, char *buf, size_t size)
{
	char path[256];
	FILE *f;
	snprintf(path, sizeof path, "/sys/class/net/%s/%s", ifname, attr);
	buf[0] = 0;
	if (!(f = fopen(path, "r"))) return 0;
	if (!fgets(buf, size, f)) buf[0] = 0;
	fclose(f);
	buf[strcspn(buf, "\n")] = 0;
	return 1;
}

static void add_addr(plist *l, const void *in_addr)
{
	char s[INET_ADDRSTRLEN];
	plist_add(l, inet_ntop(AF_INET, in_addr, s, sizeof s));
}

/* Reads interface ifname into c (zeroed by the caller); 0 when there is no such interface. */
static int cfg_read(const char *ifname, cfg_t *c)
{
	char buf[512], link[256], iface[IF_NAMESIZE + 1];
	struct ifaddrs *ifa, *i;
	unsigned int gw, flags, v;
	unsigned char *m;
	FILE *f;
	ssize_t n;
	int arphrd;

	if (!read_sys(ifname, "type", buf, sizeof buf)) return 0;
	pstr_set(&c->name, ifname);
	switch (arphrd = atoi(buf)) {
	case 1: case 772: c->type = atEthernet; break;	/* ARPHRD_ETHER, ARPHRD_LOOPBACK */
	case 800: c->type = atTokenRing; break;			/* ARPHRD_IEEE802_TR */
	case 774: c->type = atFDDI; break;				/* ARPHRD_FDDI */
	case 512: case 768: case 776: case 65534: c->type = atWAN; break;	/* PPP, tunnels, none */
	default: c->type = atUnknown;
	}
	c->hdr_len = c->type == atEthernet ? 14 : 0;
	read_sys(ifname, "mtu", buf, sizeof buf);
	c->mtu = strtoul(buf, NULL, 10);
	read_sys(ifname, "flags", buf, sizeof buf);
	c->up = (strtoul(buf, NULL, 16) & IFF_UP) != 0;
	read_sys(ifname, "address", buf, sizeof buf);
	for (m = (unsigned char *)buf; c->mac_len < sizeof c->mac && sscanf((char *)m, "%2x", &v) == 1; m += 3) {
		c->mac[c->mac_len++] = (uint8_t)v;
		if (m[2] != ':') break;
	}
	snprintf(buf, sizeof buf, "/sys/class/net/%s/wireless", ifname);
	c->wireless = access(buf, F_OK) == 0;

	/* description: the interface's alias, else its driver, else its name */
	read_sys(ifname, "ifalias", buf, sizeof buf);
	if (!buf[0]) {
		snprintf(link, sizeof link, "/sys/class/net/%s/device/driver", ifname);
		if ((n = readlink(link, buf, sizeof buf - 1)) > 0) {
			buf[n] = 0;
			char *s = strrchr(buf, '/');
			if (s) memmove(buf, s + 1, strlen(s + 1) + 1);
		} else
			strcpy(buf, ifname);
	}
	pstr_set(&c->desc, buf);

	if (getifaddrs(&ifa) == 0) {
		for (i = ifa; i; i = i->ifa_next) {
			struct sockaddr_in *a = (void *)i->ifa_addr, *nm = (void *)i->ifa_netmask, *b = (void *)i->ifa_broadaddr;
			if (!a || a->sin_family != AF_INET || strcmp(i->ifa_name, ifname)) continue;
			add_addr(&c->ip, &a->sin_addr);
			add_addr(&c->mask, &nm->sin_addr);
			if ((i->ifa_flags & IFF_BROADCAST) && b && nm->sin_addr.s_addr != 0xFFFFFFFF
				&& b->sin_addr.s_addr == (a->sin_addr.s_addr & nm->sin_addr.s_addr))
				c->zero_bcast = 1;
		}
		freeifaddrs(ifa);
	}
	if ((f = fopen("/proc/net/route", "r"))) {
		while (fgets(buf, sizeof buf, f))
			if (sscanf(buf, "%16s %*x %x %x", iface, &gw, &flags) == 3 && (flags & RTF_GATEWAY)
				&& !strcmp(iface, ifname))
				add_addr(&c->gw, &gw);		/* the file holds the address as it stands in memory */
		fclose(f);
	}
	/* the machine's DNS servers serve every interface but the loopback */
	if (arphrd != 772 && (f = fopen("/etc/resolv.conf", "r"))) {
		while (fgets(buf, sizeof buf, f))
			if (sscanf(buf, "nameserver %63s", link) == 1) plist_add(&c->dns, link);
		fclose(f);
	}
	return 1;
}

static void cfg_free_parts(cfg_t *c)
{
	pstr_free(&c->name); pstr_free(&c->desc);
	plist_free(&c->ip); plist_free(&c->mask); plist_free(&c->gw); plist_free(&c->dns);
}

static int cfg_differ(const cfg_t *a, const cfg_t *b)
{
	return (plist_differ(&a->ip, &b->ip) || plist_differ(&a->mask, &b->mask) ? acIpChange : 0)
		| (plist_differ(&a->gw, &b->gw) ? acIpGatewayChange : 0)
		| (plist_differ(&a->dns, &b->dns) ? acIpDnsChange : 0)
		| (a->zero_bcast != b->zero_bcast ? acZeroBroadcastState : 0);
}

#define SWAP(x, y) do { __typeof__(x) t_ = (x); (x) = (y); (y) = t_; } while (0)

/* Takes into c the parts of fresh that the HNAdapterConfigChange bits name; the interface's own
 * properties (description, type, MTU, MAC address, state) always. fresh gets what c had. */
static void cfg_take(cfg_t *c, cfg_t *fresh, int bits)
{
	SWAP(c->desc, fresh->desc);
	c->type = fresh->type; c->up = fresh->up; c->wireless = fresh->wireless;
	c->mtu = fresh->mtu; c->mac_len = fresh->mac_len; c->hdr_len = fresh->hdr_len;
	memcpy(c->mac, fresh->mac, sizeof c->mac);
	if (bits & acIpChange) { SWAP(c->ip, fresh->ip); SWAP(c->mask, fresh->mask); }
	if (bits & acIpGatewayChange) SWAP(c->gw, fresh->gw);
	if (bits & acIpDnsChange) SWAP(c->dns, fresh->dns);
	if (bits & acZeroBroadcastState) c->zero_bcast = fresh->zero_bcast;
}

static void notify(mgr_t *m, cfg_t *c, int change)
{
	if (m && m->on_change) m->on_change(m->param, c, change);
}

/* Reads the machine's interfaces into the shared list. The manager m, where one is given, hears of
 * each interface that appeared (acCreate), vanished (acDelete) or changed (its change bits). */
static void cfgs_refresh(mgr_t *m)
{
	struct if_nameindex *names = if_nameindex(), *ni;
	cfg_t *c, **tail;
	int bits;

	for (c = g_cfgs; c; c = c->next) {
		cfg_t fresh = {0};
		if (c->gone) continue;
		if (!cfg_read(c->name.a, &fresh)) {
			c->gone = 1;
			notify(m, c, acDelete);
		} else {
			bits = cfg_differ(c, &fresh);
			cfg_take(c, &fresh, acCreate);
			if (bits) notify(m, c, bits);
		}
		cfg_free_parts(&fresh);
	}
	for (ni = names; ni && ni->if_name; ni++) {
		for (tail = &g_cfgs; *tail; tail = &(*tail)->next)
			if (!(*tail)->gone && !strcmp((*tail)->name.a, ni->if_name)) break;
		if (*tail || !(c = calloc(1, sizeof *c))) continue;
		if (!cfg_read(ni->if_name, c)) { cfg_free_parts(c); free(c); continue; }
		*tail = c;
		notify(m, c, acCreate);
	}
	if (names) if_freenameindex(names);
}

static cfg_t *cfg_live(cfg_t *c)
{
	while (c && c->gone) c = c->next;
	return c;
}

/* ---- manager ---- */

EXPORT void *MgrCreate(void)
{
	return calloc(1, sizeof(mgr_t));
}

EXPORT int MgrDestroy(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	free(h);
	return HNERR_OK;
}

/* The native one shows a window: this prints the same facts. */
EXPORT void MgrAbout(void *h)
{
	printf("Packet capture library (pssdk stand-in), version %s, build %s\n", PSSDK_VERSION, PSSDK_BUILD);
	fflush(stdout);
}

static pstr *const_str(pstr *s, const char *v)
{
	pthread_mutex_lock(&g_lock);
	if (!s->a) pstr_set(s, v);
	pthread_mutex_unlock(&g_lock);
	return s;
}

static pstr g_version, g_build;
EXPORT const char *MgrGetVersion(void *h) { return const_str(&g_version, PSSDK_VERSION)->a; }
EXPORT const uint16_t *MgrGetVersionW(void *h) { return const_str(&g_version, PSSDK_VERSION)->w; }
EXPORT const char *MgrGetBuild(void *h) { return const_str(&g_build, PSSDK_BUILD)->a; }
EXPORT const uint16_t *MgrGetBuildW(void *h) { return const_str(&g_build, PSSDK_BUILD)->w; }

HANDLE_BOOL(mgr_t, MgrGetWanMonitorState, MgrSetWanMonitorState, wan)

EXPORT int MgrInitialize(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&g_lock);
	cfgs_refresh(NULL);
	((mgr_t *)h)->init = 1;
	pthread_mutex_unlock(&g_lock);
	return HNERR_OK;
}

EXPORT int MgrIsInitialized(void *h)
{
	return h ? ((mgr_t *)h)->init : 0;
}

EXPORT int MgrGetAdaptersCfgCount(void *h)
{
	int n = 0;
	cfg_t *c;
	if (!MgrIsInitialized(h)) return 0;
	pthread_mutex_lock(&g_lock);
	for (c = cfg_live(g_cfgs); c; c = cfg_live(c->next)) n++;
	pthread_mutex_unlock(&g_lock);
	return n;
}

EXPORT void *MgrGetFirstAdapterCfg(void *h)
{
	return MgrIsInitialized(h) ? cfg_live(g_cfgs) : NULL;
}

EXPORT void *MgrGetNextAdapterCfg(void *h, void *prev)
{
	return MgrIsInitialized(h) && prev ? cfg_live(((cfg_t *)prev)->next) : NULL;
}

EXPORT int MgrRefreshAdapterList(void *h)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (!MgrIsInitialized(h)) return HNERR_CONTROL_NOT_OPENED;
	pthread_mutex_lock(&g_lock);
	cfgs_refresh(h);
	pthread_mutex_unlock(&g_lock);
	return HNERR_OK;
}

/* Returns the handler that was registered before. */
EXPORT void *MgrSetOnConfigChange(void *h, void (*cb)(void *, void *, int), void *param)
{
	mgr_t *m = h;
	void *old;
	if (!m) return NULL;
	pthread_mutex_lock(&g_lock);
	old = (void *)m->on_change;
	m->on_change = cb;
	m->param = param;
	pthread_mutex_unlock(&g_lock);
	return old;
}

/* ---- drivers ---- */

static int install(int *installed, int on)
{
	int r;
	pthread_mutex_lock(&g_lock);
	if (*installed == on) r = on ? HNERR_DRIVER_WAS_INSTALLATED : HNERR_UNINSTALL_DRIVER;
	else { *installed = on; r = HNERR_OK; }
	pthread_mutex_unlock(&g_lock);
	if (r == HNERR_OK && installed == &g_protocol_installed) adp_driver_state(on);
	return r;
}

EXPORT int MgrIsProtocolInstalled(void *h) { return g_protocol_installed; }
EXPORT int MgrIsLoopBackInstalled(void *h) { return g_loopback_installed; }
EXPORT unsigned MgrInstallProtocolW(void *h, const uint16_t *id) { return install(&g_protocol_installed, 1); }
EXPORT unsigned MgrUninstallProtocolW(void *h, const uint16_t *id) { return install(&g_protocol_installed, 0); }
EXPORT unsigned MgrInstallLoopBackW(void *h, const uint16_t *id) { return install(&g_loopback_installed, 1); }
EXPORT unsigned MgrUninstallLoopBackW(void *h, const uint16_t *id) { return install(&g_loopback_installed, 0); }

/* The driver loads again on demand while it is installed; there is nothing to unload otherwise. */
EXPORT unsigned MgrUnloadProtocolNtDriver(void)
{
	return g_protocol_installed ? HNERR_OK : HNERR_UNLOAD_DRIVER;
}

/* ---- adapter configuration ---- */

#define CFG(h) ((cfg_t *)(h))
#define STR_GET(fn, field) \
	EXPORT const char *fn(void *h) { return h ? CFG(h)->field.a : NULL; } \
	EXPORT const uint16_t *fn##W(void *h) { return h ? CFG(h)->field.w : NULL; }
#define LIST_ITEM(fn, list) \
	EXPORT const char *fn(void *h, int i) { return h && i >= 0 && i < CFG(h)->list.n ? CFG(h)->list.s[i].a : NULL; } \
	EXPORT const uint16_t *fn##W(void *h, int i) { return h && i >= 0 && i < CFG(h)->list.n ? CFG(h)->list.s[i].w : NULL; }
#define LIST_GET(fn, fncount, list) \
	EXPORT int fncount(void *h) { return h ? CFG(h)->list.n : 0; } \
	LIST_ITEM(fn, list)
#define NUM_GET(fn, expr, none) \
	EXPORT int fn(void *h) { return h ? (int)(expr) : (none); }

STR_GET(AdpCfgGetAdapterName, name)
STR_GET(AdpCfgGetAdapterDescription, desc)
LIST_GET(AdpCfgGetIp, AdpCfgGetIpCount, ip)
LIST_GET(AdpCfgGetIpGateway, AdpCfgGetIpGatewayCount, gw)
LIST_GET(AdpCfgGetIpDns, AdpCfgGetIpDnsCount, dns)
NUM_GET(AdpCfgGetAccessibleState, CFG(h)->up, 0)
NUM_GET(AdpCfgGetAdapterType, CFG(h)->type, atUnknown)
NUM_GET(AdpCfgGetMaxPacketSize, CFG(h)->mtu, 0)
NUM_GET(AdpCfgGetMACAddrSize, CFG(h)->mac_len, 0)
NUM_GET(AdpCfgGetMACHeaderSize, CFG(h)->hdr_len, 0)
NUM_GET(AdpCfgGetZeroBroadcastState, CFG(h)->zero_bcast, 0)
NUM_GET(AdpCfgIsWireless, CFG(h)->wireless, 0)
NUM_GET(AdpCfgGetDhcpState, 0, 0)
NUM_GET(AdpCfgGetIpDhcpCount, 0, 0)

/* Subnet masks go with the addresses, so IpCount bounds them too. */
LIST_ITEM(AdpCfgGetSubnetMask, mask)
EXPORT const char *AdpCfgGetIpDhcp(void *h, int i) { return NULL; }
EXPORT const uint16_t *AdpCfgGetIpDhcpW(void *h, int i) { return NULL; }

EXPORT int AdpCfgGetMACAddress(void *h, uint8_t *buf, unsigned size)
{
	if (!h) return HNERR_INVALID_HANDLE;
	if (!buf) return HNERR_ADDR_ERR;
	if (size < CFG(h)->mac_len) return HNERR_SIZE_ERR;
	memcpy(buf, CFG(h)->mac, CFG(h)->mac_len);
	return HNERR_OK;
}

/* Re-reads the interface: the parts that the HNAdapterConfigChange bits of ChangeType name, and
 * its own properties always. */
EXPORT int AdpCfgUpdate(void *h, int change)
{
	cfg_t fresh = {0};
	int r = HNERR_OK;
	if (!h) return HNERR_INVALID_HANDLE;
	pthread_mutex_lock(&g_lock);
	if (CFG(h)->gone || !cfg_read(CFG(h)->name.a, &fresh)) r = HNERR_CONFIG_NOT_DEFINED;
	else cfg_take(CFG(h), &fresh, change);
	cfg_free_parts(&fresh);
	pthread_mutex_unlock(&g_lock);
	return r;
}
