/* Stand-in for pssdk.dll, the native packet-capture library (and its kernel driver) that the C#
 * components call through DllImport. It is written from those callers (their declarations, comments,
 * PSSDKRES.cs and the enums) and is no copy of the real library: see ../../README.md. This header is
 * shared by the stand-in's areas (mgr.c, pkt.c, bpf.c, adp.c, que.c, fadp.c, tcp.c and lb.c). */
#ifndef PSSDK_H
#define PSSDK_H

#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* PSSDKRES values that the stand-in answers */
enum {
	HNERR_OK						= 0x00,
	HNERR_CONFIG_NOT_DEFINED		= 0x02,
	HNERR_ADDR_ERR					= 0x04,
	HNERR_SIZE_ERR					= 0x05,
	HNERR_COUNT_ERR					= 0x06,
	HNERR_DRIVER_NOT_LOADED			= 0x07,
	HNERR_CONTROL_NOT_OPENED		= 0x08,
	HNERR_ADAPTER_NOT_OPENED		= 0x09,
	HNERR_ADAPTER_ALREADY_OPENED	= 0x0A,
	HNERR_ADAPTER_OPEN_ERR			= 0x0B,
	HNERR_ADAPTER_REQ_ERR			= 0x0C,
	HNERR_ADAPTER_THREAD_COUNT		= 0x10,
	HNERR_INVALID_HANDLE			= 0x12,
	HNERR_THREAD_ERR				= 0x15,
	HNERR_UNINSTALL_DRIVER			= 0x18,
	HNERR_DRIVER_WAS_INSTALLATED	= 0x19,
	HNERR_UNLOAD_DRIVER				= 0x1A,
	HNERR_FLT_BAD_LEN				= 0x64,
	HNERR_NO_RET					= 0x65,
	HNERR_WORK_MEM					= 0x66,
	HNERR_JMP_TO_LONG				= 0x67,
	HNERR_WRONG_INSTRUCTION			= 0x68,
	HNERR_WRONG_PARAMETER			= 0x69,
	HNERR_NO_PROGRAMM				= 0x6A,
	HNERR_LOAD_FILE_ERROR			= 0x6B,
	HNERR_SAVE_FILE_ERROR			= 0x6C,
	HNERR_BUFFER_TOO_SMALL			= 0x6D,
	HNERR_DIVIDE_BY_ZERO			= 0x6F,
	HNERR_BPF_ERR					= 0xC8,
	HNERR_BPF_BAD_SYMBOL			= 0xC9,
	HNERR_BPF_UNTERM_COMMENT		= 0xCA,
	HNERR_BPF_UNTERM_STRING			= 0xCB,
	HNERR_BPF_CANT_OPEN_FILE		= 0xCC,
	HNERR_BPF_DUP_LABEL				= 0xCD,
	HNERR_BPF_CONST_REDEFINE		= 0xCE,
	HNERR_BPF_DEVIDE_BY_ZERO		= 0xCF,
	HNERR_BPF_BAD_MEM				= 0xD0,
	HNERR_BPF_BAD_CMD_FMT			= 0xD1,
	HNERR_BPF_BAD_ID_LEN			= 0xD2,
	HNERR_BPF_BAD_REG				= 0xD3,
	HNERR_BPF_BAD_SIZE				= 0xD4,
	HNERR_BPF_UNK_LABEL				= 0xD5,
	HNERR_BPF_BACK_LABEL			= 0xD6,
	HNERR_BPF_LONG_LABEL			= 0xD7,
	HNERR_BPF_STR_TOO_LONG			= 0xD8,
	HNERR_BPF_UNKNOWN_ID			= 0xD9,
	HNERR_BPF_COMPILE_ERR			= 0xDA,
	HNERR_OPEN_FILE					= 0x12C,
	HNERR_READ_FILE					= 0x12D,
	HNERR_WRITE_FILE				= 0x12E,
	HNERR_BAD_FILE_FORMAT			= 0x12F,
	HNERR_FORMAT_VER				= 0x130,
	HNERR_BAD_MEDIUM_TYPE			= 0x131,
	HNERR_BAD_PACKET_LEN			= 0x132,
	HNERR_EOF						= 0x133,
	HNERR_UNKNOWN_FILE_FORMAT		= 0x134,
	HNERR_INCOMPATIBLE_MODE			= 0x135,
	HNERR_FILE_SIZE_LIMIT			= 0x136
};

/* HNAdapterConfigChange */
enum {
	acDelete = 0, acIpChange = 1, acIpDhcpChange = 2, acIpGatewayChange = 4, acIpDnsChange = 8,
	acZeroBroadcastState = 16, acDhcpState = 32, acCreate = 0x0FFF
};

/* HNNetAdapterType */
enum { atEthernet = 0, atTokenRing = 1, atFDDI = 2, atWAN = 3, atLBTcp = 4, atLBUdp = 5, atUnknown = -1 };

/* The getter (0 for no handle) and setter of a field of the object of type T behind a handle; the
 * setter answers the value it replaces, or 1 for a bool. */
#define HANDLE_FIELD(T, type, Get, Set, field) \
	EXPORT type Get(void *h) { return h ? ((T *)h)->field : 0; } \
	EXPORT type Set(void *h, type v) { if (!h) return 0; type old = ((T *)h)->field; ((T *)h)->field = v; return old; }
#define HANDLE_BOOL(T, Get, Set, field) \
	EXPORT int Get(void *h) { return h ? ((T *)h)->field : 0; } \
	EXPORT int Set(void *h, int on) { if (!h) return 0; ((T *)h)->field = on != 0; return 1; }

/* A 64-bit value as the callers take it: its low 32 bits returned, its high 32 bits (signed or not)
 * written through hi where hi is not NULL. */
static inline uint32_t split64(uint64_t v, void *hi)
{
	if (hi) *(uint32_t *)hi = (uint32_t)(v >> 32);
	return (uint32_t)v;
}

/* A counter of the object of type T behind a handle: element i of its array arr, as split64 gives it. */
#define HANDLE_COUNTER(T, Get, arr, i) \
	EXPORT uint32_t Get(void *h, uint32_t *hi) { return split64(h ? ((T *)h)->arr[i] : 0, hi); }

/* A callback setter of an object of type T: the callback f and its Param; it answers the one it replaces. */
#define SET_CALLBACK(Set, T, cb, param, type) \
	EXPORT void *Set(void *h, type, void *Param) \
	{ if (!h) return NULL; void *old = (void *)((T *)h)->cb; ((T *)h)->cb = f; ((T *)h)->param = Param; return old; }

/* A string as both faces read it: 8-bit (UTF-8) for pssdk, UTF-16 for the W entry points. */
typedef struct { char *a; uint16_t *w; } pstr;

void pstr_set(pstr *s, const char *utf8);
void pstr_free(pstr *s);
char *utf8_of(const uint16_t *w);	/* a UTF-16 string as a new UTF-8 one (free it) */

/* A packet (pkt.c): up to max bytes of data, inc of them captured from a frame of size bytes. */
typedef struct {
	uint32_t max, size, inc, mark;
	int medium;
	uint64_t id;
	int64_t time;
	void *user;
	uint8_t *data;
} pkt_t;

/* pkt.c's calls that other areas use */
void *PktCreate(int max);
int PktDestroy(void *h);
int PktCopyPacketToPacket(void *dst, void *src);
uint16_t PktInetCheckSum(const void *p, uint32_t len);
uint16_t PktTransportCheckSum(const void *p, int len, int proto, uint32_t src, uint32_t dst);

/* Driver state, machine-wide: both drivers start installed. */
extern int g_protocol_installed, g_loopback_installed;

/* What the adapters (adp.c) read of a configuration (mgr.c). */
const char *AdpCfgGetAdapterName(void *hCfg);
int AdpCfgGetMaxPacketSize(void *hCfg);
int AdpCfgGetMACHeaderSize(void *hCfg);
int AdpCfgGetMACAddress(void *hCfg, uint8_t *buf, unsigned size);
int read_sys(const char *ifname, const char *attr, char *buf, size_t size);	/* /sys/class/net/IF/ATTR */

/* The protocol driver was installed (1) or uninstalled (0): the opened adapters hear of it (adp.c). */
void adp_driver_state(int installed);

/* An adapter's threads (adp.c): one to max_threads(), the number of processors up to MAXTH, that
 * threads_set sets (HNERR_ADAPTER_THREAD_COUNT past them). And the update of its counters: those from
 * index from up to to, copied from live into shown where the adapter is opened. */
#define MAXTH 64
int max_threads(void);
int threads_set(int *nthreads, int n);
int stats_take(int opened, uint64_t *shown, uint64_t *live, int from, int to);

/* A user filter over a packet (bpf.c): what its RET returns, 0 where it rejects; a mark in *mark. */
uint32_t bpf_filter(void *hFtr, const uint8_t *p, uint32_t len, uint32_t *mark);

/* Microseconds since 1970 (adp.c): packet time stamps and open times */
int64_t now_us(void);

/* An adapter's counters, in HNStatisticsType order, then the lost one */
enum { TRAN_OK, RECV_OK, TRAN_ERR, RECV_ERR, MISSED, RECV, ACCEPT, REJECT, PROCESS, LOST, NSTAT };
#define COUNT(c, i)	__atomic_add_fetch(&(c)[i], 1, __ATOMIC_RELAXED)

/* The end of every adapter's receive path (adp.c): the user filter bpf where one is active (what its
 * RET returns caps k->inc, 0 rejects), then the callback cb or, where one is set, a free item of the
 * queue q that goes to its full list; c counts RECV, ACCEPT, REJECT, PROCESS and LOST. It answers 0
 * where the filter rejects the packet. */
typedef void (*on_recv_t)(void *Param, void *ThParam, void *hPacket, void *pData, uint32_t IncSize);
int rx_deliver(pkt_t *k, void *bpf, void *q, on_recv_t cb, void *param, void *thp, uint64_t *c);

/* Queue items for the adapters (que.c): a free (full = 0) or full item within ms milliseconds
 * (< 0: no limit), NULL if none; and an item back into a list. */
pkt_t *que_take(void *hQue, int full, int ms);
void que_put(void *hQue, int full, pkt_t *p);
uint32_t QueGetFreeCount(void *hQue);

#endif
