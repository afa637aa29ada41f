/*
 * Lists NDIS general statistics OID codes in two enums. The required set holds basic transmit and
 * receive counts. The optional set holds byte and frame counts per traffic type, CRC errors, queue
 * length, timing and load.
 */
using System;

namespace dorlaTor
{
	namespace PSSDK
	{
		namespace NDIS
		{
			namespace OID
			{
				namespace Statistics // General Optional
				{
					public enum Required: System.UInt32
					{
						/// <summary>
						/// Required counters use 0x000201nn, while the optional enum below uses
						/// 0x000202nn, so the third byte separates the two sets.
						/// </summary>
						OID_GEN_XMIT_OK                 = 0x00020101,
						OID_GEN_RCV_OK                  = 0x00020102,
						OID_GEN_XMIT_ERROR              = 0x00020103,
						OID_GEN_RCV_ERROR               = 0x00020104,
						OID_GEN_RCV_NO_BUFFER           = 0x00020105,
					}

					public enum Optional: System.UInt32
					{
						/// <summary>
						/// Byte and frame counts come in adjacent pairs per address type and
						/// direction, e.g. 0x00020201 for directed transmit bytes and 0x00020202
						/// for directed transmit frames.
						/// </summary>
						OID_GEN_DIRECTED_BYTES_XMIT          = 0x00020201,
						OID_GEN_DIRECTED_FRAMES_XMIT         = 0x00020202,
						OID_GEN_MULTICAST_BYTES_XMIT         = 0x00020203,
						OID_GEN_MULTICAST_FRAMES_XMIT        = 0x00020204,
						OID_GEN_BROADCAST_BYTES_XMIT         = 0x00020205,
						OID_GEN_BROADCAST_FRAMES_XMIT        = 0x00020206,
						OID_GEN_DIRECTED_BYTES_RCV           = 0x00020207,
						OID_GEN_DIRECTED_FRAMES_RCV          = 0x00020208,
						OID_GEN_MULTICAST_BYTES_RCV          = 0x00020209,
						OID_GEN_MULTICAST_FRAMES_RCV         = 0x0002020A,
						OID_GEN_BROADCAST_BYTES_RCV          = 0x0002020B,
						OID_GEN_BROADCAST_FRAMES_RCV         = 0x0002020C,
						OID_GEN_RCV_CRC_ERROR                = 0x0002020D,
						OID_GEN_TRANSMIT_QUEUE_LENGTH        = 0x0002020E,
						OID_GEN_GET_TIME_CAPS                = 0x0002020F,
						OID_GEN_GET_NETCARD_TIME             = 0x00020210,
						OID_GEN_NETCARD_LOAD                 = 0x00020211,
						OID_GEN_DEVICE_PROFILE               = 0x00020212,
					}
				}
			}
		}
	}
}
