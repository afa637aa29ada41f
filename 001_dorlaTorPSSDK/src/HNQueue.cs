using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Owns a native packet queue created in the constructor. Receive and thread-lifecycle
	/// notifications arrive from native threads as the events declared below.
	/// </summary>
	public class HNQueue : System.ComponentModel.Component
	{
		#region API
		#region Packets queue functions from pssdk.dll
		[DllImport("pssdk.dll")]
		private static extern IntPtr QueCreate();

		[DllImport("pssdk.dll")]
		private static extern int QueDestroy( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern uint QueGetMaxPacketSize( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern uint QueSetMaxPacketSize( IntPtr hQue, uint MaxPacketSize );

		[DllImport("pssdk.dll")]
		private static extern uint QueGetItemsCount( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern uint QueSetItemsCount( IntPtr hQue, uint ItemsCount );

		[DllImport("pssdk.dll")]
		private static extern UIntPtr QueGetAllocatedSize( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern uint QueGetFreeCount( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern uint QueGetFullCount( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern int QueAllocItems( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern int QueFreeItems( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueGetFreeItem( IntPtr hQue, int Milliseconds );

		[DllImport("pssdk.dll")]
		private static extern void QueReturnFreeItem( IntPtr hQue, IntPtr hPkt );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueGetFullItem( IntPtr hQue, int Milliseconds );

		[DllImport("pssdk.dll")]
		private static extern void QueReturnFullItem( IntPtr hQue, IntPtr hPkt );

		[DllImport("pssdk.dll")]
		private static extern bool QueUnblockWaitFree( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern bool QueUnblockWaitFull( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern int QueStart( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern int QueStop( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern bool QueIsStarted( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueSetOnThreadBegin( IntPtr hQue, CallBackOnThreadBegin pfOnThreadBegin, IntPtr Param );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueSetOnThreadEnd( IntPtr hQue, CallBackOnThreadEnd pfOnThreadEnd, IntPtr Param );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueSetOnDeleteItems( IntPtr hQue, CallBackOnDeleteItems pfOnDeleteItems, IntPtr Param );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueSetOnPacketRecv( IntPtr hQue, CallBackOnPacketReceive pfOnPacketReceive, IntPtr Param );

		[DllImport("pssdk.dll")]
		private static extern bool QueGetOrderingById( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern bool QueSetOrderingById( IntPtr hQue, bool OrderingById );

		[DllImport("pssdk.dll")]
		private static extern uint QueGetFreeItems( IntPtr hQue, uint Milliseconds, IntPtr[] pPackets, uint Count );

		[DllImport("pssdk.dll")]
		private static extern void  QueReturnFreeItems( IntPtr hQue, IntPtr[] pPackets, uint Count );

		[DllImport("pssdk.dll")]
		private static extern uint  QueGetFullItems( IntPtr hQue, uint Milliseconds, IntPtr[] pPackets, uint Count );

		[DllImport("pssdk.dll")]
		private static extern void  QueReturnFullItems( IntPtr hQue, IntPtr[] pPackets, uint Count );

		[DllImport("pssdk.dll")]
		private static extern bool QueGetReceiveManyAtOnce( IntPtr hQue );

		[DllImport("pssdk.dll")]
		private static extern bool QueSetReceiveManyAtOnce( IntPtr hQue, bool bReceiveManyAtOnce );

		[DllImport("pssdk.dll")]
		private static extern IntPtr QueSetOnPacketsRecv( IntPtr hQue, CallBackOnPacketsReceive pfOnPacketsReceive, IntPtr Param );
		#endregion
		#endregion

		#region Delegates
		private delegate void CallBackOnDeleteItems( IntPtr Param );

		private delegate void CallBackOnPacketReceive( IntPtr Param, IntPtr ThParam,
		                                               IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize );
   
		private delegate void CallBackOnPacketsReceive( IntPtr Param, IntPtr ThParam, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] IntPtr[] hPackets, uint Count );

		private delegate void CallBackOnThreadBegin( IntPtr Param, ref IntPtr ThParam );

		private delegate void CallBackOnThreadEnd( IntPtr Param, IntPtr ThParam );
		#endregion

		#region Member data
		private	IntPtr					hQue = IntPtr.Zero;		// Queue handle
		/// <summary>
		/// These delegates are kept in fields because native code holds function pointers to them.
		/// Without a managed reference the garbage collector could reclaim them while the queue can
		/// still call back.
		/// </summary>
		private	CallBackOnThreadBegin	pfOnThreadBegin;		// Delegate for OnThreadBegin event
		private	CallBackOnThreadEnd		pfOnThreadEnd;			// Delegate for OnThreadEnd event
		private	CallBackOnPacketReceive	pfOnPacketReceive;		// Delegate for OnPacketReceive event
		private	CallBackOnPacketsReceive pfOnPacketsReceive;	// Delegate for OnPacketsReceive event
		private	CallBackOnDeleteItems	pfOnDeleteItems;		// Delegate for OnDeleteItems event
		#endregion

		#region Event Handling
        public event OnThreadBeginEventHandler OnThreadBegin;
        public event OnThreadEndEventHandler OnThreadEnd;
        public event OnPacketReceiveEventHandler OnPacketReceive;
        public event OnPacketsReceiveEventHandler OnPacketsReceive;
        public event OnDeleteItemsEventHandler OnDeleteItems;
		#endregion

		#region Constructors
		public HNQueue()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			//
			// Call QueCreate() function.
			//
			hQue = HNQueue.QueCreate();
			// If creation fails, hQue stays zero, no callbacks are registered, and IsValid reports
			// false.
			if ( hQue != IntPtr.Zero )
			{
				//
				// Create delegates for packets queue events.
				//
				this.pfOnThreadBegin	= new CallBackOnThreadBegin( DoOnThreadBegin );
				// Each delegate is stored before its pointer is handed to native code, so it is
				// reachable for as long as this object lives.
				this.pfOnThreadEnd		= new CallBackOnThreadEnd( DoOnThreadEnd );
				this.pfOnPacketReceive	= new CallBackOnPacketReceive( DoOnPacketReceive );
				this.pfOnPacketsReceive	= new CallBackOnPacketsReceive( DoOnPacketsReceive );
				this.pfOnDeleteItems	= new CallBackOnDeleteItems( DoOnDeleteItems );

				//
				// Set event handlers for packets queue.
				//
				HNQueue.QueSetOnThreadBegin( hQue, this.pfOnThreadBegin, IntPtr.Zero );
				// The same delegate instances assigned above are passed here. Creating new
				// delegates inline would leave nothing holding them alive.
				HNQueue.QueSetOnThreadEnd( hQue, this.pfOnThreadEnd, IntPtr.Zero );
				HNQueue.QueSetOnPacketRecv( hQue, this.pfOnPacketReceive, IntPtr.Zero );
				HNQueue.QueSetOnPacketsRecv( hQue, this.pfOnPacketsReceive, IntPtr.Zero );
				HNQueue.QueSetOnDeleteItems( hQue, this.pfOnDeleteItems, IntPtr.Zero );
			}
		}


		// Destructor
		~HNQueue()
		{
			// Call QueDestroy() in case it was not called.
			if ( hQue != IntPtr.Zero )
				HNQueue.QueDestroy( hQue );
		}
		#endregion

		#region System.ComponentModel.Component
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if ( hQue != IntPtr.Zero )
				{
					HNQueue.QueDestroy( hQue );
					hQue = IntPtr.Zero;
				}
			}
			base.Dispose( disposing );
		}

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
		#endregion

		#region Properties
		//
		//	Valid handle
		//
		[Browsable(false)]
		public bool IsValid { get { return hQue != IntPtr.Zero; } }

		//
		//	Handle
		//
		[Browsable(false)]
		public IntPtr Handle { get { return hQue; } }

		//
		//	Number of allocated items in queue
		//
		public uint ItemsCount
		{
			get
			{
				// Counts and settings read straight from the native queue on every access; nothing
				// is cached here.
				return HNQueue.QueGetItemsCount( hQue );
			}
			set
			{
				// The native call's return value is discarded, so the setter gives no indication
				// of whether the change took effect.
				HNQueue.QueSetItemsCount( hQue, value );
			}
		}

		//
		//	Maximum packet size in queue
		//
		public uint MaxPacketSize
		{
			get
			{
				return HNQueue.QueGetMaxPacketSize( hQue );
			}
			set
			{
				// As with ItemsCount, the native result is ignored.
				HNQueue.QueSetMaxPacketSize( hQue, value );
			}
		}

		//
		//	Total allocated size for queue items
		//
		[Browsable(false)]
		public ulong AllocatedSize { get { return HNQueue.QueGetAllocatedSize( hQue ).ToUInt64(); } }

		//
		//	Number of free items
		//
		[Browsable(false)]
		public uint FreeCount { get { return HNQueue.QueGetFreeCount( hQue ); } }

		//
		//	Number of full items
		//
		[Browsable(false)]
		public uint FullCount { get { return HNQueue.QueGetFullCount( hQue ); } }

		//
		//	Gets or sets a value indicating whether packets in queue should be ordered by their Id.
		//
		public bool OrderingById
		{
			get
			{
				return HNQueue.QueGetOrderingById( hQue );
			}
			set
			{
				// The native return value is not surfaced; read the property back to confirm the
				// change.
				HNQueue.QueSetOrderingById( hQue, value );
			}
		}

		//
		//	Gets or sets whether queue should receive many packets on a single OnPacketsReceive event
		//
		public bool ReceiveManyAtOnce
		{
			get
			{
				return HNQueue.QueGetReceiveManyAtOnce( hQue );
			}
			set
			{
				// Decides which receive path the queue uses, so OnPacketsReceive or
				// OnPacketReceive is the event that matters.
				HNQueue.QueSetReceiveManyAtOnce( hQue, value );
			}
		}
		#endregion

		#region Public methods
		//
		//	Allocates Items in packets queue.
		//
		public PSSDKRES AllocItems() { return (PSSDKRES)HNQueue.QueAllocItems( hQue ); }

		//
		//	Deallocates items in packets queue.
		//
		public PSSDKRES FreeItems() { return (PSSDKRES)HNQueue.QueFreeItems( hQue ); }

		//
		//	Starts all threads inside packets queue.
        //
		public PSSDKRES Start() { return (PSSDKRES)HNQueue.QueStart( hQue ); }

		//
		//	Stops all threads inside packets queue.
		//
		public PSSDKRES Stop() { return (PSSDKRES)HNQueue.QueStop( hQue ); }

		//
		//	Returns True if packets queue is started.
		//
		public bool IsStarted() { return HNQueue.QueIsStarted( hQue ); }

		//
		//	Gets the free packet from the queue.
		//
		public IntPtr Get_FreeItem( int Milliseconds ) { return HNQueue.QueGetFreeItem( hQue, Milliseconds ); }

		//
		//	Returns free packet to the queue.
		//
		public void Return_FreeItem( IntPtr hPacket ) { HNQueue.QueReturnFreeItem( hQue, hPacket ); }

		//
		//	Gets full packet from the queue.
		//
		public IntPtr Get_FullItem( int Milliseconds ) { return HNQueue.QueGetFullItem( hQue, Milliseconds ); }

		//
		//	Returns full packet to the queue.
		//
		public void Return_FullItem( IntPtr hPacket ) { HNQueue.QueReturnFullItem( hQue, hPacket ); }

		//
		//	Unblocks any other thread that waits for free packet of Get_FreeItem method.
		//
		public bool UnblockWaitFree() { return HNQueue.QueUnblockWaitFree( hQue ); }

		//
		//	Unblocks any other thread that waits for full packet of Get_FullItem method.
		//
		public bool UnblockWaitFull() { return HNQueue.QueUnblockWaitFull( hQue ); }

		//
		//	Gets many free packets from the queue.
		//
		public PSSDKRES GetFreeItems( uint Milliseconds, IntPtr[] pPackets, uint Count ) { return (PSSDKRES)HNQueue.QueGetFreeItems( hQue, Milliseconds, pPackets, Count ); }

		//
		//	Returns many free packets to the queue.
		//
		public void     ReturnFreeItems( IntPtr[] pPackets, uint Count ) { HNQueue.QueReturnFreeItems( hQue, pPackets, Count ); }

		//
		//	Gets many full packets from the queue.
		//
		public PSSDKRES GetFullItems( uint Milliseconds, IntPtr[] pPackets, uint Count ) { return (PSSDKRES)HNQueue.QueGetFullItems( hQue, Milliseconds, pPackets, Count ); }

		//
		//	Returns many full packets to the queue.
		//
		public void     ReturnFullItems( IntPtr[] pPackets, uint Count ) { HNQueue.QueReturnFullItems( hQue, pPackets, Count ); }
		#endregion

		#region Callbacks
		/// <summary>
		/// Runs on the native thread being started, not on the UI thread. Handlers that touch
		/// Windows Forms controls must marshal themselves.
		/// </summary>
		private void DoOnThreadBegin( System.IntPtr Param, ref System.IntPtr ThParam )
		{
			// With no subscriber the call returns immediately and ThParam is left as native code
			// passed it.
			OnThreadBegin?.Invoke( this, ref ThParam );
		}
      
		/// <summary>
		/// Receives the per-thread value that was set in OnThreadBegin for the same thread.
		/// </summary>
		private void DoOnThreadEnd(System.IntPtr Param, System.IntPtr ThParam)
		{
			OnThreadEnd?.Invoke( this, ThParam );
		}

		private void DoOnPacketReceive( System.IntPtr Param, System.IntPtr ThParam,
		                                System.IntPtr hPacket, System.IntPtr pPacketData, uint IncPacketSize )
		{
			// Raised on a queue worker thread. The handles and data pointers are native memory
			// that is valid only while native code lends them.
			OnPacketReceive?.Invoke( this, ThParam, hPacket, pPacketData, IncPacketSize );
		}
      
		/// <summary>
		/// The array is marshalled from native code, and Count gives the number of handles to use.
		/// </summary>
		private void DoOnPacketsReceive( System.IntPtr Param, System.IntPtr ThParam, System.IntPtr[] hPackets, uint Count )
		{
			OnPacketsReceive?.Invoke( this, ThParam, hPackets, Count );
		}
      
		private void DoOnDeleteItems( System.IntPtr Param )
		{
			// Param is not forwarded; subscribers receive only this queue as sender.
			OnDeleteItems?.Invoke( this );
		}
		#endregion
	};
};
