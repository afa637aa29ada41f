/* Stand-in for pssdk.dll, the native packet-capture library (and its kernel driver) that the C#
 * components call through DllImport. It is written from those callers (their declarations, comments,
 * PSSDKRES.cs and the enums) and is no copy of the real library: see ../../README.md. This header is
 * shared by the stand-in's areas (mgr.c, and the others as they come). */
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
	HNERR_UNLOAD_DRIVER				= 0x1A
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

/* Driver state, machine-wide: both drivers start installed. */
extern int g_protocol_installed, g_loopback_installed;

#endif
