/* Stand-in for pssdk.dll, the native packet-capture library (and its kernel driver) that the C#
 * components call through DllImport. It is written from those callers (their declarations, comments,
 * PSSDKRES.cs and the enums) and is no copy of the real library: see ../../README.md. This header is
 * shared by the stand-in's areas (mgr.c, pkt.c, bpf.c, and the others as they come). */
#ifndef PSSDK_H
#define PSSDK_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* PSSDKRES values that the stand-in answers */
enum {
	HNERR_OK						= 0x00,
	HNERR_CONFIG_NOT_DEFINED		= 0x02,
	HNERR_ADDR_ERR					= 0x04,
	HNERR_SIZE_ERR					= 0x05,
	HNERR_CONTROL_NOT_OPENED		= 0x08,
	HNERR_INVALID_HANDLE			= 0x12,
	HNERR_UNINSTALL_DRIVER			= 0x18,
	HNERR_DRIVER_WAS_INSTALLATED	= 0x19,
	HNERR_UNLOAD_DRIVER				= 0x1A,
	HNERR_FLT_BAD_LEN				= 0x64,
	HNERR_NO_RET					= 0x65,
	HNERR_WORK_MEM					= 0x66,
	HNERR_JMP_TO_LONG				= 0x67,
	HNERR_WRONG_INSTRUCTION			= 0x68,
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
	HNERR_BPF_COMPILE_ERR			= 0xDA
};

/* HNAdapterConfigChange */
enum {
	acDelete = 0, acIpChange = 1, acIpDhcpChange = 2, acIpGatewayChange = 4, acIpDnsChange = 8,
	acZeroBroadcastState = 16, acDhcpState = 32, acCreate = 0x0FFF
};

/* HNNetAdapterType */
enum { atEthernet = 0, atTokenRing = 1, atFDDI = 2, atWAN = 3, atLBTcp = 4, atLBUdp = 5, atUnknown = -1 };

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

/* Driver state, machine-wide: both drivers start installed. */
extern int g_protocol_installed, g_loopback_installed;

#endif
