using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using dorlaTor.PSSDK.NDIS;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// The HNAdapter class implements .NET interface to PSDK adapter object.
	/// </summary>
	public class HNAdapter : System.ComponentModel.Component
	{
		private System.ComponentModel.IContainer components;

		#region InnerClasses
		/// <summary>
		/// These signatures must match the native callback layouts exactly. Param is always
		/// registered as IntPtr.Zero, so the stubs ignore it.
		/// </summary>
		private delegate void CallBackOnThreadBegin(IntPtr Param, ref IntPtr ThParam);
		private delegate void CallBackOnThreadEnd(IntPtr Param, IntPtr ThParam);
		private CallBackOnThreadBegin  pfOnThreadBegin;
		private CallBackOnThreadEnd    pfOnThreadEnd;

		private delegate void CallBackOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData,uint IncPacketSize);
		private CallBackOnPacketReceive pfOnPacketReceive;

		private delegate void CallBackOnAsyncSend(IntPtr Param,IntPtr Key,uint Count);
		private CallBackOnAsyncSend     pfOnAsyncSend;

		private delegate void CallBackOnStateChange(IntPtr Param,int State);
		private CallBackOnStateChange   pfOnStateChange;

		private delegate void CallBackOnStatistics(IntPtr Param,int StatisticsType,ref Int64 pValue);
		private CallBackOnStatistics    pfOnStatistics;

		private delegate void CallBackOnAsyncRequest(IntPtr Param,IntPtr Key,int RequestType,UInt32 Oid,IntPtr pBuffer,UInt32 BufferSize,UInt32 BytesUsed,UInt32 BytesNeeded,UInt32 NdisStatus);
		private CallBackOnAsyncRequest pfOnAsyncRequest;
		#endregion

		#region Events and related definitions
		/// <summary>
		/// The delegate method declaration of the OnThreadBegin event-handler
		/// </summary>
		public delegate void OnThreadBeginEventHandler (HNAdapter sender, ref IntPtr ThParam);
		/// <summary>
		/// The OnThreadBegin event is raised when each adapter thread starts its initialization before loop.
		/// </summary>
		public event OnThreadBeginEventHandler OnThreadBegin;

		/// <summary>
		/// The delegate method declaration of the OnThreadEnd event-handler
		/// </summary>
		public delegate void OnThreadEndEventHandler (HNAdapter sender, IntPtr ThParam);
		/// <summary>
		/// The OnThreadEnd event is raised when each adapter thread ends its initialization loop and terminates.
		/// </summary>
		public event OnThreadEndEventHandler OnThreadEnd;

		/// <summary>
		/// The delegate method declaration of the OnPacketReceive event-handler
		/// </summary>
		public delegate void OnPacketReceiveEventHandler (HNAdapter sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
		/// <summary>
		/// The OnPacketReceive event is raised when the new packet arrived to the adapter.
		/// </summary>
		public event OnPacketReceiveEventHandler OnPacketReceive;

		/// <summary>
		/// The delegate method declaration of the OnAsyncSend event-handler
		/// </summary>
		public delegate void OnAsyncSendEventHandler (HNAdapter sender, IntPtr Key, uint Count);
		/// <summary>
		/// The OnAsyncSend event is raised when the packet was sent or rejected by the filtering service.
		/// </summary>
		public event OnAsyncSendEventHandler OnAsyncSend;

		/// <summary>
		/// The delegate method declaration of the OnStateChange event-handler
		/// </summary>
		public delegate void OnStateChangeEventHandler (HNAdapter sender, HNNetAdapterStateChange State);
		/// <summary>
		/// The OnStateChange event is raised when state of the adapter was changed by the control BPF program.
		/// </summary>
		public event OnStateChangeEventHandler OnStateChange;

		/// <summary>
		/// The delegate method declaration of the OnStatistics event-handler
		/// </summary>
		public delegate void OnStatisticsEventHandler (HNAdapter sender, HNStatisticsType StatisticsType, ref Int64 pValue);
		/// <summary>
		/// The OnStatistics event is raised when the asynchronous statistics request was sent to another layer by the control BPF program.
		/// </summary>
		public event OnStatisticsEventHandler OnStatistics;

		/// <summary>
		/// The delegate method declaration of the OnAsyncRequest event-handler
		/// </summary>
		public delegate void OnAsyncRequestEventHandler (HNAdapter sender, IntPtr Key, NDIS_REQUEST_TYPE RequestType, 
																						 UInt32 Oid, IntPtr pBuffer, UInt32 BufferSize, UInt32 BytesUsed, UInt32 BytesNeeded, NDIS_STATUS NdisStatus);
		/// <summary>
		/// The OnAsyncRequest event is raised when another NDIS protocol driver reported the result of some OID-request requested by our NDIS protocol driver.
		/// </summary>
		public event OnAsyncRequestEventHandler OnAsyncRequest;
		#endregion

		#region Members
		/// <summary>
		/// The internal IntPtr-handle of the adapter
		/// </summary>
		private IntPtr hAdp = IntPtr.Zero;
		#endregion

		/// <summary>
		/// HNAdapter class constructor
		/// </summary>
		public HNAdapter()
		{
			//
			// Required designer variable.
			//
			InitializeComponent();

			// Every other member passes hAdp straight to native code, so when creation fails they
			// all receive IntPtr.Zero. No callback is registered in that case, and IsValid reports
			// false.
			hAdp = AdpCreate();

			if(hAdp != IntPtr.Zero)
			{
				// Each delegate is stored in a field so it stays reachable for as long as the
				// native adapter holds its function pointer. A delegate that is only passed to the
				// call could be collected while native code still calls it.
				pfOnThreadBegin   = new CallBackOnThreadBegin(DoOnThreadBegin);
				AdpSetOnThreadBegin(hAdp, pfOnThreadBegin,   IntPtr.Zero);

				pfOnThreadEnd   = new CallBackOnThreadEnd(DoOnThreadEnd);
				AdpSetOnThreadEnd(hAdp, pfOnThreadEnd,   IntPtr.Zero);

				pfOnPacketReceive = new CallBackOnPacketReceive(DoOnPacketReceive);
				AdpSetOnPacketRecv(hAdp, pfOnPacketReceive, IntPtr.Zero);

				pfOnAsyncSend     = new CallBackOnAsyncSend(DoOnAsyncSend);
				AdpSetOnAsyncSend(hAdp, pfOnAsyncSend, IntPtr.Zero);

				pfOnStateChange   = new CallBackOnStateChange(DoOnStateChange);
				AdpSetOnStateChange(hAdp, pfOnStateChange,   IntPtr.Zero);

				pfOnStatistics   = new CallBackOnStatistics(DoOnStatistics);
				AdpSetOnStatistics(hAdp, pfOnStatistics,   IntPtr.Zero);

				pfOnAsyncRequest   = new CallBackOnAsyncRequest(DoOnAsyncRequest);
				AdpSetOnAsyncRequest(hAdp, pfOnAsyncRequest,   IntPtr.Zero);
			}
		}

		/// <summary>
		/// HNAdapter class destructor
		/// </summary>
		~HNAdapter()
		{
			// Dispose destroys the native adapter object; the finalizer does it for one never
			// disposed.
			if(hAdp != IntPtr.Zero)
			{
				AdpDestroy(hAdp);
			}
		}

		#region Class props/methods
		/// <summary>
		/// Checks validity of the adapter object
		/// </summary>
		[Browsable(false)]
		public bool IsValid {get {return hAdp != IntPtr.Zero;} }

		private HNQueue receiveQueue;
		/// <summary>
		/// Gets/sets receive queue of the adapter object
		/// </summary>
		public HNQueue ReceiveQueue
		{
			set 
			{
				// Assigning null detaches the queue natively but keeps the cached reference. The
				// getter clears that reference the next time the native side reports no queue.
				if(value != null)
				{
					receiveQueue = value;
					AdpSetReceiveQueue(hAdp, receiveQueue.Handle);
				}
				else
					AdpSetReceiveQueue(hAdp, IntPtr.Zero);
			}
			get 
			{
				// The native handle is the source of truth. When it reports no queue, the cached
				// object is dropped and null is returned, even if a queue was assigned earlier.
				if(AdpGetReceiveQueue(hAdp) != IntPtr.Zero)
					return receiveQueue;
				else
				{
					receiveQueue = null;
					return receiveQueue;
				}
			}
		}

		private HNQueue sendQueue;
		/// <summary>
		/// Gets/sets send queue of the adapter object
		/// </summary>
		public HNQueue SendQueue
		{
			set 
			{
				// The HNQueue object is cached so the getter can return the same managed instance
				// rather than only a native handle.
				if(value != null)
				{
					sendQueue = value;
					AdpSetSendQueue(hAdp, sendQueue.Handle);
				}
				else
					AdpSetSendQueue(hAdp, IntPtr.Zero);
			}
			get 
			{
				if(AdpGetSendQueue(hAdp) != IntPtr.Zero)
					return sendQueue;
				else
				{
					sendQueue = null;
					return sendQueue;
				}
			}
		}

		private HNAdapterConfig configHandle;
		/// <summary>
		/// Gets/sets properties of the adapter object
		/// </summary>
		[Browsable(false)]
		public HNAdapterConfig ConfigHandle 
		{
			set 
			{
				// Null detaches the configuration natively; the cached object is dropped by the
				// next get.
				if(value != null)
				{
					configHandle = value;
					AdpSetConfig(hAdp, configHandle.Handle);
				}
				else
					AdpSetConfig(hAdp, IntPtr.Zero);
			}
			get 
			{
				// Only whether a native configuration exists is checked here, not whether it is
				// the one cached.
				if(AdpGetConfig(hAdp) != IntPtr.Zero)
					return configHandle;
				else
				{
					configHandle = null;
					return configHandle;
				}
			}
		}

		/// <summary>
		/// Gets/sets MAC-filter of the adapter object
		/// </summary>
		public HNMacFilter MacFilter
		{
			set 
			{
				// The enum value is passed as its int value, one of the HNMacFilter bits (0 to 8).
				AdpSetMacFilter(hAdp, (int)value);
			}
			get 
			{
				// The native int is cast back without range checking.
				return (HNMacFilter)AdpGetMacFilter(hAdp);
			}
		}

		private HNUserFilter userFilter;
		/// <summary>
		/// Gets/sets user-mode filter of the adapter object
		/// </summary>
		[Browsable(false)]
		public HNUserFilter UserFilter 
		{
			set 
			{
				// Null detaches the user filter natively; the cached object is cleared by the next
				// get.
				if(value != null)
				{
					userFilter = value;
					AdpSetUserFilter(hAdp, userFilter.Handle);
				}
				else
					AdpSetUserFilter(hAdp, IntPtr.Zero);
			}
			get 
			{
				if(AdpGetUserFilter(hAdp) != IntPtr.Zero)
					return userFilter;
				else
				{
					userFilter = null;
					return userFilter;
				}
			}
		}

		/// <summary>
		/// Gets/sets the property if user-mode filter is active
		/// </summary>
		public bool UserFilterActive
		{
			set 
			{
				AdpSetUserFilterActive(hAdp, value);
			}
			get 
			{
				return AdpGetUserFilterActive(hAdp);
			}
		}

		/// <summary>
		/// Gets/sets the property if FastUserFilter is used
		/// </summary>
		public bool UseFastUserFilter
		{
			set 
			{
				AdpSetUseFastUserFilter(hAdp, value);
			}
			get 
			{
				return AdpGetUseFastUserFilter(hAdp);
			}
		}

		/// <summary>
		/// Gets/sets the property if WIN32 High Precision Time is used
		/// </summary>
		public bool UseHighPrecisionTime
		{
			set 
			{
				AdpSetUseHighPrecisionTime(hAdp, value);
			}
			get 
			{
				return AdpGetUseHighPrecisionTime(hAdp);
			}
		}

		/// <summary>
		/// Gets/sets the property if DontLoopBck mode is used
		/// </summary>
		public bool UseDontLoopBack
		{
			set 
			{
				AdpSetUseDontLoopBack(hAdp, value);
			}
			get 
			{
				return AdpGetUseDontLoopBack(hAdp);
			}
		}

		/// <summary>
		/// Gets the link speed
		/// </summary>
		[Browsable(false)]
		public UInt32 LinkSpeed	{get {return AdpGetLinkSpeed(hAdp);}}

		/// <summary>
		/// Gets the property if network medium is connected
		/// </summary>
		[Browsable(false)]
		public bool ConnectStatus {get {return AdpGetConnectStatus(hAdp);}}

		/// <summary>
		/// Gets the maximum number of adapter threads
		/// </summary>
		public int MaxThreadCount {get {return AdpGetMaxThreadCount(hAdp);}}

		/// <summary>
		/// Gets/sets the current number of adapter threads
		/// </summary>
		public int ThreadCount
		{
			set 
			{
				// The value is passed as is. No check against MaxThreadCount is made here.
				AdpSetThreadCount(hAdp, value);
			}
			get 
			{
				return AdpGetThreadCount(hAdp);
			}
		}

		/// <summary>
		/// Gets the property if adapter is opened
		/// </summary>
		[Browsable(false)]
		public bool IsOpened {get {return AdpIsOpened(hAdp);}}

		/// <summary>
		/// Gets the reference timepoint of the adapter opening
		/// </summary>
		[Browsable(false)]
		public Int64 OpenTime 
		{
			get
			{
				UInt32 lo=0;
				Int32 hi=0;
				// The native call returns the low 32 bits and writes the high 32 bits into hi. For
				// example, hi = 1 and lo = 5 give (1 << 32) + 5 = 4294967301.
				lo = AdpGetOpenTime(hAdp, ref hi);
				// hi is signed, so a negative high part yields a negative Int64. lo is unsigned,
				// so it is always added as 0 to 4294967295.
				return ((Int64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD received packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 RecvCount32
		{
			get
			{
				// hi receives the high word, which is dropped. Only the low 32 bits are returned, so
				// the count wraps after 4294967295. The other 32-bit counters follow this pattern.
				UInt32 hi=0;
				return AdpGetRecvCount(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD received packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 RecvCount64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetRecvCount(hAdp, ref hi);
				// The high word is shifted above the unsigned low word. For example, hi = 2 and lo
				// = 10 give 8589934602.
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets the DWORD accepted packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 AcceptCount32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetAcceptCount(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD accepted packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 AcceptCount64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetAcceptCount(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD rejected packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 RejectCount32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetRejectCount(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD rejected packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 RejectCount64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetRejectCount(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD processed packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 ProcessCount32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetProcessCount(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD processed packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 ProcessCount64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetProcessCount(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD lost packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 LostCount32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetLostCount(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD lost packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 LostCount64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetLostCount(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD transmitted packets without errors count 
		/// </summary>
		[Browsable(false)]
		public UInt32 TranWithoutErr32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetTranWithoutErr(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD transmitted packets without errors count 
		/// </summary>
		[Browsable(false)]
		public UInt64 TranWithoutErr64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetTranWithoutErr(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD received packets without errors count 
		/// </summary>
		[Browsable(false)]
		public UInt32 RecvWithoutErr32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetRecvWithoutErr(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD received packets without errors count 
		/// </summary>
		[Browsable(false)]
		public UInt64 RecvWithoutErr64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetRecvWithoutErr(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD transmitted packets with errors count 
		/// </summary>
		[Browsable(false)]
		public UInt32 TranWithErr32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetTranWithErr(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD transmitted packets with errors count 
		/// </summary>
		[Browsable(false)]
		public UInt64 TranWithErr64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetTranWithErr(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD received packets with errors count 
		/// </summary>
		[Browsable(false)]
		public UInt32 RecvWithErr32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetRecvWithErr(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD received packets with errors count 
		/// </summary>
		[Browsable(false)]
		public UInt64 RecvWithErr64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetRecvWithErr(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets DWORD missed packets count 
		/// </summary>
		[Browsable(false)]
		public UInt32 Missed32
		{
			get
			{
				UInt32 hi=0;
				return AdpGetMissed(hAdp, ref hi);
			}
		}

		/// <summary>
		/// Gets QUADWORD missed packets count 
		/// </summary>
		[Browsable(false)]
		public UInt64 Missed64
		{
			get
			{
				UInt32 lo=0;
				UInt32 hi=0;
				lo = AdpGetMissed(hAdp, ref hi);
				return ((UInt64)hi<<32) + lo;
			}
		}

		/// <summary>
		/// Gets/sets packet pool size
		/// </summary>
		public UInt32 PacketPool
		{
			set
			{
				AdpSetPacketPool(hAdp, value);
			}
			get
			{
				return AdpGetPacketPool(hAdp);
			}
		}

		/// <summary>
		/// Opens the adapter object
		/// </summary>
		public PSSDKRES OpenAdapter()
		{
			// The native int result is cast to PSSDKRES without mapping, so codes not declared in
			// that enum pass through unchanged.
			return (PSSDKRES)AdpOpenAdapter(hAdp);
		}

		/// <summary>
		/// Closes the adapter object
		/// </summary>
		public PSSDKRES CloseAdapter()
		{
			return (PSSDKRES)AdpCloseAdapter(hAdp);
		}

		/// <summary>
		/// Synchronously sends a packet from the adapter using kernel-mode BPF filter
		/// </summary>
		/// <paarm name="pPacket">The pointer to packet data</paarm>
		/// <paarm name="PacketSize">The size of packet data</paarm>
		public PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
		{
			return (PSSDKRES)AdpSyncSend(hAdp, pPacket, PacketSize);
		}

		/// <summary>
		/// Sends one or more packet from the adapter using kernel-mode BPF filter asynchronously
		/// </summary>
		/// <paarm name="pPacket">The pointer to packet data</paarm>
		/// <paarm name="PacketSize">The size of packet data</paarm>
		/// <paarm name="Count">Number of additional copies</paarm>
		/// <paarm name="Key">Custom defined value, returned in OnAsyncSend event-handler</paarm>
		public PSSDKRES AsyncSend(IntPtr pPacket, uint PacketSize, int Count, IntPtr Key)
		{
			// Key is returned unchanged in the OnAsyncSend event so the caller can match
			// completions to sends.
			return (PSSDKRES)AdpAsyncSend(hAdp, pPacket, PacketSize, Count, Key);
		}

		/// <summary>
		/// Updates user statistics
		/// </summary>
		public PSSDKRES UpdateUserStatistics()
		{
			return (PSSDKRES)AdpUpdateUserStatistics(hAdp);
		}

		/// <summary>
		/// Updates adapter statistics properties with current statistics information
		/// </summary>
		public PSSDKRES UpdateAdapterStatistics()
		{
			return (PSSDKRES)AdpUpdateAdapterStatistics(hAdp);
		}

		/// <summary>
		/// Sends the asynchronous statistics request to another layer (video-miniport or other upper/lower protocols) by the control BPF program.
		/// </summary>
		public PSSDKRES GetAsyncStatistics(HNStatisticsType statisticsType)
		{
			return (PSSDKRES)AdpGetAsyncStatistics(hAdp, (int)statisticsType);
		}

		/// <summary>
		/// Synchronously sends an NDIS_REQUEST to the adapter, bypasses bound protocol drivers.
		/// </summary>
		public PSSDKRES SyncRequest(UInt32 Oid, int RequestType,IntPtr pBuffer, uint BufferSize, ref UInt32 pBytesUsed,ref UInt32 pBytesNeeded,ref UInt32 pNdisStatus)
		{
			// The three ref values are filled in by native code and read back after the call.
			return (PSSDKRES)AdpSyncRequest(hAdp, Oid, RequestType, pBuffer, BufferSize, ref pBytesUsed, ref pBytesNeeded, ref pNdisStatus);
		}

		/// <summary>
		/// Asynchronously sends an NDIS_REQUEST to the lower-level driver in the binding.
		/// </summary>
		public PSSDKRES AsyncRequest(UInt32 Oid, int RequestType,IntPtr pBuffer, uint BufferSize, IntPtr Key)
		{
			// Key comes back in OnAsyncRequest together with the request's result.
			return (PSSDKRES)AdpAsyncRequest(hAdp, Oid, RequestType, pBuffer, BufferSize, Key);
		}
		#endregion
		#region Stubs
		/// <summary>
		/// ThParam is passed by ref through to the handler, so a value the handler stores here
		/// returns to the native thread. That thread later hands the same value to OnThreadEnd and
		/// OnPacketReceive.
		/// </summary>
		private void DoOnThreadBegin(IntPtr Param, ref IntPtr ThParam)
		{
			OnThreadBegin?.Invoke(this, ref ThParam);
		}

		private void DoOnThreadEnd(IntPtr Param, IntPtr ThParam)
		{
			OnThreadEnd?.Invoke(this, ThParam);
		}

		/// <summary>
		/// This runs on whichever native adapter thread received the packet, not on a UI thread.
		/// pPacketData is only a pointer, so handlers must copy any bytes they need before
		/// returning.
		/// </summary>
		private void DoOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize)
		{
			OnPacketReceive?.Invoke(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		private void DoOnAsyncSend(IntPtr Param, IntPtr Key, uint Count)
		{
			OnAsyncSend?.Invoke(this, Key, Count);
		}

		/// <summary>
		/// The raw int is cast without checking, so a value that is no single HNNetAdapterStateChange bit
		/// reaches handlers as an unnamed enum value.
		/// </summary>
		private void DoOnStateChange(IntPtr Param, int State)
		{
			OnStateChange?.Invoke(this, (HNNetAdapterStateChange)State);
		}

		private void DoOnStatistics(IntPtr Param,int StatisticsType,ref Int64 pValue)
		{
			OnStatistics?.Invoke(this, (HNStatisticsType)StatisticsType,ref pValue);
		}

		/// <summary>
		/// RequestType and NdisStatus are cast without checking, so any value the native side
		/// reports is passed through.
		/// </summary>
		private void DoOnAsyncRequest(IntPtr Param,IntPtr Key,int RequestType,UInt32 Oid,IntPtr pBuffer,UInt32 BufferSize,UInt32 BytesUsed,UInt32 BytesNeeded,UInt32 NdisStatus)
		{
			OnAsyncRequest?.Invoke(this, Key, (NDIS_REQUEST_TYPE)RequestType,
												   Oid, pBuffer, BufferSize, BytesUsed, BytesNeeded, (NDIS_STATUS)NdisStatus);
		}
		#endregion
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
		#region IDisposable Members

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// 
		/// <param name="disposing">True if the method is being called from Dispose(),
		/// false otherwise, i.e. when it is being called from the Garbage Collector</param>
		protected override void Dispose( bool disposing )
		{
			// ~HNAdapter destroys the native adapter of one never disposed.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if(hAdp != IntPtr.Zero)
				{
					AdpDestroy(hAdp);
					hAdp = IntPtr.Zero;
				}
			}
			base.Dispose( disposing );
		}


		#endregion
		#region DllImports

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpCreate();

		[DllImport("pssdk.dll")]
		private static extern int AdpDestroy(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpOpenAdapter(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpCloseAdapter(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetOpenTime(IntPtr hAdp, ref Int32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern bool AdpIsOpened(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpGetConfig(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetConfig(IntPtr hAdp, IntPtr hCfg);

		[DllImport("pssdk.dll")]
		private static extern int AdpGetMacFilter(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpSetMacFilter(IntPtr hAdp, int MacFilter);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpGetUserFilter(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetUserFilter(IntPtr hAdp, IntPtr hUserFilter);

		[DllImport("pssdk.dll")]
		private static extern bool AdpGetUserFilterActive(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern bool AdpSetUserFilterActive(IntPtr hAdp, bool bActiveBpf);

		[DllImport("pssdk.dll")]
		private static extern bool AdpGetUseFastUserFilter(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern bool AdpSetUseFastUserFilter(IntPtr hAdp, bool bUseFastBpf);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetLinkSpeed(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern bool AdpGetConnectStatus(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpGetMaxThreadCount(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpGetThreadCount(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpSetThreadCount(IntPtr hAdp, int ThreadCount);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetRecvCount(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetAcceptCount(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetRejectCount(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetProcessCount(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetLostCount(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetTranWithoutErr(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetRecvWithoutErr(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetTranWithErr(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetRecvWithErr(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetMissed(IntPtr hAdp, ref UInt32 HiValue);

		[DllImport("pssdk.dll")]
		private static extern int AdpSyncSend(IntPtr hAdp, IntPtr pPacket, uint PacketSize);

		[DllImport("pssdk.dll")]
		private static extern int AdpAsyncSend(IntPtr hAdp, IntPtr pPacket, uint PacketSize, int Count, IntPtr Key);

		[DllImport("pssdk.dll")]
		private static extern int AdpUpdateUserStatistics(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpUpdateAdapterStatistics(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern int AdpGetAsyncStatistics(IntPtr hAdp, int StatisticsType);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnPacketRecv(IntPtr hAdp, CallBackOnPacketReceive pfOnPacketReceive, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnAsyncSend(IntPtr hAdp, CallBackOnAsyncSend pfOnAsyncSend, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnStateChange(IntPtr hAdp, CallBackOnStateChange pfOnStateChange, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnStatistics(IntPtr hAdp, CallBackOnStatistics pfOnStatistics, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern int AdpSyncSendEx(IntPtr hAdp, IntPtr hPkt);

		[DllImport("pssdk.dll")]
		private static extern int AdpAsyncSendEx(IntPtr hAdp, IntPtr hPkt, int Count, IntPtr Key);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpGetReceiveQueue(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetReceiveQueue(IntPtr hAdp, IntPtr hQue);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpGetSendQueue(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetSendQueue(IntPtr hAdp, IntPtr hQue);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnThreadBegin(IntPtr hAdp, CallBackOnThreadBegin pfOnThreadBegin, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnThreadEnd(IntPtr hAdp, CallBackOnThreadEnd pfOnThreadEnd, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern bool AdpGetUseHighPrecisionTime(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern bool AdpSetUseHighPrecisionTime(IntPtr hAdp, bool bUseHighPrecision);

		[DllImport("pssdk.dll")]
		private static extern bool AdpGetUseDontLoopBack(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern bool AdpSetUseDontLoopBack(IntPtr hAdp, bool bUseDontLoopBack);

		[DllImport("pssdk.dll")]
		private static extern int AdpSyncRequest(IntPtr hAdp, UInt32 Oid, int RequestType,IntPtr pBuffer, uint BufferSize, ref UInt32 pBytesUsed,ref UInt32 pBytesNeeded,ref UInt32 pNdisStatus);

		[DllImport("pssdk.dll")]
		private static extern int AdpAsyncRequest(IntPtr hAdp, UInt32 Oid, int RequestType,IntPtr pBuffer, uint BufferSize, IntPtr Key);

		[DllImport("pssdk.dll")]
		private static extern IntPtr AdpSetOnAsyncRequest(IntPtr hAdp, CallBackOnAsyncRequest pfOnAsyncRequest, IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpGetPacketPool(IntPtr hAdp);

		[DllImport("pssdk.dll")]
		private static extern UInt32 AdpSetPacketPool(IntPtr hAdp, UInt32 dwPacketPool);

		#endregion

	}
}
