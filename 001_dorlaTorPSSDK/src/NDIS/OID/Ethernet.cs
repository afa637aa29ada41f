/*
 * Lists NDIS 802.3 object identifiers as unsigned values. Callers use them to name Ethernet
 * queries and sets, such as the permanent and current MAC address, the multicast list and the
 * transmit and receive error counters.
 */
namespace dorlaTor.PSSDK.NDIS.OID
{
	#region Operation identifiers
	public enum Ethernet:uint
	{
		OID_802_3_PERMANENT_ADDRESS      = 0x01010101,
		OID_802_3_CURRENT_ADDRESS        = 0x01010102,
		OID_802_3_MULTICAST_LIST         = 0x01010103,
		OID_802_3_MAXIMUM_LIST_SIZE      = 0x01010104,
		OID_802_3_MAC_OPTIONS            = 0x01010105,
		/// <summary>
		/// This is not an OID. It is a bit flag for the value read through OID_802_3_MAC_OPTIONS,
		/// kept in the same enum.
		/// </summary>
		NDIS_802_3_MAC_OPTION_PRIORITY   = 0x00000001,

		OID_802_3_RCV_ERROR_ALIGNMENT    = 0x01020101,
		OID_802_3_XMIT_ONE_COLLISION     = 0x01020102,
		OID_802_3_XMIT_MORE_COLLISIONS   = 0x01020103, 
		OID_802_3_XMIT_DEFERRED          = 0x01020201,
		OID_802_3_XMIT_MAX_COLLISIONS    = 0x01020202,
		OID_802_3_RCV_OVERRUN            = 0x01020203,
		OID_802_3_XMIT_UNDERRUN          = 0x01020204,
		OID_802_3_XMIT_HEARTBEAT_FAILURE = 0x01020205,
		OID_802_3_XMIT_TIMES_CRS_LOST    = 0x01020206,
		OID_802_3_XMIT_LATE_COLLISIONS   = 0x01020207,

		OID_802_3_ADD_MULTICAST_ADDRESS  = 0x01010208,
		OID_802_3_DELETE_MULTICAST_ADDRESS = 0x01010209
	}

	#endregion
}
