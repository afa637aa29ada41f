using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SERVICE_STATUS_HANDLE = System.IntPtr;
using NDIS_REQUEST_TYPE = dorlaTor.PSSDK.NDIS.NDIS_REQUEST_TYPE;
using NDIS_STATUS = dorlaTor.PSSDK.NDIS.NDIS_STATUS;

namespace dorlaTor.PSSDK
{	
	/// <summary>
	/// Describes callback function to which packet data departed from device will be sent.
	/// </summary>
	/// <param name="Key">Context that should be passed to HnNdisSend().</param>
	/// <param name="Count">Number of bytes sent.</param>
	public delegate void OnAsyncSendEventHandler(object sender, IntPtr Key, uint Count);
	
	/// <summary>
	/// Describes callback function to which asynchronous request's results will be sent.
	/// </summary>
	/// <param name="Key">Context that should be passed to HnNdisSend().</param>
	/// <param name="RequestType">Type of the request.</param>
	/// <param name="Oid">Ndis OID value of the request.</param>
	/// <param name="pBuffer">Buffer that containig output data or will be used to get input data.</param>
	/// <param name="BufferSize">Size of the input/output buffer, when in/out parameters BytesNeeded are equal 0.</param>
	/// <param name="BytesUsed">Number of bytes read/written to pBuffer.</param>
	/// <param name="BytesNeeded">Size of data needed to service the request, if pBuffer is too small.</param>
	/// <param name="NdisStatus">Return value of the function, for exaple HNERR_OK, NDIS_STATUS_NOT_SUPPORTED, NDIS_STATUS_RESET_IN_PROGRESS.</param>
	public delegate void OnAsyncRequestEventHandler
	(
		object sender, 
		IntPtr Key,
		NDIS_REQUEST_TYPE RequestType,
		uint Oid,
		IntPtr pBuffer,
		uint BufferSize,
		uint BytesUsed,
		uint BytesNeeded,
		NDIS_STATUS NdisStatus
	);
	
	/// <summary>
	/// Describes callback function to which packet data arrived to the device will be sent.
	/// </summary>
	/// <param name="ThParam">Value of ThParam affiliated with the packet.</param>
	/// <param name="hPacket">Packet handle.</param>
	/// <param name="pPacketData">Pointer to the packet data buffer.</param>
	/// <param name="IncPacketSize">Size of the packet data.</param>
	public delegate void OnPacketReceiveEventHandler
	(
		object sender, 
		IntPtr ThParam, 
		IntPtr hPacket, 
		IntPtr pPacketData, 
		uint IncPacketSize
	);
	
	/// <summary>
	/// Batch form of packet delivery. Count is the number of packets behind hPackets.
	/// </summary>
	public delegate void OnPacketsReceiveEventHandler
	(
		object sender, 
		IntPtr ThParam,
		IntPtr hPackets, 
		uint Count
	);

	/// <summary>
	/// ThParam is passed by ref, so the handler can replace it. The receive and end callbacks also
	/// take a ThParam.
	/// </summary>
	public delegate void OnThreadBeginEventHandler
	(
		object sender, 
		ref IntPtr ThParam
	);
	
	/// <summary>
	/// Receives ThParam by value, so changes made here do not flow back.
	/// </summary>
	public delegate void OnThreadEndEventHandler
	(
		object sender, 
		IntPtr ThParam
	);

	/// <summary>
	/// Result is a raw uint rather than PSSDKRES. Compare it against (uint)PSSDKRES values.
	/// </summary>
	public delegate void OnFileCloseEventHandler
	(
		object sender, 
		IntPtr ThParam, 
		uint Result
	);

	/// <summary>
	/// State may hold the bit values of HNNetAdapterStateChange, so test bits instead of using
	/// equality.
	/// </summary>
	public delegate void OnStateChangeEventHandler
	(
		object sender, 
		HNNetAdapterStateChange State
	);
	
	/// <summary>
	/// pValue is a ref Int64, so the handler reads or writes the counter in place. StatisticsType
	/// says which counter it is.
	/// </summary>
	public delegate void OnStatisticsEventHandler
	(
		object sender,
		HNStatisticsType StatisticsType,
		ref Int64 pValue
	);
	
	public delegate void OnConfigChangeEventHandler
	(
		object sender,
		IntPtr hConfig,
		HNAdapterConfigChange ChangeType
	);
	
	/// <summary>
	/// Direction and Pid accompany each TCP packet. DataLength counts the bytes at pData.
	/// </summary>
	public delegate void OnTcpPktReceiveEventHandler
	(
		object sender,
		IntPtr ThParam,
		IntPtr hLBSession,
		HNLBDirection Direction,
		int Pid,
		IntPtr hPacket,
		IntPtr pData,
		uint DataLength
	);
	
	/// <summary>
	/// Same shape as the TCP handler, but the third argument is a hosts handle, not a session
	/// handle.
	/// </summary>
	public delegate void OnUdpPktReceiveEventHandler
	(
		object sender,
		IntPtr ThParam,
		IntPtr hLBHosts,
		HNLBDirection Direction,
		int Pid,
		IntPtr hPacket,
		IntPtr pData,
		uint DataLength
	);
	
	/// <summary>
	/// Need is passed by ref. The value the handler leaves in it is what the caller reads back
	/// after the call.
	/// </summary>
	public delegate void OnSessionCreateEventHandler
	(
		object sender,
		IntPtr hTcpSession,
		ref bool Need
	);
	
	/// <summary>
	/// Same ref rule as for creation. The handler writes Need to answer the caller.
	/// </summary>
	public delegate void OnSessionCloseEventHandler
	(
		object sender,
		IntPtr hTcpSession,
		ref bool Need
	);
	
	public delegate void OnSessionConnectEventHandler
	(
		object sender,
		IntPtr hTcpSession
	);
	
	public delegate void OnSessionDeleteEventHandler
	(
		object sender,
		IntPtr hTcpSession
	);
	
	/// <summary>
	/// DataSize is the byte count at pData. hPacket identifies the packet the data came from.
	/// </summary>
	public delegate void OnClientDataEventHandler
	(
		object sender,
		IntPtr hTcpSession,
		IntPtr hPacket,
		IntPtr pData,
		uint DataSize
	);
	
	/// <summary>
	/// This has the same signature as the client data handler, but the data flows in the other
	/// direction.
	/// </summary>
	public delegate void OnServerDataEventHandler
	(
		object sender,
		IntPtr hTcpSession,
		IntPtr hPacket,
		IntPtr pData,
		uint DataSize
	);
	
	/// <summary>
	/// Reason uses HNTcpReturnReason, where rrNormal (0) means no fault.
	/// </summary>
	public delegate void OnPacketReturnEventHandler
	(
		object sender,
		IntPtr hPacket,
		HNTcpReturnReason Reason
	);

	/// <summary>
	/// This carries both a session handle and a hosts handle, unlike the disconnect handler, which
	/// has only the session.
	/// </summary>
	public delegate void OnConnectEventHandler
	(
		object sender,
		IntPtr ThParam,
		IntPtr hLBSession,
		IntPtr hLBHosts,
		HNLBDirection Direction
	);
	
	public delegate void OnDisconnectEventHandler
	(
		object sender,
		IntPtr ThParam,
		IntPtr hLBSession,
		HNLBDirection Direction
	);

	public delegate void OnDeleteItemsEventHandler
	(
		object sender
	);
	
	/// <summary>
	/// The return value is marshalled as a one-byte bool. The default for bool marshalling is a
	/// 4-byte Win32 BOOL, which would not match a native one-byte return. Line and Pos locate the
	/// error in the assembler source.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public delegate bool OnBPFAsmErrorEventHandler
	(
		object sender,
		HNBpfErrorType ErrType,
		PSSDKRES Err,
		int Line,
		int Pos
	);
} // dorlaTor.PSSDK
