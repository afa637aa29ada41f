/*
 * Defines NDIS object identifier (OID) codes as enums, grouped into general operational
 * characteristics, WAN, TCP/IP task offload and Token Ring (802.5). Each member's value is the
 * numeric OID itself, so casting a member to its underlying integer yields the code. The types
 * hold no state and need no call order.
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
				/// <summary>
				/// NDIS General Operational Characteristics
				/// </summary>
				public enum Required: System.UInt32
				{
					/// <summary>
					/// Values follow 0x000101nn, with the low byte running without gaps from 0x01
					/// to 0x15.
					/// </summary>
					OID_GEN_SUPPORTED_LIST            = 0x00010101,
					OID_GEN_HARDWARE_STATUS           = 0x00010102,
					OID_GEN_MEDIA_SUPPORTED           = 0x00010103,
					OID_GEN_MEDIA_IN_USE              = 0x00010104,
					OID_GEN_MAXIMUM_LOOKAHEAD         = 0x00010105,
					OID_GEN_MAXIMUM_FRAME_SIZE        = 0x00010106,
					OID_GEN_LINK_SPEED                = 0x00010107,
					OID_GEN_TRANSMIT_BUFFER_SPACE     = 0x00010108,
					OID_GEN_RECEIVE_BUFFER_SPACE      = 0x00010109,
					OID_GEN_TRANSMIT_BLOCK_SIZE       = 0x0001010A,
					OID_GEN_RECEIVE_BLOCK_SIZE        = 0x0001010B,
					OID_GEN_VENDOR_ID                 = 0x0001010C,
					OID_GEN_VENDOR_DESCRIPTION        = 0x0001010D,
					OID_GEN_CURRENT_PACKET_FILTER     = 0x0001010E,
					OID_GEN_CURRENT_LOOKAHEAD         = 0x0001010F,
					OID_GEN_DRIVER_VERSION            = 0x00010110,
					OID_GEN_MAXIMUM_TOTAL_SIZE        = 0x00010111,
					OID_GEN_PROTOCOL_OPTIONS          = 0x00010112,
					OID_GEN_MAC_OPTIONS               = 0x00010113,
					OID_GEN_MEDIA_CONNECT_STATUS      = 0x00010114,
					OID_GEN_MAXIMUM_SEND_PACKETS      = 0x00010115
				}

				/// <summary>
				/// The underlying type is signed, but every value here is below 0x80000000, so
				/// converting a member to uint keeps the same bits.
				/// </summary>
				public enum WAN: System.Int32
				{
					OID_WAN_PERMANENT_ADDRESS   = 0x04010101,
					OID_WAN_CURRENT_ADDRESS     = 0x04010102,
					OID_WAN_QUALITY_OF_SERVICE  = 0x04010103,
					OID_WAN_PROTOCOL_TYPE       = 0x04010104,
					OID_WAN_MEDIUM_SUBTYPE      = 0x04010105,
					OID_WAN_HEADER_FORMAT       = 0x04010106,
					OID_WAN_GET_INFO            = 0x04010107,
					OID_WAN_SET_LINK_INFO       = 0x04010108,
					OID_WAN_GET_LINK_INFO       = 0x04010109,
					OID_WAN_LINE_COUNT          = 0x0401010A,
					OID_WAN_PROTOCOL_CAPS       = 0x0401010B,
					/// <summary>
					/// The low word jumps from 0x010B to 0x020A here, so the bridge, compression
					/// and statistics members do not continue the sequence above.
					/// </summary>
					OID_WAN_GET_BRIDGE_INFO     = 0x0401020A,
					OID_WAN_SET_BRIDGE_INFO     = 0x0401020B,
					OID_WAN_GET_COMP_INFO       = 0x0401020C,
					OID_WAN_SET_COMP_INFO       = 0x0401020D,
					OID_WAN_GET_STATS_INFO      = 0x0401020E
				}

				public enum TCPIP: System.UInt32
				{
					/// <summary>
					/// These values start at 0xFC010201, above Int32.MaxValue (0x7FFFFFFF), so this
					/// enum needs an unsigned underlying type to hold them.
					/// </summary>
					OID_TCP_TASK_OFFLOAD           = 0xFC010201,
					OID_TCP_TASK_IPSEC_ADD_SA      = 0xFC010202,
					OID_TCP_TASK_IPSEC_DELETE_SA   = 0xFC010203,
					OID_TCP_SAN_SUPPORT            = 0xFC010204,
					OID_TCP_TASK_IPSEC_ADD_UDPESP_SA    = 0xFC010205,
					OID_TCP_TASK_IPSEC_DELETE_UDPESP_SA = 0xFC010206
				}

				public enum TokenRing: System.UInt32
				{
					/// <summary>
					/// Address and ring-state members use 0x020101nn, while the error counters from
					/// line errors onward use 0x020201nn and 0x020202nn. This follows the general
					/// codes, where the second byte is 0x01 for characteristics and 0x02 for
					/// statistics.
					/// </summary>
					OID_802_5_PERMANENT_ADDRESS      = 0x02010101,
					OID_802_5_CURRENT_ADDRESS        = 0x02010102,
					OID_802_5_CURRENT_FUNCTIONAL     = 0x02010103,
					OID_802_5_CURRENT_GROUP          = 0x02010104,
					OID_802_5_LAST_OPEN_STATUS       = 0x02010105,
					OID_802_5_CURRENT_RING_STATUS    = 0x02010106,
					OID_802_5_CURRENT_RING_STATE     = 0x02010107,
					OID_802_5_LINE_ERRORS            = 0x02020101,
					OID_802_5_LOST_FRAMES            = 0x02020102,
					OID_802_5_BURST_ERRORS           = 0x02020201,
					OID_802_5_AC_ERRORS              = 0x02020202,
					OID_802_5_ABORT_DELIMETERS       = 0x02020203,
					OID_802_5_FRAME_COPIED_ERRORS    = 0x02020204,
					OID_802_5_FREQUENCY_ERRORS       = 0x02020205,
					OID_802_5_TOKEN_ERRORS           = 0x02020206,
					OID_802_5_INTERNAL_ERRORS        = 0x02020207
				}
			}
		}
	}
}
