/*
 * Defines NDIS general statistics OIDs as two uint-backed enums, one for optional and one for
 * required identifiers. Casting a member to uint gives its numeric OID code.
 */
namespace dorlaTor.PSSDK.NDIS.OID.Statistics
{
	/// <summary>Specifies the optional statistics-related OIDs.</summary>
	public enum Optional : uint
	{
		/// <summary>
		/// Optional codes run consecutively, without gaps, from 0x00020201 through 0x00020212:
		/// eighteen values in all.
		/// </summary>
		OID_GEN_DIRECTED_BYTES_XMIT = 0x00020201,
		OID_GEN_DIRECTED_FRAMES_XMIT = 0x00020202,
		OID_GEN_MULTICAST_BYTES_XMIT = 0x00020203,
		OID_GEN_MULTICAST_FRAMES_XMIT = 0x00020204,
		OID_GEN_BROADCAST_BYTES_XMIT = 0x00020205,
		OID_GEN_BROADCAST_FRAMES_XMIT = 0x00020206,
		OID_GEN_DIRECTED_BYTES_RCV = 0x00020207,
		OID_GEN_DIRECTED_FRAMES_RCV = 0x00020208,
		OID_GEN_MULTICAST_BYTES_RCV = 0x00020209,
		OID_GEN_MULTICAST_FRAMES_RCV = 0x0002020A,
		OID_GEN_BROADCAST_BYTES_RCV = 0x0002020B,
		OID_GEN_BROADCAST_FRAMES_RCV = 0x0002020C,
		OID_GEN_RCV_CRC_ERROR = 0x0002020D,
		OID_GEN_TRANSMIT_QUEUE_LENGTH = 0x0002020E,
		OID_GEN_GET_TIME_CAPS = 0x0002020F,
		OID_GEN_GET_NETCARD_TIME = 0x00020210,

		/// <summary>The optional network adapter load OID.</summary>
		OID_GEN_NETCARD_LOAD = 0x00020211,

		OID_GEN_DEVICE_PROFILE = 0x00020212,
	}

	/// <summary>Specifies the required statistics-related OIDs.</summary>
	public enum Required : uint
	{
		/// <summary>
		/// Required codes use the 0x000201 prefix rather than 0x000202 and are numbered 0x01
		/// through 0x05, so no value appears in both enums.
		/// </summary>
		OID_GEN_XMIT_OK = 0x00020101,
		OID_GEN_RCV_OK = 0x00020102,
		OID_GEN_XMIT_ERROR = 0x00020103,
		OID_GEN_RCV_ERROR = 0x00020104,
		OID_GEN_RCV_NO_BUFFER = 0x00020105,
	}
}
