/*
 * Wraps a native file adapter handle from pssdk.dll as a component. The constructor creates the
 * handle and registers four managed callbacks, and every public property and method then forwards
 * to a native function with that handle. Native callbacks arrive in the private DoOn dispatchers,
 * which pass them on to the handlers subscribed to the public events. The filter and queue objects
 * are cached on the managed side next to the handles given to native code. The 64-bit statistics
 * are rebuilt from two 32-bit halves, and the handle is released by Dispose, or by the finalizer
 * if Dispose never ran.
 */
namespace dorlaTor.PSSDK
{
	using System;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.ComponentModel;

	/// <summary>
	/// Holds the adapter handle, keeps callback delegates alive, and keeps managed references to
	/// the filter and queue objects whose handles were handed to the native side.
	/// </summary>
	public class HNFileAdapter : System.ComponentModel.Component
	{
		private System.ComponentModel.IContainer components;

		// Delegate declarations
		private delegate void CallBackOnThreadBegin(IntPtr Param, ref IntPtr ThParam);
		/// <summary>
		/// The signatures must match the native callback prototypes exactly, since the marshaller
		/// turns these delegates into function pointers.
		/// </summary>
		private delegate void CallBackOnThreadEnd(IntPtr Param, IntPtr ThParam);
		private delegate void CallBackOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket,
			IntPtr pPacketData, uint IncPacketSize);
		private delegate void CallBackOnFileClose(IntPtr Param, IntPtr ThParam, uint Result);
		
		// Instances of delegates
		private HNFileAdapter.CallBackOnThreadBegin pfOnThreadBegin;
		/// <summary>
		/// These fields, together with pfOnThreadBegin above, keep the callback delegates reachable
		/// for the adapter's whole life. Native code holds only function pointers, so if the
		/// garbage collector freed a delegate, later callbacks would jump into a released thunk.
		/// </summary>
		private HNFileAdapter.CallBackOnThreadEnd pfOnThreadEnd;
		private HNFileAdapter.CallBackOnPacketReceive pfOnPacketReceive;
		private HNFileAdapter.CallBackOnFileClose pfOnFileClose;

		// Events
		private OnThreadBeginEventHandler       OnThreadBeginEvent;
		/// <summary>
		/// Backing delegates for the public events below; the dispatchers read them and the
		/// synchronized add and remove accessors write them.
		/// </summary>
		private OnThreadEndEventHandler         OnThreadEndEvent;
		private OnPacketReceiveEventHandler     OnPacketReceiveEvent;
		private OnFileCloseEventHandler         OnFileCloseEvent;

		// Handle
		private IntPtr hFAdp = IntPtr.Zero;
		
		// Filter
		private HNUserFilter userFilter;
		
		// Queue
		private HNQueue packetsQueue;

		// Constructor
		public HNFileAdapter()
		{
			// Runs first so the components container exists before any later Dispose touches it.
			InitializeComponent();

			// Adapter creation
			hFAdp = HNFileAdapter.FAdpCreate();

			// When native creation fails the handle stays zero, no callbacks are registered, and
			// every later call passes a zero handle to pssdk.dll.
			if(hFAdp != IntPtr.Zero)
			{
				// Callbacks
				pfOnThreadBegin = new
					HNFileAdapter.CallBackOnThreadBegin(this.DoOnThreadBegin);
				// Param is always registered as IntPtr.Zero, and the dispatchers ignore it, so the
				// instance is reached through the bound delegate instead.
				HNFileAdapter.FAdpSetOnThreadBegin(hFAdp, pfOnThreadBegin, IntPtr.Zero);
					
				pfOnThreadEnd = new
					HNFileAdapter.CallBackOnThreadEnd(this.DoOnThreadEnd);
				HNFileAdapter.FAdpSetOnThreadEnd(hFAdp, pfOnThreadEnd, IntPtr.Zero);

				pfOnPacketReceive = new
					HNFileAdapter.CallBackOnPacketReceive(this.DoOnPacketReceive);
				HNFileAdapter.FAdpSetOnPacketRecv(hFAdp, pfOnPacketReceive, IntPtr.Zero);

				pfOnFileClose = new
					HNFileAdapter.CallBackOnFileClose(this.DoOnFileClose);
				HNFileAdapter.FAdpSetOnFileClose(hFAdp, pfOnFileClose, IntPtr.Zero);
			}
		}

		// Destructor
		~HNFileAdapter()
		{
			// The handle is destroyed only if creation succeeded, here for an adapter never
			// disposed.
			if(hFAdp != IntPtr.Zero)
				HNFileAdapter.FAdpDestroy(hFAdp);
		}

		// Adapter status
		[Browsable(false)]
		public bool IsOpened
		{
			get
			{
				return HNFileAdapter.FAdpIsOpened(hFAdp);
			}
		}

		// Filter
		[Browsable(false)]
		public HNUserFilter UserFilter
		{
			set
			{
				// Passing null detaches the filter natively but leaves the cached field set; the
				// getter clears it on the next read because the native side then reports a zero
				// handle.
				if (value != null)
				{
					userFilter = value;
					// The managed reference is kept so the getter can return the same object and
					// so the filter stays referenced while native code uses its handle.
					HNFileAdapter.FAdpSetUserFilter(hFAdp, userFilter.Handle);
				}
				else
				{
					HNFileAdapter.FAdpSetUserFilter(hFAdp, IntPtr.Zero);
				}
			}
			get
			{
				// The native handle decides the result. A zero handle resets the cache to null,
				// and a non-zero one returns the cached object without checking that the two still
				// match.
				if(HNFileAdapter.FAdpGetUserFilter(hFAdp) != IntPtr.Zero)
					return userFilter;
				else
				{
					userFilter = null;
					return userFilter;
				}
			}
		}

		public bool UserFilterActive
		{
			set
			{
				HNFileAdapter.FAdpSetUserFilterActive(hFAdp, value);
			}
			get
			{
				return HNFileAdapter.FAdpGetUserFilterActive(hFAdp);
			}
		}

		public bool UseFastUserFilter
		{
			set
			{
				HNFileAdapter.FAdpSetUseFastUserFilter(hFAdp, value);
			}
			get
			{
				return HNFileAdapter.FAdpGetUseFastUserFilter(hFAdp);
			}
		}

		// Configuration
		public uint MaxPacketSize
		{
			get
			{
				return HNFileAdapter.FAdpGetMaxPacketSize(hFAdp);
			}
			set
			{
				HNFileAdapter.FAdpSetMaxPacketSize(hFAdp, value);
			}
		}

		public bool AutoMode
		{
			set
			{
				HNFileAdapter.FAdpSetAutoMode(hFAdp, value);
			}
			get
			{
				return HNFileAdapter.FAdpGetAutoMode(hFAdp);
			}
		}

		public uint SizeLimit
		{
			set
			{
				HNFileAdapter.FAdpSetSizeLimit(hFAdp, value);
			}
			get
			{
				return HNFileAdapter.FAdpGetSizeLimit(hFAdp);
			}
		}

		public HNNetAdapterType MediumType
		{
			set
			{
				// The enum is sent as its underlying int and is not validated here. The getter
				// casts the native int back, so an undefined value comes back as an unnamed enum
				// value.
				HNFileAdapter.FAdpSetMediumType(hFAdp, (int)value);
			}
			get
			{
				return (HNNetAdapterType)HNFileAdapter.FAdpGetMediumType(hFAdp);
			}
		}

		public HNCapFormat CapFormat
		{
			set
			{
				HNFileAdapter.FAdpSetCapFormat(hFAdp, (int)value);
			}
			get
			{
				return (HNCapFormat)HNFileAdapter.FAdpGetCapFormat(hFAdp);
			}
		}

		public HNQueue PacketsQueue
		{
			set
			{
				// Same caching as UserFilter: null detaches natively, and the getter clears the
				// stale reference once the native side reports no queue.
				if (value != null)
				{
					packetsQueue = value;
					HNFileAdapter.FAdpSetQueue(hFAdp, packetsQueue.Handle);
				}
				else
				{
					HNFileAdapter.FAdpSetQueue(hFAdp, IntPtr.Zero);
				}
			}
			get
			{
				if(HNFileAdapter.FAdpGetQueue(hFAdp) != IntPtr.Zero)
					return packetsQueue;
				else
				{
					packetsQueue = null;
					return packetsQueue;
				}
			}
		}

		// Statistics
		[Browsable(false)]
		public ulong FileSize
		{
			get
			{
				uint ValueLo=0, ValueHi=0;

				// The native call returns the low 32 bits and writes the high 32 bits through the
				// ref. For example, ValueHi 1 and ValueLo 5 give (1 << 32) + 5 = 4294967301.
				ValueLo = HNFileAdapter.FAdpGetFileSize(hFAdp, ref ValueHi);
				return (((ulong)ValueHi) << 32) + ValueLo;
			}
		}

		[Browsable(false)]
		public uint RecvCount32
		{
			get
			{
				uint ValueHi=0;

				// Only the low half is returned and the high half is discarded, so after
				// 4294967295 packets this value wraps back to 0 while RecvCount64 keeps counting.
				return HNFileAdapter.FAdpGetRecvCount(hFAdp, ref ValueHi);
			}
		}

		[Browsable(false)]
		public ulong RecvCount64
		{
			get
			{
				uint ValueLo=0, ValueHi=0;

				ValueLo = HNFileAdapter.FAdpGetRecvCount(hFAdp, ref ValueHi);
				return (((ulong)ValueHi) << 32) + ValueLo;
			}
		}

		[Browsable(false)]
		public uint AcceptCount32
		{
			get
			{
				uint ValueHi=0;
	
				// Low 32 bits only, like RecvCount32; use AcceptCount64 for counts that can pass
				// 4294967295.
				return HNFileAdapter.FAdpGetAcceptCount(hFAdp, ref ValueHi);
			}
		}

		[Browsable(false)]
		public ulong AcceptCount64
		{
			get
			{
				uint ValueLo=0, ValueHi=0;
	
				ValueLo = HNFileAdapter.FAdpGetAcceptCount(hFAdp, ref ValueHi);
				return (((ulong)ValueHi) << 32) + ValueLo;
			}
		}

		[Browsable(false)]
		public uint RejectCount32
		{
			get
			{
				uint ValueHi=0;

				// Low 32 bits only; RejectCount64 gives the full value.
				return HNFileAdapter.FAdpGetRejectCount(hFAdp, ref ValueHi);
			}
		}

		[Browsable(false)]
		public ulong RejectCount64
		{
			get
			{
				uint ValueLo=0, ValueHi=0;
	
				ValueLo = HNFileAdapter.FAdpGetRejectCount(hFAdp, ref ValueHi);
				return (((ulong)ValueHi) << 32) + ValueLo;
			}
		}

		[Browsable(false)]
		public uint ProcessCount32
		{
			get
			{
				uint ValueHi=0;

				// Low 32 bits only; ProcessCount64 gives the full value.
				return HNFileAdapter.FAdpGetProcessCount(hFAdp, ref ValueHi);
			}
		}

		[Browsable(false)]
		public ulong ProcessCount64
		{
			get
			{
				uint ValueLo=0, ValueHi=0;
	
				ValueLo = HNFileAdapter.FAdpGetProcessCount(hFAdp, ref ValueHi);
				return (((ulong)ValueHi) << 32) + ValueLo;
			}
		}

		[Browsable(false)]
		public long OpenTime
		{
			get
			{
				uint     ValueLo = 0;
				// The high half is signed here, unlike the counters, so a negative ValueHi gives a
				// negative long. For example, ValueHi -1 and ValueLo 0 give -4294967296.
				int      ValueHi = 0;

				ValueLo = HNFileAdapter.FAdpGetOpenTime(hFAdp, ref ValueHi);
				return (((long)ValueHi) << 32) + ValueLo;
			}
		}

		// Open file
		public PSSDKRES OpenFile(string lpFName)
		{
			// The path is marshalled as UTF-16 to the wide entry point, so non-ASCII file names
			// pass through unchanged.
			return HNFileAdapter.FAdpOpenFile(hFAdp, lpFName);
		}
		
		// Create file
		public PSSDKRES CreateFile(string lpFName)
		{
			return HNFileAdapter.FAdpCreateFile(hFAdp, lpFName);
		}

		// Close file
		public PSSDKRES CloseFile()
		{
			return HNFileAdapter.FAdpCloseFile(hFAdp);
		}

		// Synchronous send
		public PSSDKRES SyncSend(IntPtr pPacket, uint PacketSize)
		{
			// The packet bytes are only read through the pointer during this call, so the caller
			// owns that memory and must keep it valid until the call returns.
			return HNFileAdapter.FAdpSyncSend(hFAdp, pPacket, PacketSize);
		}

		public PSSDKRES SyncSendEx(IntPtr hPkt)
		{
			return HNFileAdapter.FAdpSyncSendEx(hFAdp, hPkt);
		}

		// Retrieves next packet from storage
		public PSSDKRES GetNextPacket(IntPtr hPkt)
		{
			// The caller supplies the packet handle that the native side fills. The PSSDKRES
			// result, not an exception, reports end of data or failure.
			return HNFileAdapter.FAdpGetNextPacket(hFAdp, hPkt);
		}		
		
		// Alias on RewindBuffer
		public PSSDKRES RewindFile()
		{
			// Forwards to the native rewind, so that reading through GetNextPacket can continue
			// from the position the native side resets to.
			return HNFileAdapter.FAdpRewindFile(hFAdp);
		}
		
		#region P/Invoke

		// Adapter creation
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpCreate();

		// Adapter destroying
		[DllImport("pssdk.dll")]
		static extern private uint FAdpDestroy(IntPtr hFAdp);

		// Adapter status
		[DllImport("pssdk.dll")]
		static extern private bool FAdpIsOpened(IntPtr hFAdp);

		// Filter
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpGetUserFilter(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetUserFilter(IntPtr hFAdp, IntPtr hUserFilter);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpGetUserFilterActive(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpSetUserFilterActive(IntPtr hFAdp, bool bActiveBpf);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpGetUseFastUserFilter(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpSetUseFastUserFilter(IntPtr hFAdp, bool bUseFastBpf);

		// Configuration
		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetMaxPacketSize(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpSetMaxPacketSize(IntPtr hFAdp, uint MaxPacketSize);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpGetAutoMode(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private bool FAdpSetAutoMode(IntPtr hFAdp, bool bIsAutoMode);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetSizeLimit(IntPtr hFAdp);
		
		[DllImport("pssdk.dll")]
		static extern private uint FAdpSetSizeLimit(IntPtr hFAdp, uint SizeLimit);

		[DllImport("pssdk.dll")]
		static extern private int FAdpGetMediumType(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpSetMediumType(IntPtr hFAdp, int MediumType);

		[DllImport("pssdk.dll")]
		static extern private int FAdpGetCapFormat(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpSetCapFormat(IntPtr hFAdp, int CapFormat);

		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpGetQueue(IntPtr hFAdp);

		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetQueue(IntPtr hFAdp, IntPtr hQue);

		// Statistics
		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetFileSize(IntPtr hFAdp, ref uint pHiValue);
		
		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetRecvCount(IntPtr hFAdp, ref uint pHiValue);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetAcceptCount(IntPtr hFAdp, ref uint pHiValue);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetRejectCount(IntPtr hFAdp, ref uint pHiValue);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetProcessCount(IntPtr hFAdp, ref uint pHiValue);

		[DllImport("pssdk.dll")]
		static extern private uint FAdpGetOpenTime(IntPtr hFAdp, ref int pHiValue);

		// Open file
		[DllImport("pssdk.dll", EntryPoint="FAdpOpenFileW", CharSet=CharSet.Unicode)]
		static extern private PSSDKRES FAdpOpenFile(IntPtr hFAdp, string lpFName);

		// Create file
		[DllImport("pssdk.dll", EntryPoint="FAdpCreateFileW", CharSet=CharSet.Unicode)]
		static extern private PSSDKRES FAdpCreateFile(IntPtr hFAdp, string lpFName);

		// Close file
		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpCloseFile(IntPtr hFAdp);

		// Synchronous send
		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpSyncSend(IntPtr hFAdp, IntPtr pPacket, uint PacketSize);

		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpSyncSendEx(IntPtr hFAdp, IntPtr hPkt);
		
		// Retrieves next packet from storage
		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpGetNextPacket(IntPtr hFAdp,	IntPtr hPkt);

		// Aliase on RewindBuffer
		[DllImport("pssdk.dll")]
		static extern private PSSDKRES FAdpRewindFile(IntPtr hFAdp);
		
		// Callback register
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetOnPacketRecv(IntPtr hFAdp, HNFileAdapter.CallBackOnPacketReceive
			pfOnPacketReceive, IntPtr Param);

		// Callback register
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetOnThreadBegin(IntPtr hFAdp, HNFileAdapter.CallBackOnThreadBegin
			pfOnThreadBegin, IntPtr Param);

		// Callback register
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetOnThreadEnd(IntPtr hFAdp, HNFileAdapter.CallBackOnThreadEnd
			pfOnThreadEnd, IntPtr Param);

		// Callback register
		[DllImport("pssdk.dll")]
		static extern private IntPtr FAdpSetOnFileClose(IntPtr hFAdp, HNFileAdapter.CallBackOnFileClose
			pfOnFileClose, IntPtr Param);
	
		#endregion

		#region Events
		public event OnThreadBeginEventHandler OnThreadBegin
		{
			// Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
			// cannot lose a handler in the read-modify-write of the backing delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { OnThreadBeginEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { OnThreadBeginEvent -= value; }
		}

		public event OnThreadEndEventHandler OnThreadEnd
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { OnThreadEndEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { OnThreadEndEvent -= value; }
		}

		public event OnPacketReceiveEventHandler OnPacketReceive
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { OnPacketReceiveEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { OnPacketReceiveEvent -= value; }
		}

		public event OnFileCloseEventHandler OnFileClose
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { OnFileCloseEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { OnFileCloseEvent -= value; }
		}
		
		// Events dispatcher
		private void DoOnThreadBegin(IntPtr Param, ref IntPtr ThParam)
		{
			// The null-conditional reads the backing field once, so a handler removed on another
			// thread cannot cause a null call. Because ThParam is passed by ref, a value a handler
			// assigns flows back to native code through the callback's ref parameter.
			OnThreadBeginEvent?.Invoke(this, ref ThParam);
		}

		private void DoOnThreadEnd(IntPtr Param, IntPtr ThParam)
		{
			// Handlers run inside the native callback itself, so the native caller cannot continue
			// until every subscriber has returned.
			OnThreadEndEvent?.Invoke(this, ThParam);
		}

		private void DoOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize)
		{
			// hPacket and pPacketData are native pointers passed through untouched. Handlers must
			// copy anything they need rather than keep the pointers after returning.
			OnPacketReceiveEvent?.Invoke(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		private void DoOnFileClose(IntPtr Param, IntPtr ThParam, uint Result)
		{
			// Result is the raw native value handed to subscribers without being converted to
			// PSSDKRES.
			OnFileCloseEvent?.Invoke(this, ThParam, Result);
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		// Release managed resources
		protected override void Dispose( bool disposing )
		{
			// Managed cleanup and native destruction happen only on an explicit Dispose. When
			// called from finalization, the class finalizer has already destroyed the handle.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// Zeroing the handle after destroying it stops the finalizer from destroying it a
				// second time. Later property calls then pass a zero handle instead of a freed
				// one.
				if(hFAdp != IntPtr.Zero)
				{
					HNFileAdapter.FAdpDestroy(hFAdp);
					hFAdp = IntPtr.Zero;
				}
			}
			// The base Component.Dispose raises its Disposed event and removes the component from
			// its site's container.
			base.Dispose( disposing );
		}
	}
}
