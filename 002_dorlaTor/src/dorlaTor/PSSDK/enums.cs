using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using NDIS_STATUS = dorlaTor.PSSDK.NDIS.NDIS_STATUS;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Numeric values run 0..5 in order, with atUnknown placed at -1 so it stays outside that
	/// range. Code that treats the value as an index must therefore reject negatives first.
	/// </summary>
	public enum HNNetAdapterType
	{
	 	atEthernet = 0,
	 	atTokenRing = 1,
	 	atFDDI = 2,
	 	atWAN = 3,
	 	atLBTcp = 4,
	 	atLBUdp = 5,
		/// <summary>
		/// Negative sentinel. It still fits the default int underlying type, so no explicit base
		/// type is needed.
		/// </summary>
		atUnknown = -1
	} // HNNetAdapterType
	
	/// <summary>
	/// Each member is a distinct single bit (1, 2, 4, 8, 0x10, 0x20), so values can be OR-ed
	/// together. The enum has no [Flags] attribute, so ToString on a combined value prints a number
	/// instead of the member names.
	/// </summary>
	public enum HNNetAdapterStateChange
	{
	 	/// <summary>
	 	/// The bit values themselves matter, not the declaration order. Any new member needs the
	 	/// next unused power of two, here 0x40.
	 	/// </summary>
	 	scConnect = 0x00000001,
	 	scDisconnect = 0x00000002,
	 	scInterfaceBind = 0x00000004,
	 	scInterfaceUnbind = 0x00000008,
	 	scSystemPowerOn = 0x00000010,
	 	scSystemPowerOff = 0x00000020
	} // HNNetAdapterStateChange
	
	/// <summary>
	/// Values 0..4 are NDIS counters and 5..8 are BPF counters. The value passed in
	/// OnStatisticsEventHandler selects which counter the ref Int64 refers to.
	/// </summary>
	public enum HNStatisticsType
	{
	 	stNdisTranWithoutErr = 0,
	 	stNdisRecvWithoutErr = 1,
	 	stNdisTranWithErr = 2,
	 	stNdisRecvWithErr = 3,
	 	stNdisMissed = 4,
	 	stBpfReceive = 5,
	 	stBpfAccept = 6,
	 	stBpfReject = 7,
	 	stBpfProcess = 8
	} // HNStatisticsType
	
	/// <summary>
	/// Codes are grouped by hundreds: 0..27 general, 100.. filter machine, 200.. BPF assembler,
	/// 300.. file adapter. The underlying type is uint, so every value must stay non-negative.
	/// </summary>
	public enum PSSDKRES : uint
	{
		HNERR_OK = 0,
		HNERR_WRONG_OS = 1,
		HNERR_CONFIG_NOT_DEFINED = 2,
		HNERR_REG_OPEN_ERROR = 3,
		HNERR_ADDR_ERR = 4,
		HNERR_SIZE_ERR = 5,
		HNERR_COUNT_ERR = 6,
		HNERR_DRIVER_NOT_LOADED = 7,
		HNERR_CONTROL_NOT_OPENED = 8,
		HNERR_ADAPTER_NOT_OPENED = 9,
		HNERR_ADAPTER_ALREADY_OPENED = 10,
		HNERR_ADAPTER_OPEN_ERR = 11,
		HNERR_ADAPTER_REQ_ERR = 12,
		HNERR_ADAPTER_LIST_ERR = 13,
		HNERR_ADAPTER_STATE_ERR = 14,
		HNERR_ADAPTER_THREAD_ERR = 15,
		HNERR_ADAPTER_THREAD_COUNT = 16,
		HNERR_MEM_ALLOC_ERROR = 17,
		HNERR_INVALID_HANDLE = 18,
		HNERR_MEM_FREE_ERROR = 19,
		HNERR_CREATE_SYNCOBJ_ERR = 20,
		HNERR_THREAD_ERR = 21,
		HNERR_INCOMPATIBLE_VER = 22,
		HNERR_INSTALL_DRIVER = 23,
		HNERR_UNINSTALL_DRIVER = 24,
		HNERR_DRIVER_WAS_INSTALLATED = 25,
		HNERR_UNLOAD_DRIVER = 26,
		HNERR_TOO_BIG_PACKETS_POOL = 27,
		/// <summary>
		/// HNERR_FLT_ERR and HNERR_FLT_BAD_LEN share the value 100. A switch cannot have a case for
		/// each, and Enum.ToString returns only one of the two names. Equality tests against either
		/// name match both.
		/// </summary>
		HNERR_FLT_ERR = 100,
		HNERR_FLT_BAD_LEN = 100,
		HNERR_NO_RET = 101,
		HNERR_WORK_MEM = 102,
		HNERR_JMP_TO_LONG = 103,
		HNERR_WRONG_INSTRUCTION = 104,
		HNERR_WRONG_PARAMETER = 105,
		HNERR_NO_PROGRAMM = 106,
		HNERR_LOAD_FILE_ERROR = 107,
		HNERR_SAVE_FILE_ERROR = 108,
		HNERR_BUFFER_TOO_SMALL = 109,
		HNERR_BUFFER_ERROR = 110,
		HNERR_DIVIDE_BY_ZERO = 111,
		HNERR_DASM_MODE_ERROR = 112,
		/// <summary>
		/// HNERR_BPF_ERR and HNERR_BPF_ERROR are both 200, so the group base and the first BPF code
		/// cannot be told apart at run time.
		/// </summary>
		HNERR_BPF_ERR = 200,
		HNERR_BPF_ERROR = 200,
		HNERR_BPF_BAD_SYMBOL = 201,
		HNERR_BPF_UNTERM_COMMENT = 202,
		HNERR_BPF_UNTERM_STRING = 203,
		HNERR_BPF_CANT_OPEN_FILE = 204,
		HNERR_BPF_DUP_LABEL = 205,
		HNERR_BPF_CONST_REDEFINE = 206,
		HNERR_BPF_DEVIDE_BY_ZERO = 207,
		HNERR_BPF_BAD_MEM = 208,
		HNERR_BPF_BAD_CMD_FMT = 209,
		HNERR_BPF_BAD_ID_LEN = 210,
		HNERR_BPF_BAD_REG = 211,
		HNERR_BPF_BAD_SIZE = 212,
		HNERR_BPF_UNK_LABEL = 213,
		HNERR_BPF_BACK_LABEL = 214,
		HNERR_BPF_LONG_LABEL = 215,
		HNERR_BPF_STR_TOO_LONG = 216,
		HNERR_BPF_UNKNOWN_ID = 217,
		HNERR_BPF_COMPILE_ERR = 218,
		HNERR_BPF_BAD_FILE_SIZE = 219,
		HNERR_BPF_BAD_STRING = 220,
		HNERR_BPF_SYNTAX_ERR = 221,
		HNERR_BPF_JITCOMPILE_ERR = 222,
		/// <summary>
		/// HNERR_OPEN_FILE and HNERR_FILEADAPTER_ERR are both 300. The same aliasing rules apply as
		/// for 100 and 200.
		/// </summary>
		HNERR_OPEN_FILE = 300,
		HNERR_FILEADAPTER_ERR = 300,
		HNERR_READ_FILE = 301,
		HNERR_WRITE_FILE = 302,
		HNERR_BAD_FILE_FORMAT = 303,
		HNERR_FORMAT_VER = 304,
		HNERR_BAD_MEDIUM_TYPE = 305,
		HNERR_BAD_PACKET_LEN = 306,
		HNERR_EOF = 307,
		HNERR_UNKNOWN_FILE_FORMAT = 308,
		HNERR_INCOMPATIBLE_MODE = 309,
		HNERR_FILE_SIZE_LIMIT = 310,
		/// <summary>
		/// This is the highest value. New codes in the 300 group must continue from 312 so they do
		/// not collide with existing members.
		/// </summary>
		HNERR_NO_HANDLER = 311
		
	} // PSSDKRES
	
	namespace NDIS
	{
		/// <summary>
		/// The NDIS_REQUEST_TYPE enumeration type defines the types of requests that NDIS miniports can handle.
		/// </summary>
		public enum NDIS_REQUEST_TYPE
		{
			/// <summary>
			/// The miniport driver receives this request when a higher-level driver requires information about the driver.
			/// This request is made by calling the NdisRequest function. Or, the miniport driver can receive this request from NDIS
			/// when NDIS in turn is servicing an NDIS_OID_INFORMATION_GET request from an NDIS driver, such as the Microsoft LAN Manager workstation, or a TDI-style driver.
			/// </summary>
			NdisRequestQueryInformation = 0x0,
			/// <summary>
			/// The miniport driver receives a request of this type when a higher-level driver wants to change the value of some object maintained by the miniport driver.
			/// This request is made by calling the NdisRequest function. Or, the miniport driver can receive this request from NDIS when NDIS in turn is servicing an
			/// NDIS_OID_INFORMATION_SET from an NDIS driver, such as the LAN Manager workstation, or a TDI-like driver.
			/// </summary>
			NdisRequestSetInformation = 0x1,
			/// <summary>
			/// Values 0..0xB are consecutive. A value read from native code is cast directly, so
			/// the numbering has to stay exactly as declared.
			/// </summary>
			NdisRequestQueryStatistics = 0x2,
			/// <summary>
			/// The miniport driver receives this request from NDIS in turn servicing the OpenAdapter request a higher level driver has just posted.
			/// Its sole purpose is to allow underlying hardware adapter driver the opportunity to allocate any memory it needs to send or receive data over the net.
			/// </summary>
			NdisRequestOpen = 0x3,
			/// <summary>
			/// Last NDIS request the miniport driver will receive. The miniport driver releases any resources relevant to the specified miniport driver before this request is made.
			/// </summary>
			NdisRequestClose = 0x4,
			/// <summary>
			/// These entries have no summary. Their numeric value is the only contract with the
			/// request callback, which receives this type as RequestType.
			/// </summary>
			NdisRequestSend = 0x5,
			NdisRequestTransferData = 0x6,
			NdisRequestReset = 0x7,
			NdisRequestGeneric1 = 0x8,
			NdisRequestGeneric2 = 0x9,
			NdisRequestGeneric3 = 0xA,
			NdisRequestGeneric4 = 0xB
		} // NDIS_REQUEST_TYPE

		/// <summary>
		/// NDIS status codes.
		/// </summary>
        public enum NDIS_STATUS : uint
		{
			/// <summary>
			/// The miniport driver was unable to allocate a fully shared memory resource that was requested.
			/// </summary>
			NDIS_STATUS_RESOURCES			= 0xC000009A,
			/// <summary>
			/// An unclassifiable error occurred.
			/// </summary>
			NDIS_STATUS_FAILURE				= 0xC0000001,	// ((NDIS_STATUS)0xC0000001L)
			/// <summary>
			/// 	The attempt to close the binding failed because the binding was not closed.
			/// </summary>
			NDIS_STATUS_CLOSING				= 0xC0010002,
			/// <summary>
			/// 	The miniport driver has requested that the protocol driver or intermediate driver be unloaded.
			/// </summary>
			NDIS_STATUS_BAD_VERSION			= 0xC0010004,
			/// <summary>
			/// 	The NDIS data for the specified miniport driver is corrupt.
			/// </summary>
			NDIS_STATUS_BAD_CHARACTERISTICS = 0xC0010005,
			/// <summary>
			/// 	The miniport driver corresponding to a call to NdisOpenAdapter has not called NdisRegisterAdapter.
			/// </summary>
			NDIS_STATUS_ADAPTER_NOT_FOUND	= 0xC0010006,
			/// <summary>
			/// 	The attempt to open a miniport driver failed because the miniport driver does not exist.
			/// </summary>
			NDIS_STATUS_OPEN_FAILED			= 0xC0010007,
			/// <summary>
			/// 	Contact the adapter's manufacturer.
			/// </summary>
			NDIS_STATUS_DEVICE_FAILED		= 0xC0010008,
			/// <summary>
			/// 	The multicast list on the adapter is already full.
			/// </summary>
			NDIS_STATUS_MULTICAST_FULL		= 0xC0010009,
			/// <summary>
			/// 	The specified multicast address already exists.
			/// </summary>
			NDIS_STATUS_MULTICAST_EXISTS	= 0xC001000A,
			/// <summary>
			/// 	The specified multicast address was not found.
			/// </summary>
			NDIS_STATUS_MULTICAST_NOT_FOUND = 0xC001000B,

			
			/// <summary>
			/// The top nibble encodes NTSTATUS-style severity: 0xC is error, 0x8 warning, 0x4
			/// informational, 0x0 success. For example, 0xC001000C &gt;&gt; 30 gives 3, which is
			/// error.
			/// </summary>
			NDIS_STATUS_REQUEST_ABORTED		= 0xC001000C,
			NDIS_STATUS_RESET_IN_PROGRESS	= 0xC001000D,
			NDIS_STATUS_CLOSING_INDICATING	= 0xC001000E,
			/// <summary>
			/// This value sits in the 0xC00000xx range rather than 0xC001xxxx, like
			/// NDIS_STATUS_RESOURCES and NDIS_STATUS_FAILURE. Sorting by value therefore does not
			/// group all error codes together.
			/// </summary>
			NDIS_STATUS_NOT_SUPPORTED		= 0xC00000BB,
			NDIS_STATUS_INVALID_PACKET		= 0xC001000F,
			NDIS_STATUS_OPEN_LIST_FULL		= 0xC0010010,
			NDIS_STATUS_ADAPTER_NOT_READY	= 0xC0010011,
			NDIS_STATUS_ADAPTER_NOT_OPEN	= 0xC0010012,
			NDIS_STATUS_NOT_INDICATING		= 0xC0010013,
			NDIS_STATUS_INVALID_LENGTH		= 0xC0010014,
			NDIS_STATUS_INVALID_DATA		= 0xC0010015,
			NDIS_STATUS_BUFFER_TOO_SHORT	= 0xC0010016,
			NDIS_STATUS_INVALID_OID			= 0xC0010017,
			NDIS_STATUS_ADAPTER_REMOVED		= 0xC0010018,
			NDIS_STATUS_UNSUPPORTED_MEDIA	= 0xC0010019,
			NDIS_STATUS_GROUP_ADDRESS_IN_USE = 0xC001001A,
			NDIS_STATUS_FILE_NOT_FOUND		= 0xC001001B,
			NDIS_STATUS_ERROR_READING_FILE	= 0xC001001C,
			NDIS_STATUS_ALREADY_MAPPED		= 0xC001001D,
			NDIS_STATUS_RESOURCE_CONFLICT	= 0xC001001E,
			NDIS_STATUS_NO_CABLE			= 0xC001001F,
			NDIS_STATUS_INVALID_SAP			= 0xC0010020,
			NDIS_STATUS_SAP_IN_USE			= 0xC0010021,
			NDIS_STATUS_INVALID_ADDRESS		= 0xC0010022,
			NDIS_STATUS_VC_NOT_ACTIVATED	= 0xC0010023,
			NDIS_STATUS_DEST_OUT_OF_ORDER	= 0xC0010024,
			NDIS_STATUS_VC_NOT_AVAILABLE	= 0xC0010025,
			NDIS_STATUS_CELLRATE_NOT_AVAILABLE = 0xC0010026,
			NDIS_STATUS_INCOMPATABLE_QOS	= 0xC0010027,
			NDIS_STATUS_AAL_PARAMS_UNSUPPORTED = 0xC0010028,
			NDIS_STATUS_NO_ROUTE_TO_DESTINATION = 0xC0010029,
			/// <summary>
			/// 0x80000005 has a top nibble of 8, which is warning severity. A test such as (status
			/// &amp; 0xC0000000) == 0xC0000000 does not treat it as an error.
			/// </summary>
			NDIS_STATUS_BUFFER_OVERFLOW		= 0x80000005,
			NDIS_STATUS_NOT_RESETTABLE		= 0x80010001,
			NDIS_STATUS_SOFT_ERRORS			= 0x80010003,
			NDIS_STATUS_HARD_ERRORS			= 0x80010004,
			/// <summary>
			/// Codes from here to NDIS_STATUS_WAN_CO_LINKPARAMS have a top nibble of 4, which is
			/// informational. They are status indications, not failures.
			/// </summary>
			NDIS_STATUS_ONLINE				= 0x40010003,
			NDIS_STATUS_RESET_START			= 0x40010004,
			NDIS_STATUS_RESET_END			= 0x40010005,
			NDIS_STATUS_RING_STATUS			= 0x40010006,
			NDIS_STATUS_CLOSED				= 0x40010007,
			NDIS_STATUS_WAN_LINE_UP			= 0x40010008,
			NDIS_STATUS_WAN_LINE_DOWN		= 0x40010009,
			NDIS_STATUS_WAN_FRAGMENT		= 0x4001000A,
			NDIS_STATUS_MEDIA_CONNECT		= 0x4001000B,
			NDIS_STATUS_MEDIA_DISCONNECT	= 0x4001000C,
			NDIS_STATUS_HARDWARE_LINE_UP	= 0x4001000D,
			NDIS_STATUS_HARDWARE_LINE_DOWN	= 0x4001000E,
			NDIS_STATUS_INTERFACE_UP		= 0x4001000F,
			NDIS_STATUS_INTERFACE_DOWN		= 0x40010010,
			NDIS_STATUS_MEDIA_BUSY			= 0x40010011,
			NDIS_STATUS_MEDIA_SPECIFIC_INDICATION = 0x40010012,
			NDIS_STATUS_LINK_SPEED_CHANGE	= 0x40010013,
			NDIS_STATUS_WAN_GET_STATS		= 0x40010014,
			NDIS_STATUS_WAN_CO_FRAGMENT		= 0x40010015,
			NDIS_STATUS_WAN_CO_LINKPARAMS	= 0x40010016,
			/// <summary>
			/// The request returned and the NDIS driver does not have data to return. This is not an error, simply an indication.
			/// </summary>
			NDIS_STATUS_NOT_RECOGNIZED		= 0x00010001,
			/// <summary>
			/// The request was not copied by the receiver, which is expected when a packet is filtered because it was originated by the underlying adapter.
			/// </summary>
			NDIS_STATUS_NOT_COPIED			= 0x00010002,
			/// <summary>
			/// This indicates that a transport driver is rejecting a received request, which is expected when a packet is destined for some other transport.
			/// </summary>
			NDIS_STATUS_NOT_ACCEPTED		= 0x00010003,
			/// <summary>
			/// This indicates the adapter has informed NDIS that a call that was pending has become active.
			/// </summary>
			NDIS_STATUS_CALL_ACTIVE			= 0x00010007,
			/// <summary>
			/// The operation is complete, and the final status will be returned by means of a call to the NdisXRequestComplete function.
			/// </summary>
			NDIS_STATUS_PENDING				= 0x00000103,
			/// <summary>
			/// 	The operation was successful.
			/// </summary>
			NDIS_STATUS_SUCCESS				= 0
			
		} // NDIS_STATUS
	} // NDIS
	
	namespace NDIS.OID
	{
		/// <summary>
		/// The OIDs for media-specific attributes that are contained in the Optional section.
		/// </summary>
		public enum Optional : uint
		{
			/// <summary>
			/// These values must match the OIDs the driver understands, because they are passed
			/// through as raw uint Oid.
			/// </summary>
			OID_GEN_VENDOR_DRIVER_VERSION = 0x00010116,
			OID_GEN_SUPPORTED_GUIDS = 0x00010117,
			OID_GEN_NETWORK_LAYER_ADDRESSES = 0x00010118,
			OID_GEN_TRANSPORT_HEADER_OFFSET = 0x00010119,
			OID_GEN_MEDIA_CAPABILITIES = 0x00010201,
			OID_GEN_PHYSICAL_MEDIUM = 0x00010202
		} // OID.Optional
	
		/// <summary>
		/// The quality of service OIDs.
		/// </summary>
		public enum QOS : uint 
		{
			/// <summary>
			/// Declaration order does not follow numeric order: LATENCY is 0x04 but is listed after
			/// 0x05, and ENABLE_AVG_STATS 0x12 is listed after 0x13. Never rely on member ordinal
			/// or list position.
			/// </summary>
			OID_QOS_TC_SUPPORTED = 0xFB010100,
			OID_QOS_REMAINING_BANDWIDTH = 0xFB010101,
			OID_QOS_ISSLOW_FLOW = 0xFB010102,
			OID_QOS_BESTEFFORT_BANDWIDTH = 0xFB010103,
			OID_QOS_FLOW_IP_CONFORMING = 0xFB010105,
			OID_QOS_LATENCY = 0xFB010104,
			OID_QOS_FLOW_COUNT = 0xFB010106,
			OID_QOS_NON_BESTEFFORT_LIMIT = 0xFB010107,
			OID_QOS_SCHEDULING_PROFILES_SUPPORTED = 0xFB010108,
			OID_QOS_CURRENT_SCHEDULING_PROFILE = 0xFB010109,
			OID_QOS_TIMER_RESOLUTION = 0xFB01010A,
			OID_QOS_STATISTICS_BUFFER = 0xFB01010B,
			OID_QOS_HIERARCHY_CLASS = 0xFB01010C,
			OID_QOS_FLOW_MODE = 0xFB01010D,
			OID_QOS_ISSLOW_FRAGMENT_SIZE = 0xFB01010E,
			OID_QOS_FLOW_IP_NONCONFORMING = 0xFB01010F,
			OID_QOS_FLOW_8021P_CONFORMING = 0xFB010110,
			OID_QOS_FLOW_8021P_NONCONFORMING = 0xFB010111,
			OID_QOS_ENABLE_WINDOW_ADJUSTMENT = 0xFB010113,
			OID_QOS_ENABLE_AVG_STATS = 0xFB010112
		} // OID.QOS
		
		/// <summary>
		/// OIDs for local Ethernet devices
		/// </summary>
		public enum Ethernet : uint
		{
			/// <summary>
			/// Values starting with 0x0101 are general Ethernet OIDs, and those starting with
			/// 0x0102 are the error counters.
			/// </summary>
			OID_802_3_PERMANENT_ADDRESS = 0x01010101,
			OID_802_3_CURRENT_ADDRESS = 0x01010102,
			OID_802_3_MULTICAST_LIST = 0x01010103,
			OID_802_3_MAXIMUM_LIST_SIZE = 0x01010104,
			OID_802_3_MAC_OPTIONS = 0x01010105,
			/// <summary>
			/// This value is 1 and does not follow the 0x0101xxxx pattern of its neighbours.
			/// Validation keyed on that prefix would reject it.
			/// </summary>
			NDIS_802_3_MAC_OPTION_PRIORITY = 0x00000001,
			OID_802_3_RCV_ERROR_ALIGNMENT = 0x01020101,
			OID_802_3_XMIT_ONE_COLLISION = 0x01020102,
			OID_802_3_XMIT_MORE_COLLISIONS = 0x01020103,
			OID_802_3_XMIT_DEFERRED = 0x01020201,
			OID_802_3_XMIT_MAX_COLLISIONS = 0x01020202,
			OID_802_3_RCV_OVERRUN = 0x01020203,
			OID_802_3_XMIT_UNDERRUN = 0x01020204,
			OID_802_3_XMIT_HEARTBEAT_FAILURE = 0x01020205,
			OID_802_3_XMIT_TIMES_CRS_LOST = 0x01020206,
			OID_802_3_XMIT_LATE_COLLISIONS = 0x01020207,
			OID_802_3_ADD_MULTICAST_ADDRESS = 0x01010208,
			OID_802_3_DELETE_MULTICAST_ADDRESS = 0x01010209
		} // OID.Ethernet
		
		/// <summary>
		/// OIDs for local network FDDI devices
		/// </summary>
		public enum FDDI : uint
		{
			/// <summary>
			/// The top bytes group the members: 0x0301 addresses, 0x0302 status and counters,
			/// 0x0303 SMT/MAC/PATH/PORT/IF attributes.
			/// </summary>
			OID_FDDI_LONG_PERMANENT_ADDR = 0x03010101,
			OID_FDDI_LONG_CURRENT_ADDR = 0x03010102,
			OID_FDDI_LONG_MULTICAST_LIST = 0x03010103,
			OID_FDDI_LONG_MAX_LIST_SIZE = 0x03010104,
			OID_FDDI_SHORT_PERMANENT_ADDR = 0x03010105,
			OID_FDDI_SHORT_CURRENT_ADDR = 0x03010106,
			OID_FDDI_SHORT_MULTICAST_LIST = 0x03010107,
			OID_FDDI_SHORT_MAX_LIST_SIZE = 0x03010108,
			OID_FDDI_ATTACHMENT_TYPE = 0x03020101,
			OID_FDDI_UPSTREAM_NODE_LONG = 0x03020102,
			OID_FDDI_DOWNSTREAM_NODE_LONG = 0x03020103,
			OID_FDDI_FRAME_ERRORS = 0x03020104,
			OID_FDDI_FRAMES_LOST = 0x03020105,
			OID_FDDI_RING_MGT_STATE = 0x03020106,
			OID_FDDI_LCT_FAILURES = 0x03020107,
			OID_FDDI_LEM_REJECTS = 0x03020108,
			OID_FDDI_LCONNECTION_STATE = 0x03020109,
			OID_FDDI_SMT_STATION_ID = 0x03030201,
			OID_FDDI_SMT_OP_VERSION_ID = 0x03030202,
			OID_FDDI_SMT_HI_VERSION_ID = 0x03030203,
			OID_FDDI_SMT_LO_VERSION_ID = 0x03030204,
			OID_FDDI_SMT_MANUFACTURER_DATA = 0x03030205,
			OID_FDDI_SMT_USER_DATA = 0x03030206,
			OID_FDDI_SMT_MIB_VERSION_ID = 0x03030207,
			OID_FDDI_SMT_MAC_CT = 0x03030208,
			OID_FDDI_SMT_NON_MASTER_CT = 0x03030209,
			OID_FDDI_SMT_MASTER_CT = 0x0303020A,
			OID_FDDI_SMT_AVAILABLE_PATHS = 0x0303020B,
			OID_FDDI_SMT_CONFIG_CAPABILITIES = 0x0303020C,
			OID_FDDI_SMT_CONFIG_POLICY = 0x0303020D,
			OID_FDDI_SMT_CONNECTION_POLICY = 0x0303020E,
			OID_FDDI_SMT_T_NOTIFY = 0x0303020F,
			OID_FDDI_SMT_STAT_RPT_POLICY = 0x03030210,
			OID_FDDI_SMT_TRACE_MAX_EXPIRATION = 0x03030211,
			OID_FDDI_SMT_PORT_INDEXES = 0x03030212,
			OID_FDDI_SMT_MAC_INDEXES = 0x03030213,
			OID_FDDI_SMT_BYPASS_PRESENT = 0x03030214,
			OID_FDDI_SMT_ECM_STATE = 0x03030215,
			OID_FDDI_SMT_CF_STATE = 0x03030216,
			OID_FDDI_SMT_HOLD_STATE = 0x03030217,
			OID_FDDI_SMT_REMOTE_DISCONNECT_FLAG = 0x03030218,
			OID_FDDI_SMT_STATION_STATUS = 0x03030219,
			OID_FDDI_SMT_PEER_WRAP_FLAG = 0x0303021A,
			OID_FDDI_SMT_MSG_TIME_STAMP = 0x0303021B,
			OID_FDDI_SMT_TRANSITION_TIME_STAMP = 0x0303021C,
			OID_FDDI_SMT_SET_COUNT = 0x0303021D,
			OID_FDDI_SMT_LAST_SET_STATION_ID = 0x0303021E,
			OID_FDDI_MAC_FRAME_STATUS_FUNCTIONS = 0x0303021F,
			OID_FDDI_MAC_BRIDGE_FUNCTIONS = 0x03030220,
			OID_FDDI_MAC_T_MAX_CAPABILITY = 0x03030221,
			OID_FDDI_MAC_TVX_CAPABILITY = 0x03030222,
			OID_FDDI_MAC_AVAILABLE_PATHS = 0x03030223,
			OID_FDDI_MAC_CURRENT_PATH = 0x03030224,
			OID_FDDI_MAC_UPSTREAM_NBR = 0x03030225,
			OID_FDDI_MAC_DOWNSTREAM_NBR = 0x03030226,
			OID_FDDI_MAC_OLD_UPSTREAM_NBR = 0x03030227,
			OID_FDDI_MAC_OLD_DOWNSTREAM_NBR = 0x03030228,
			OID_FDDI_MAC_DUP_ADDRESS_TEST = 0x03030229,
			OID_FDDI_MAC_REQUESTED_PATHS = 0x0303022A,
			OID_FDDI_MAC_DOWNSTREAM_PORT_TYPE = 0x0303022B,
			OID_FDDI_MAC_INDEX = 0x0303022C,
			OID_FDDI_MAC_SMT_ADDRESS = 0x0303022D,
			OID_FDDI_MAC_LONG_GRP_ADDRESS = 0x0303022E,
			OID_FDDI_MAC_SHORT_GRP_ADDRESS = 0x0303022F,
			OID_FDDI_MAC_T_REQ = 0x03030230,
			OID_FDDI_MAC_T_NEG = 0x03030231,
			OID_FDDI_MAC_T_MAX = 0x03030232,
			OID_FDDI_MAC_TVX_VALUE = 0x03030233,
			OID_FDDI_MAC_T_PRI0 = 0x03030234,
			OID_FDDI_MAC_T_PRI1 = 0x03030235,
			OID_FDDI_MAC_T_PRI2 = 0x03030236,
			OID_FDDI_MAC_T_PRI3 = 0x03030237,
			OID_FDDI_MAC_T_PRI4 = 0x03030238,
			OID_FDDI_MAC_T_PRI5 = 0x03030239,
			OID_FDDI_MAC_T_PRI6 = 0x0303023A,
			OID_FDDI_MAC_FRAME_CT = 0x0303023B,
			OID_FDDI_MAC_COPIED_CT = 0x0303023C,
			OID_FDDI_MAC_TRANSMIT_CT = 0x0303023D,
			OID_FDDI_MAC_TOKEN_CT = 0x0303023E,
			OID_FDDI_MAC_ERROR_CT = 0x0303023F,
			OID_FDDI_MAC_LOST_CT = 0x03030240,
			OID_FDDI_MAC_TVX_EXPIRED_CT = 0x03030241,
			OID_FDDI_MAC_NOT_COPIED_CT = 0x03030242,
			OID_FDDI_MAC_LATE_CT = 0x03030243,
			OID_FDDI_MAC_RING_OP_CT = 0x03030244,
			OID_FDDI_MAC_FRAME_ERROR_THRESHOLD = 0x03030245,
			OID_FDDI_MAC_FRAME_ERROR_RATIO = 0x03030246,
			OID_FDDI_MAC_NOT_COPIED_THRESHOLD = 0x03030247,
			OID_FDDI_MAC_NOT_COPIED_RATIO = 0x03030248,
			OID_FDDI_MAC_RMT_STATE = 0x03030249,
			OID_FDDI_MAC_DA_FLAG = 0x0303024A,
			OID_FDDI_MAC_UNDA_FLAG = 0x0303024B,
			OID_FDDI_MAC_FRAME_ERROR_FLAG = 0x0303024C,
			OID_FDDI_MAC_NOT_COPIED_FLAG = 0x0303024D,
			OID_FDDI_MAC_MA_UNITDATA_AVAILABLE = 0x0303024E,
			OID_FDDI_MAC_HARDWARE_PRESENT = 0x0303024F,
			OID_FDDI_MAC_MA_UNITDATA_ENABLE = 0x03030250,
			OID_FDDI_PATH_INDEX = 0x03030251,
			OID_FDDI_PATH_RING_LATENCY = 0x03030252,
			OID_FDDI_PATH_TRACE_STATUS = 0x03030253,
			OID_FDDI_PATH_SBA_PAYLOAD = 0x03030254,
			OID_FDDI_PATH_SBA_OVERHEAD = 0x03030255,
			OID_FDDI_PATH_CONFIGURATION = 0x03030256,
			OID_FDDI_PATH_T_R_MODE = 0x03030257,
			OID_FDDI_PATH_SBA_AVAILABLE = 0x03030258,
			OID_FDDI_PATH_TVX_LOWER_BOUND = 0x03030259,
			OID_FDDI_PATH_T_MAX_LOWER_BOUND = 0x0303025A,
			OID_FDDI_PATH_MAX_T_REQ = 0x0303025B,
			/// <summary>
			/// PORT_INDEX is 0x267 but is declared before 0x25C, so the list is not sorted by value
			/// here.
			/// </summary>
			OID_FDDI_PORT_INDEX = 0x03030267,
			OID_FDDI_PORT_MY_TYPE = 0x0303025C,
			OID_FDDI_PORT_NEIGHBOR_TYPE = 0x0303025D,
			OID_FDDI_PORT_CONNECTION_POLICIES = 0x0303025E,
			OID_FDDI_PORT_MAC_INDICATED = 0x0303025F,
			OID_FDDI_PORT_CURRENT_PATH = 0x03030260,
			OID_FDDI_PORT_REQUESTED_PATHS = 0x03030261,
			OID_FDDI_PORT_MAC_PLACEMENT = 0x03030262,
			OID_FDDI_PORT_AVAILABLE_PATHS = 0x03030263,
			OID_FDDI_PORT_MAC_LOOP_TIME = 0x03030264,
			OID_FDDI_PORT_PMD_CLASS = 0x03030265,
			OID_FDDI_PORT_CONNECTION_CAPABILITIES = 0x03030266,
			OID_FDDI_PORT_LCT_FAIL_CT = 0x0303026C,
			OID_FDDI_PORT_RER_ESTIMATE = 0x0303026D,
			/// <summary>
			/// OID_FDDI_PORT_RER_EST_CUTOFF and OID_FDDI_PORT_LER_CUTOFF are both 0x03030270. The
			/// enum cannot tell them apart when a value is converted back to a name.
			/// </summary>
			OID_FDDI_PORT_RER_EST_CUTOFF = 0x03030270,
			/// <summary>
			/// RER_ALARM and LER_ALARM share 0x03030271. In the same way, RER_ESTIMATE and
			/// LER_ESTIMATE share 0x0303026D.
			/// </summary>
			OID_FDDI_PORT_RER_ALARM = 0x03030271,
			OID_FDDI_PORT_CONNNECT_STATE = 0x03030272,
			OID_FDDI_PORT_PCM_STATE = 0x03030273,
			OID_FDDI_PORT_PC_WITHHOLD = 0x03030274,
			OID_FDDI_PORT_LEM_REJECT_CT = 0x0303026E,
			OID_FDDI_PORT_LEM_CT = 0x0303026F,
			OID_FDDI_PORT_LER_CUTOFF = 0x03030270,
			OID_FDDI_PORT_LER_ALARM = 0x03030271,
			OID_FDDI_PORT_LER_ESTIMATE = 0x0303026D,
			OID_FDDI_PORT_HARDWARE_PRESENT = 0x03030276,
			OID_FDDI_PORT_LER_FLAG = 0x03030275,
			OID_FDDI_PORT_BS_FLAG = 0x03030269,
			OID_FDDI_PORT_PC_LS = 0x0303026A,
			OID_FDDI_PORT_EB_ERROR_CT = 0x0303026B,
			OID_FDDI_PORT_MAINT_LS = 0x03030268,
			OID_FDDI_PORT_ACTION = 0x03030278,
			OID_FDDI_SMT_STATION_ACTION = 0x03030277,
			OID_FDDI_IF_DESCR = 0x03030279,
			OID_FDDI_IF_TYPE = 0x0303027A,
			OID_FDDI_IF_MTU = 0x0303027B,
			OID_FDDI_IF_SPEED = 0x0303027C,
			OID_FDDI_IF_PHYS_ADDRESS = 0x0303027D,
			OID_FDDI_IF_ADMIN_STATUS = 0x0303027E,
			OID_FDDI_IF_OPER_STATUS = 0x0303027F,
			OID_FDDI_IF_LAST_CHANGE = 0x03030280,
			OID_FDDI_IF_IN_OCTETS = 0x03030281,
			OID_FDDI_IF_IN_UCAST_PKTS = 0x03030282,
			OID_FDDI_IF_IN_NUCAST_PKTS = 0x03030283,
			OID_FDDI_IF_IN_DISCARDS = 0x03030284,
			OID_FDDI_IF_IN_ERRORS = 0x03030285,
			OID_FDDI_IF_IN_UNKNOWN_PROTOS = 0x03030286,
			OID_FDDI_IF_OUT_OCTETS = 0x03030287,
			OID_FDDI_IF_OUT_UCAST_PKTS = 0x03030288,
			OID_FDDI_IF_OUT_NUCAST_PKTS = 0x03030289,
			OID_FDDI_IF_OUT_DISCARDS = 0x0303028A,
			OID_FDDI_IF_OUT_ERRORS = 0x0303028B,
			OID_FDDI_IF_OUT_QLEN = 0x0303028C,
			OID_FDDI_IF_SPECIFIC = 0x0303028D
		} // OID.FDDI
		
		/// <summary>
		/// Object ID's for fast forwarding--packet group
		/// </summary>
		public enum FFP : uint 
		{
			/// <summary>
			/// Values starting with 0xFC01 are FFP control OIDs, and those starting with 0xFC02 are
			/// statistics OIDs.
			/// </summary>
			OID_FFP_SUPPORT = 0xFC010210,
			OID_FFP_FLUSH = 0xFC010211,
			OID_FFP_CONTROL = 0xFC010212,
			OID_FFP_PARAMS = 0xFC010213,
			OID_FFP_DATA = 0xFC010214,
			OID_FFP_DRIVER_STATS = 0xFC020210,
			OID_FFP_ADAPTER_STATS = 0xFC020211
		} // OID.FFP
	} // NDIS.OID
	
	/// <summary>
	/// The value selects the address family of a session: 0 is IPv4 and 1 is IPv6.
	/// </summary>
	public enum HNTcpSessionType
	{
	 	stIpv4 = 0,
		stIpv6 = 1
	} // HNTcpSessionType

	/// <summary>
	/// The members form a progression: created, then established, then closed.
	/// </summary>
	public enum HNTcpState
	{
	 	tsCreated	= 0,
	 	tsEstablished = 1,
		tsClosed = 2
	} // HNTcpState
	
	/// <summary>
	/// The reason a session was closed. crManual is 4 and is the last value.
	/// </summary>
	public enum HNTcpCloseReason
	{
	 	crNormal = 0,
	 	crTimeOut = 1,
	 	crDataLost = 2,
	 	crRecvRst = 3,
		crManual = 4													
	} // HNTcpCloseReason
	
	/// <summary>
	/// The reason a packet was handed back through OnPacketReturnEventHandler. rrNormal is 0; any
	/// other value names the check that failed.
	/// </summary>
	public enum HNTcpReturnReason
	{
	 	rrNormal = 0,
	 	rrUnkType = 1,
	 	rrIncPacket = 2,
	 	rrIncIpSum = 3,
	 	rrIncTcpSum = 4,
	 	rrDataRetrans = 5,
	 	rrCloseSession = 6							
	} // HNTcpReturnReason
} // dorlaTor.PSSDK
