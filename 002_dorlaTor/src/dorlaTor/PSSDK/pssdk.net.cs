/*
 * Wraps two native handles, a network adapter and a capture-file adapter, as designer components.
 * Their properties and methods pass each call to a Module1 function together with the stored
 * handle. Managed queue, filter and config objects are cached in fields when assigned, and each
 * read asks the native side whether anything is still attached. Native callbacks go through
 * private DoOn methods, which turn raw integers into enums and raise public events with the
 * component as sender. Dispose clears every registered callback before destroying the handle, then
 * sets the handle to null so a repeated Dispose skips the native work.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace dorlaTor.PSSDK
{
	
	/// <summary>
	/// Component around the native adapter handle hAdp. Apart from Dispose, no member checks hAdp
	/// before passing it on, so callers use IsValid to learn whether a handle is present.
	/// </summary>
	public class HNAdapter : Component
	{
		
		/// <summary>
		/// Each private callback shape matches one DoOn method parameter for parameter; the leading
		/// Param is dropped by that DoOn method.
		/// </summary>
		private delegate void CallBackOnAsyncRequest(nint Param, nint Key, int RequestType, uint Oid, nint pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, uint NdisStatus);
		
		private delegate void CallBackOnAsyncSend(nint Param, nint Key, uint Count);
		
		private delegate void CallBackOnPacketReceive(nint Param, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize);
		
		private delegate void CallBackOnStateChange(nint Param, int State);
		
		/// <summary>
		/// pValue is by reference so a statistic can be written back through the callback.
		/// </summary>
		private delegate void CallBackOnStatistics(nint Param, int StatisticsType, ref long pValue);
		
		/// <summary>
		/// ThParam is by reference so the thread-begin callback can hand a value back to its
		/// caller.
		/// </summary>
		private delegate void CallBackOnThreadBegin(nint Param, ref nint ThParam);
		
		private delegate void CallBackOnThreadEnd(nint Param, nint ThParam);
		
		/// <summary>
		/// Native adapter handle. Null means no adapter, which IsValid reports and which Dispose
		/// uses to skip native cleanup.
		/// </summary>
		private unsafe void* hAdp;
		
		/// <summary>
		/// Managed config object last assigned through ConfigHandle; the getter returns it only
		/// while the native side still reports a config.
		/// </summary>
		private HNAdapterConfig configHandle;
		
		/// <summary>
		/// Managed filter last assigned through UserFilter, returned on the same terms as
		/// configHandle.
		/// </summary>
		private HNUserFilter userFilter;
		
		/// <summary>
		/// Managed queue last assigned through ReceiveQueue.
		/// </summary>
		private HNQueue receiveQueue;
		
		private HNQueue sendQueue;
		
		/// <summary>
		/// Typed to match DoOnThreadBegin so that method can be bound to it; each pf field below
		/// pairs with its DoOn method the same way.
		/// </summary>
		private HNAdapter.CallBackOnThreadBegin pfOnThreadBegin;
		
		/// <summary>
		/// Handler list behind OnThreadBegin; each ev field below backs its own event the same way.
		/// </summary>
		private OnThreadBeginEventHandler evThreadBegin;
		
		private HNAdapter.CallBackOnThreadEnd pfOnThreadEnd;
		
		private OnThreadEndEventHandler evThreadEnd;
		
		private HNAdapter.CallBackOnPacketReceive pfOnPacketReceive;
		
		private OnPacketReceiveEventHandler evPacketReceive;
		
		private HNAdapter.CallBackOnAsyncSend pfOnAsyncSend;
		
		private OnAsyncSendEventHandler evAsyncSend;
		
		private HNAdapter.CallBackOnStateChange pfOnStateChange;
		
		private OnStateChangeEventHandler evStateChange;
		
		private HNAdapter.CallBackOnStatistics pfOnStatistics;
		
		private OnStatisticsEventHandler evStatistics;
		
		private HNAdapter.CallBackOnAsyncRequest pfOnAsyncRequest;
		
		private OnAsyncRequestEventHandler evAsyncRequest;
		
		/// <summary>
		/// Created by InitializeComponent and disposed first in Dispose.
		/// </summary>
		private IContainer components;
		
		/// <summary>
		/// Add and remove are Synchronized, so they lock on this instance and two threads
		/// subscribing at once cannot lose each other's Combine or Remove result. The other events
		/// repeat this pattern.
		/// </summary>
		public event OnThreadBeginEventHandler OnThreadBegin
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)Delegate.Combine(this.evThreadBegin, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)Delegate.Remove(this.evThreadBegin, value);
			}
		}

		/// <summary>
		/// The null-conditional reads the handler list once, so with no subscribers nothing
		/// happens. ThParam stays a reference through every handler, so a second handler sees what
		/// the first wrote.
		/// </summary>
		[SpecialName]
		public void raise_OnThreadBegin(object sender, ref nint ThParam)
		{
			this.evThreadBegin?.Invoke(sender, ref ThParam);
		}

		public event OnThreadEndEventHandler OnThreadEnd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evThreadEnd = (OnThreadEndEventHandler)Delegate.Combine(this.evThreadEnd, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evThreadEnd = (OnThreadEndEventHandler)Delegate.Remove(this.evThreadEnd, value);
			}
		}

		/// <summary>
		/// ThParam is passed by value here, so handlers cannot change it.
		/// </summary>
		[SpecialName]
		public void raise_OnThreadEnd(object sender, nint ThParam)
		{
			this.evThreadEnd?.Invoke(sender, ThParam);
		}

		public event OnPacketReceiveEventHandler OnPacketReceive
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)Delegate.Combine(this.evPacketReceive, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)Delegate.Remove(this.evPacketReceive, value);
			}
		}

		/// <summary>
		/// Packet handle, data pointer and size pass on unchanged; no packet data is copied on the
		/// managed side.
		/// </summary>
		[SpecialName]
		public void raise_OnPacketReceive(object sender, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize)
		{
			this.evPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		public event OnAsyncSendEventHandler OnAsyncSend
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evAsyncSend = (OnAsyncSendEventHandler)Delegate.Combine(this.evAsyncSend, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evAsyncSend = (OnAsyncSendEventHandler)Delegate.Remove(this.evAsyncSend, value);
			}
		}

		[SpecialName]
		public void raise_OnAsyncSend(object sender, nint Key, uint Count)
		{
			this.evAsyncSend?.Invoke(sender, Key, Count);
		}

		public event OnStateChangeEventHandler OnStateChange
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evStateChange = (OnStateChangeEventHandler)Delegate.Combine(this.evStateChange, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evStateChange = (OnStateChangeEventHandler)Delegate.Remove(this.evStateChange, value);
			}
		}

		/// <summary>
		/// State arrives already converted to HNNetAdapterStateChange by DoOnStateChange.
		/// </summary>
		[SpecialName]
		public void raise_OnStateChange(object sender, HNNetAdapterStateChange State)
		{
			this.evStateChange?.Invoke(sender, State);
		}

		public event OnStatisticsEventHandler OnStatistics
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evStatistics = (OnStatisticsEventHandler)Delegate.Combine(this.evStatistics, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evStatistics = (OnStatisticsEventHandler)Delegate.Remove(this.evStatistics, value);
			}
		}

		/// <summary>
		/// pValue stays a reference from the native callback through DoOnStatistics to each
		/// handler, so a value a handler stores is what the callback's caller sees after it
		/// returns.
		/// </summary>
		[SpecialName]
		public void raise_OnStatistics(object sender, HNStatisticsType StatisticsType, ref long pValue)
		{
			this.evStatistics?.Invoke(sender, StatisticsType, ref pValue);
		}

		public event OnAsyncRequestEventHandler OnAsyncRequest
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evAsyncRequest = (OnAsyncRequestEventHandler)Delegate.Combine(this.evAsyncRequest, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evAsyncRequest = (OnAsyncRequestEventHandler)Delegate.Remove(this.evAsyncRequest, value);
			}
		}

		/// <summary>
		/// Request type and status arrive already cast to the NDIS enums by DoOnAsyncRequest. An
		/// integer with no named member still passes through as that number.
		/// </summary>
		[SpecialName]
		public void raise_OnAsyncRequest(object sender, nint Key, dorlaTor.PSSDK.NDIS.NDIS_REQUEST_TYPE RequestType, uint Oid, nint pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, dorlaTor.PSSDK.NDIS.NDIS_STATUS NdisStatus)
		{
			this.evAsyncRequest?.Invoke(sender, Key, RequestType, Oid, pBuffer, BufferSize, BytesUsed, BytesNeeded, NdisStatus);
		}

		/// <summary>
		/// HandleProcessCorruptedStateExceptions lets this method's exception handling see
		/// corrupted-state exceptions on the .NET Framework, so the finally block can still run if
		/// a native call faults.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only the disposing path touches the container and the native handle. The else
			// branch, reached from a finalizer, leaves hAdp as it is.
			if (disposing)
			{
				try
				{
					unsafe
					{
						// Components are disposed before the adapter handle.
						IContainer containers = this.components;
						if (containers != null)
						{
							containers.Dispose();
						}
						void* voidPointer = this.hAdp;
						if (voidPointer != null)
						{
							// All seven native callbacks are reset to a zero pointer and zero
							// parameter first, so none stays registered against this object when
							// AdpDestroy runs.
							Module1.AdpSetOnThreadBegin(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnThreadEnd(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnPacketRecv(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnAsyncSend(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnStateChange(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnStatistics(this.hAdp, (nint)0, 0u);
							Module1.AdpSetOnAsyncRequest(this.hAdp, (nint)0, 0u);
							Module1.AdpDestroy(this.hAdp);
							// After this, IsValid reads false and a second Dispose skips the
							// native block.
							this.hAdp = null;
						}
					}
				}
				finally
				{
					// Runs in finally so the base component is disposed even if a native call
					// throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// Creates the container that Dispose later disposes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
		}

		/// <summary>
		/// True whenever hAdp is non-null. It says nothing about the open state, which IsOpened
		/// reports from native.
		/// </summary>
		[Browsable(false)]
		unsafe public bool IsValid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return ((nint)this.hAdp == 0) ? false : true;
			}
		}

		/// <summary>
		/// SendQueue, ConfigHandle, UserFilter and PacketsQueue use this same caching pattern.
		/// </summary>
		public unsafe HNQueue ReceiveQueue
		{
			
			get
			{
				void* voidPointer;
				// The native pointer only decides whether something is attached. The object
				// returned is the cached managed one, not a wrapper built from this pointer.
				voidPointer = Module1.AdpGetReceiveQueue(this.hAdp);
				if (voidPointer != null)
				{
					return this.receiveQueue;
				}
				// Native reports no queue, so the cache is dropped. For example, after
				// ReceiveQueue = null, this line is where receiveQueue finally becomes null.
				this.receiveQueue = null;
				return this.receiveQueue;
			}
			set
			{
				if (value != null)
				{
					// Holding the managed queue keeps the object that owns Handle reachable from
					// this component for as long as the field refers to it.
					this.receiveQueue = value;
					IntPtr handle = value.Handle;
					Module1.AdpSetReceiveQueue(this.hAdp, handle.ToPointer());
				}
				else
				{
					// The field is left as it is here; the next get clears it once native reports
					// no queue.
					Module1.AdpSetReceiveQueue(this.hAdp, (void*)0);
				}
			}
		}

		/// <summary>
		/// Same pattern as ReceiveQueue, for the send side.
		/// </summary>
		public unsafe HNQueue SendQueue
		{
			
			get
			{
				void* voidPointer;
				voidPointer = Module1.AdpGetSendQueue(this.hAdp);
				if (voidPointer != null)
				{
					return this.sendQueue;
				}
				this.sendQueue = null;
				return this.sendQueue;
			}
			set
			{
				if (value != null)
				{
					this.sendQueue = value;
					IntPtr handle = value.Handle;
					Module1.AdpSetSendQueue(this.hAdp, handle.ToPointer());
				}
				else
				{
					Module1.AdpSetSendQueue(this.hAdp, (void*)0);
				}
			}
		}

		/// <summary>
		/// Same pattern, for the adapter configuration object.
		/// </summary>
		[Browsable(false)]
		public unsafe HNAdapterConfig ConfigHandle
		{
			
			get
			{
				void* voidPointer;
				voidPointer = Module1.AdpGetConfig(this.hAdp);
				if (voidPointer != null)
				{
					return this.configHandle;
				}
				this.configHandle = null;
				return this.configHandle;
			}
			set
			{
				if (value != null)
				{
					this.configHandle = value;
					IntPtr handle = value.Handle;
					Module1.AdpSetConfig(this.hAdp, handle.ToPointer());
				}
				else
				{
					Module1.AdpSetConfig(this.hAdp, (void*)0);
				}
			}
		}

		/// <summary>
		/// HNMacFilter crosses as a uint in both directions with no check, so a value outside its
		/// named members still reaches native unchanged.
		/// </summary>
		public unsafe HNMacFilter MacFilter
		{
			
			get
			{
				return (HNMacFilter)Module1.AdpGetMacFilter(this.hAdp);
			}
			set
			{
				Module1.AdpSetMacFilter(this.hAdp, (uint)value);
			}
		}

		/// <summary>
		/// Same cached pattern for the filter object; whether it applies is set separately through
		/// UserFilterActive and UseFastUserFilter.
		/// </summary>
		[Browsable(false)]
		public unsafe HNUserFilter UserFilter
		{
			
			get
			{
				void* voidPointer;
				voidPointer = Module1.AdpGetUserFilter(this.hAdp);
				if (voidPointer != null)
				{
					return this.userFilter;
				}
				this.userFilter = null;
				return this.userFilter;
			}
			set
			{
				if (value != null)
				{
					this.userFilter = value;
					IntPtr handle = value.Handle;
					Module1.AdpSetUserFilter(this.hAdp, handle.ToPointer());
				}
				else
				{
					Module1.AdpSetUserFilter(this.hAdp, (void*)0);
				}
			}
		}

		/// <summary>
		/// Native flags travel as integers. Any non-zero value reads as true, and a set writes 1
		/// for true and 0 for false. Every boolean property below follows this rule.
		/// </summary>
		public unsafe bool UserFilterActive
		{
			// U1 marshals the bool as a single byte for interop callers.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpGetUserFilterActive(this.hAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.AdpSetUserFilterActive(this.hAdp, (value ? 1 : 0));
			}
		}

		public unsafe bool UseFastUserFilter
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpGetUseFastUserFilter(this.hAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.AdpSetUseFastUserFilter(this.hAdp, (value ? 1 : 0));
			}
		}

		public unsafe bool UseHighPrecisionTime
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpGetUseHighPrecisionTime(this.hAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.AdpSetUseHighPrecisionTime(this.hAdp, (value ? 1 : 0));
			}
		}

		public unsafe bool UseDontLoopBack
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpGetUseDontLoopBack(this.hAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.AdpSetUseDontLoopBack(this.hAdp, (value ? 1 : 0));
			}
		}

		/// <summary>
		/// Read-only value taken straight from native, with no unit conversion here.
		/// </summary>
		[Browsable(false)]
		public unsafe uint LinkSpeed
		{
			
			get
			{
				return Module1.AdpGetLinkSpeed(this.hAdp);
			}
		}

		[Browsable(false)]
		public unsafe bool ConnectStatus
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpGetConnectStatus(this.hAdp) != 0) ? true : false;
			}
		}

		/// <summary>
		/// ThreadCount below is set with no check against this maximum on the managed side.
		/// </summary>
		public unsafe uint MaxThreadCount
		{
			
			get
			{
				return Module1.AdpGetMaxThreadCount(this.hAdp);
			}
		}

		public unsafe uint ThreadCount
		{
			
			get
			{
				return Module1.AdpGetThreadCount(this.hAdp);
			}
			set
			{
				Module1.AdpSetThreadCount(this.hAdp, value);
			}
		}

		/// <summary>
		/// Asked from native on every read; unlike IsValid, it is not derived from whether hAdp is
		/// null.
		/// </summary>
		[Browsable(false)]
		public unsafe bool IsOpened
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.AdpIsOpened(this.hAdp) != 0) ? true : false;
			}
		}

		/// <summary>
		/// Each counter ending in 32 calls native with 0 as the second argument and returns the
		/// uint unchanged. They are only read here, never reset.
		/// </summary>
		[Browsable(false)]
		public unsafe uint RecvCount32
		{
			
			get
			{
				return Module1.AdpGetRecvCount(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint AcceptCount32
		{
			
			get
			{
				return Module1.AdpGetAcceptCount(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint RejectCount32
		{
			
			get
			{
				return Module1.AdpGetRejectCount(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint ProcessCount32
		{
			
			get
			{
				return Module1.AdpGetProcessCount(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint LostCount32
		{
			
			get
			{
				return Module1.AdpGetLostCount(this.hAdp, 0);
			}
		}

		/// <summary>
		/// The error, no-error and Missed32 counters below use the same call shape as RecvCount32.
		/// </summary>
		[Browsable(false)]
		public unsafe uint TranWithoutErr32
		{
			
			get
			{
				return Module1.AdpGetTranWithoutErr(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint RecvWithoutErr32
		{
			
			get
			{
				return Module1.AdpGetRecvWithoutErr(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint TranWithErr32
		{
			
			get
			{
				return Module1.AdpGetTranWithErr(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint RecvWithErr32
		{
			
			get
			{
				return Module1.AdpGetRecvWithErr(this.hAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint Missed32
		{
			
			get
			{
				return Module1.AdpGetMissed(this.hAdp, 0);
			}
		}

		/// <summary>
		/// Pool size passes through unchecked in both directions.
		/// </summary>
		public unsafe uint PacketPool
		{
			
			get
			{
				return Module1.AdpGetPacketPool(this.hAdp);
			}
			set
			{
				Module1.AdpSetPacketPool(this.hAdp, value);
			}
		}

		/// <summary>
		/// The native status is cast to PSSDKRES and returned. Nothing throws on failure, so
		/// callers must inspect the result; the same holds for every PSSDKRES method here.
		/// </summary>
		unsafe public PSSDKRES OpenAdapter()
		{
			return (PSSDKRES)Module1.AdpOpenAdapter(this.hAdp);
		}

		unsafe public PSSDKRES CloseAdapter()
		{
			return (PSSDKRES)Module1.AdpCloseAdapter(this.hAdp);
		}

		/// <summary>
		/// pPacket becomes a raw pointer passed with PacketSize; nothing here copies the data or
		/// checks the size against the buffer.
		/// </summary>
		unsafe public PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
		{
			void* voidPointer;
			voidPointer = pPacket.ToPointer();
			return (PSSDKRES)Module1.AdpSyncSend(this.hAdp, voidPointer, PacketSize);
		}

		/// <summary>
		/// Key goes to native as an opaque pointer; OnAsyncSend handlers also receive a Key along
		/// with a Count.
		/// </summary>
		unsafe public PSSDKRES AsyncSend(IntPtr pPacket, uint PacketSize, uint Count, IntPtr Key)
		{
			void* voidPointer;
			void* voidPointer2;
			voidPointer = pPacket.ToPointer();
			voidPointer2 = Key.ToPointer();
			return (PSSDKRES)Module1.AdpAsyncSend(this.hAdp, voidPointer, PacketSize, Count, voidPointer2);
		}

		unsafe public PSSDKRES UpdateUserStatistics()
		{
			return (PSSDKRES)Module1.AdpUpdateUserStatistics(this.hAdp);
		}

		unsafe public PSSDKRES UpdateAdapterStatistics()
		{
			return (PSSDKRES)Module1.AdpUpdateAdapterStatistics(this.hAdp);
		}

		/// <summary>
		/// The enum is sent as its uint value; the OnStatistics callback brings a type back as an
		/// int, which DoOnStatistics casts to HNStatisticsType.
		/// </summary>
		unsafe public PSSDKRES GetAsyncStatistics(HNStatisticsType statisticsType)
		{
			return (PSSDKRES)Module1.AdpGetAsyncStatistics(this.hAdp, (uint)statisticsType);
		}

		/// <summary>
		/// RequestType is an int cast to uint, so -1 arrives as 4294967295. Oid, buffer and size
		/// pass unchanged, and the OnAsyncRequest callback reports BytesUsed and BytesNeeded
		/// alongside its buffer.
		/// </summary>
		unsafe public PSSDKRES AsyncRequest(uint Oid, int RequestType, IntPtr pBuffer, uint BufferSize, IntPtr Key)
		{
			void* voidPointer;
			void* voidPointer2;
			voidPointer = pBuffer.ToPointer();
			voidPointer2 = Key.ToPointer();
			return (PSSDKRES)Module1.AdpAsyncRequest(this.hAdp, Oid, (uint)RequestType, voidPointer, BufferSize, voidPointer2);
		}

		/// <summary>
		/// Each DoOn method drops Param, supplies this as sender and forwards to the matching raise
		/// method.
		/// </summary>
		private void DoOnThreadBegin(nint Param, ref nint ThParam)
		{
			this.raise_OnThreadBegin(this, ref ThParam);
		}

		private void DoOnThreadEnd(nint Param, nint ThParam)
		{
			this.raise_OnThreadEnd(this, ThParam);
		}

		private void DoOnPacketReceive(nint Param, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize)
		{
			this.raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		private void DoOnAsyncSend(nint Param, nint Key, uint Count)
		{
			this.raise_OnAsyncSend(this, Key, Count);
		}

		/// <summary>
		/// The cast does no validation; an unnamed value such as 99 becomes
		/// (HNNetAdapterStateChange)99.
		/// </summary>
		private void DoOnStateChange(nint Param, int State)
		{
			this.raise_OnStateChange(this, (HNNetAdapterStateChange)State);
		}

		/// <summary>
		/// The ref from the native callback is passed straight on, keeping handler writes visible
		/// to the caller.
		/// </summary>
		private void DoOnStatistics(nint Param, int StatisticsType, ref long pValue)
		{
			this.raise_OnStatistics(this, (HNStatisticsType)StatisticsType, ref pValue);
		}

		/// <summary>
		/// RequestType goes from int to NDIS_REQUEST_TYPE and NdisStatus from uint to NDIS_STATUS;
		/// neither cast is range-checked.
		/// </summary>
		private void DoOnAsyncRequest(nint Param, nint Key, int RequestType, uint Oid, nint pBuffer, uint BufferSize, uint BytesUsed, uint BytesNeeded, uint NdisStatus)
		{
			this.raise_OnAsyncRequest(this, Key, (dorlaTor.PSSDK.NDIS.NDIS_REQUEST_TYPE)RequestType, Oid, pBuffer, BufferSize, BytesUsed, BytesNeeded, (dorlaTor.PSSDK.NDIS.NDIS_STATUS)NdisStatus);
		}
	}
	
	/// <summary>
	/// Component around a capture-file handle hFAdp, with the same thread, receive and user-filter
	/// plumbing as HNAdapter plus a file-close event and calls to step through the file. It has no
	/// IsValid, and only Dispose checks hFAdp for null.
	/// </summary>
	public class HNFileAdapter : Component
	{
		
		/// <summary>
		/// Result reaches OnFileClose handlers as a raw uint.
		/// </summary>
		private delegate void CallBackOnFileClose(nint Param, nint ThParam, uint Result);
		
		private delegate void CallBackOnPacketReceive(nint Param, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize);
		
		private delegate void CallBackOnThreadBegin(nint Param, ref nint ThParam);
		
		private delegate void CallBackOnThreadEnd(nint Param, nint ThParam);
		
		/// <summary>
		/// Native file adapter handle; Dispose sets it to null after destroying it.
		/// </summary>
		private unsafe void* hFAdp;
		
		private HNUserFilter userFilter;
		
		/// <summary>
		/// Managed queue last assigned through PacketsQueue.
		/// </summary>
		private HNQueue packetsQueue;
		
		private HNFileAdapter.CallBackOnThreadBegin pfOnThreadBegin;
		
		private OnThreadBeginEventHandler evThreadBegin;
		
		private HNFileAdapter.CallBackOnThreadEnd pfOnThreadEnd;
		
		private OnThreadEndEventHandler evThreadEnd;
		
		private HNFileAdapter.CallBackOnPacketReceive pfOnPacketReceive;
		
		private OnPacketReceiveEventHandler evPacketReceive;
		
		private HNFileAdapter.CallBackOnFileClose pfOnFileClose;
		
		private OnFileCloseEventHandler evFileClose;
		
		private IContainer components;
		
		public event OnThreadBeginEventHandler OnThreadBegin
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)Delegate.Combine(this.evThreadBegin, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)Delegate.Remove(this.evThreadBegin, value);
			}
		}

		[SpecialName]
		public void raise_OnThreadBegin(object sender, ref nint ThParam)
		{
			this.evThreadBegin?.Invoke(sender, ref ThParam);
		}

		public event OnThreadEndEventHandler OnThreadEnd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evThreadEnd = (OnThreadEndEventHandler)Delegate.Combine(this.evThreadEnd, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evThreadEnd = (OnThreadEndEventHandler)Delegate.Remove(this.evThreadEnd, value);
			}
		}

		[SpecialName]
		public void raise_OnThreadEnd(object sender, nint ThParam)
		{
			this.evThreadEnd?.Invoke(sender, ThParam);
		}

		public event OnPacketReceiveEventHandler OnPacketReceive
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)Delegate.Combine(this.evPacketReceive, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)Delegate.Remove(this.evPacketReceive, value);
			}
		}

		[SpecialName]
		public void raise_OnPacketReceive(object sender, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize)
		{
			this.evPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		public event OnFileCloseEventHandler OnFileClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.evFileClose = (OnFileCloseEventHandler)Delegate.Combine(this.evFileClose, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.evFileClose = (OnFileCloseEventHandler)Delegate.Remove(this.evFileClose, value);
			}
		}

		/// <summary>
		/// ThParam and Result pass through as given; Result is not converted to PSSDKRES.
		/// </summary>
		[SpecialName]
		public void raise_OnFileClose(object sender, nint ThParam, uint Result)
		{
			this.evFileClose?.Invoke(sender, ThParam, Result);
		}

		/// <summary>
		/// Same order as HNAdapter.Dispose, but only four callbacks are registered and cleared
		/// here.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					unsafe
					{
						IContainer containers = this.components;
						if (containers != null)
						{
							containers.Dispose();
						}
						void* voidPointer = this.hFAdp;
						if (voidPointer != null)
						{
							// Callbacks are cleared before FAdpDestroy so none stays registered
							// against this object.
							Module1.FAdpSetOnThreadBegin(this.hFAdp, (nint)0, 0u);
							Module1.FAdpSetOnThreadEnd(this.hFAdp, (nint)0, 0u);
							Module1.FAdpSetOnPacketRecv(this.hFAdp, (nint)0, 0u);
							Module1.FAdpSetOnFileClose(this.hFAdp, (nint)0, 0u);
							Module1.FAdpDestroy(this.hFAdp);
							// Makes a repeated Dispose skip the native block.
							this.hFAdp = null;
						}
					}
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		private void InitializeComponent()
		{
			this.components = new Container();
		}

		[Browsable(false)]
		unsafe public bool IsOpened
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.FAdpIsOpened(this.hFAdp) != 0) ? true : false;
			}
		}

		[Browsable(false)]
		public unsafe HNUserFilter UserFilter
		{
			
			get
			{
				void* voidPointer;
				voidPointer = Module1.FAdpGetUserFilter(this.hFAdp);
				if (voidPointer != null)
				{
					return this.userFilter;
				}
				this.userFilter = null;
				return this.userFilter;
			}
			set
			{
				if (value != null)
				{
					this.userFilter = value;
					IntPtr handle = value.Handle;
					Module1.FAdpSetUserFilter(this.hFAdp, handle.ToPointer());
				}
				else
				{
					Module1.FAdpSetUserFilter(this.hFAdp, (void*)0);
				}
			}
		}

		public unsafe bool UserFilterActive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.FAdpGetUserFilterActive(this.hFAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.FAdpSetUserFilterActive(this.hFAdp, (value ? 1 : 0));
			}
		}

		public unsafe bool UseFastUserFilter
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.FAdpGetUseFastUserFilter(this.hFAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.FAdpSetUseFastUserFilter(this.hFAdp, (value ? 1 : 0));
			}
		}

		/// <summary>
		/// MaxPacketSize and SizeLimit pass through as uint with no managed-side check.
		/// </summary>
		public unsafe uint MaxPacketSize
		{
			
			get
			{
				return Module1.FAdpGetMaxPacketSize(this.hFAdp);
			}
			set
			{
				Module1.FAdpSetMaxPacketSize(this.hFAdp, value);
			}
		}

		public unsafe bool AutoMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (Module1.FAdpGetAutoMode(this.hFAdp) != 0) ? true : false;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Module1.FAdpSetAutoMode(this.hFAdp, (value ? 1 : 0));
			}
		}

		public unsafe uint SizeLimit
		{
			
			get
			{
				return Module1.FAdpGetSizeLimit(this.hFAdp);
			}
			set
			{
				Module1.FAdpSetSizeLimit(this.hFAdp, value);
			}
		}

		/// <summary>
		/// MediumType and CapFormat cross as uint casts in both directions, so unnamed enum values
		/// pass unchanged.
		/// </summary>
		public unsafe HNNetAdapterType MediumType
		{
			
			get
			{
				return (HNNetAdapterType)Module1.FAdpGetMediumType(this.hFAdp);
			}
			set
			{
				Module1.FAdpSetMediumType(this.hFAdp, (uint)value);
			}
		}

		public unsafe HNCapFormat CapFormat
		{
			
			get
			{
				return (HNCapFormat)Module1.FAdpGetCapFormat(this.hFAdp);
			}
			set
			{
				Module1.FAdpSetCapFormat(this.hFAdp, (uint)value);
			}
		}

		/// <summary>
		/// Same cached-queue pattern as HNAdapter.ReceiveQueue, over FAdpGetQueue and FAdpSetQueue.
		/// </summary>
		public unsafe HNQueue PacketsQueue
		{
			
			get
			{
				void* voidPointer;
				voidPointer = Module1.FAdpGetQueue(this.hFAdp);
				if (voidPointer != null)
				{
					return this.packetsQueue;
				}
				this.packetsQueue = null;
				return this.packetsQueue;
			}
			set
			{
				if (value != null)
				{
					this.packetsQueue = value;
					IntPtr handle = value.Handle;
					Module1.FAdpSetQueue(this.hFAdp, handle.ToPointer());
				}
				else
				{
					Module1.FAdpSetQueue(this.hFAdp, (void*)0);
				}
			}
		}

		/// <summary>
		/// Only four counters exist here, each calling native with 0 as the second argument.
		/// </summary>
		[Browsable(false)]
		public unsafe uint RecvCount32
		{
			
			get
			{
				return Module1.FAdpGetRecvCount(this.hFAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint AcceptCount32
		{
			
			get
			{
				return Module1.FAdpGetAcceptCount(this.hFAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint RejectCount32
		{
			
			get
			{
				return Module1.FAdpGetRejectCount(this.hFAdp, 0);
			}
		}

		[Browsable(false)]
		public unsafe uint ProcessCount32
		{
			
			get
			{
				return Module1.FAdpGetProcessCount(this.hFAdp, 0);
			}
		}

		unsafe public PSSDKRES CloseFile()
		{
			return (PSSDKRES)Module1.FAdpCloseFile(this.hFAdp);
		}

		unsafe public PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
		{
			void* voidPointer;
			voidPointer = pPacket.ToPointer();
			return (PSSDKRES)Module1.FAdpSyncSend(this.hFAdp, voidPointer, PacketSize);
		}

		/// <summary>
		/// Takes a packet handle instead of a buffer and size, passing it as a raw pointer.
		/// </summary>
		unsafe public PSSDKRES SyncSendEx(IntPtr hPkt)
		{
			void* voidPointer;
			voidPointer = hPkt.ToPointer();
			return (PSSDKRES)Module1.FAdpSyncSendEx(this.hFAdp, voidPointer);
		}

		/// <summary>
		/// hPkt is passed as a raw pointer; only the status comes back through the return value.
		/// </summary>
		unsafe public PSSDKRES GetNextPacket(IntPtr hPkt)
		{
			void* voidPointer;
			voidPointer = hPkt.ToPointer();
			return (PSSDKRES)Module1.FAdpGetNextPacket(this.hFAdp, voidPointer);
		}

		unsafe public PSSDKRES RewindFile()
		{
			return (PSSDKRES)Module1.FAdpRewindFile(this.hFAdp);
		}

		/// <summary>
		/// Forwards the same way as the DoOn methods of HNAdapter.
		/// </summary>
		private void DoOnThreadBegin(nint Param, ref nint ThParam)
		{
			this.raise_OnThreadBegin(this, ref ThParam);
		}

		private void DoOnThreadEnd(nint Param, nint ThParam)
		{
			this.raise_OnThreadEnd(this, ThParam);
		}

		private void DoOnPacketReceive(nint Param, nint ThParam, nint hPacket, nint pPacketData, uint IncPacketSize)
		{
			this.raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		/// <summary>
		/// Drops Param; Result is forwarded without a cast.
		/// </summary>
		private void DoOnFileClose(nint Param, nint ThParam, uint Result)
		{
			this.raise_OnFileClose(this, ThParam, Result);
		}
	}
}
