/*
 * Wraps a native packet queue handle held in hQue, forwarding each property and method to a
 * Module1 function. Integer results are cast to PSSDKRES, and flags are turned into bool. Items
 * are taken and given back by handle through the Get_/Return_ pairs for free and full items, and
 * the Get_ calls take a timeout in milliseconds. The private Do methods match the native callback
 * signatures, drop Param, and raise the matching public event with this component as sender.
 * Disposing clears all five native callbacks, destroys the handle and nulls it, after which
 * IsValid reports false.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// Summary description for HNQueue.
	/// </summary>
	public class HNQueue : System.ComponentModel.Component
	{
		/// <summary>
		/// Null means no native queue exists. Every Module1 call passes this handle as is, whatever
		/// its value.
		/// </summary>
		unsafe private void* hQue=null;

		/// <summary>
		/// ThParam is passed by reference so that a value a handler assigns is written back to the
		/// caller.
		/// </summary>
		private delegate void CallBackOnThreadBegin(
			IntPtr Param, 
			ref IntPtr ThParam
			);

		private CallBackOnThreadBegin pfOnThreadBegin;

		public event OnThreadBeginEventHandler OnThreadBegin;

		public void raise_OnThreadBegin(System.Object sender, ref IntPtr ThParam)
		{
			if ((OnThreadBegin != null))
			{
				// If several handlers are attached, ThParam holds whatever the last handler left
				// in it.
				OnThreadBegin(sender, ref ThParam);
			}
		}

		private delegate void CallBackOnThreadEnd(
			IntPtr Param, 
			IntPtr ThParam
			);

		private CallBackOnThreadEnd pfOnThreadEnd;

		public event OnThreadEndEventHandler OnThreadEnd;

		public void raise_OnThreadEnd(System.Object sender, IntPtr ThParam)
		{
			if ((OnThreadEnd != null))
			{
				OnThreadEnd(sender, ThParam);
			}
		}

		private delegate void CallBackOnPacketReceive(
			IntPtr Param,
			IntPtr ThParam,
			IntPtr hPacket,
			IntPtr pPacketData,
			UInt32 IncPacketSize
			);

		private CallBackOnPacketReceive pfOnPacketReceive;

		public event OnPacketReceiveEventHandler OnPacketReceive;

		/// <summary>
		/// The null check lets the event be raised safely when no handler is attached; the other
		/// raise_ methods work the same way.
		/// </summary>
		public void raise_OnPacketReceive(System.Object sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, UInt32 IncPacketSize)
		{
			if ((OnPacketReceive != null))
			{
				OnPacketReceive(sender, ThParam, hPacket, pPacketData, IncPacketSize);
			}
		}

		private delegate void CallBackOnPacketsReceive(
			IntPtr Param,
			IntPtr ThParam,
			IntPtr hPackets,
			UInt32 Count
			);

		private CallBackOnPacketsReceive pfOnPacketsReceive;

		public event OnPacketsReceiveEventHandler OnPacketsReceive;

		public void raise_OnPacketsReceive(System.Object sender, IntPtr ThParam, IntPtr hPackets, UInt32 Count)
		{
			if ((OnPacketsReceive != null))
			{
				OnPacketsReceive(sender, ThParam, hPackets, Count);
			}
		}

		private delegate void CallBackOnDeleteItems(
			IntPtr Param
			);

		private CallBackOnDeleteItems pfOnDeleteItems;

		public event OnDeleteItemsEventHandler OnDeleteItems;

		public void raise_OnDeleteItems(System.Object sender)
		{
			if ((OnDeleteItems != null))
			{
				OnDeleteItems(sender);
			}
		}
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HNQueue()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Disposes the designer container first, then tears down the native queue if one exists.
		/// </summary>
		unsafe private void DisposeInternal()
		{
			System.ComponentModel.Container inst = components;
			if (inst != null)
			{
				inst.Dispose();
			}
			if (hQue != null)
			{
				// remove event handlers
				Module1.QueSetOnThreadBegin(hQue, 0, 0);
				// All five callbacks are cleared before QueDestroy, so the native side holds none
				// that point back into this object when it is destroyed.
				Module1.QueSetOnThreadEnd(hQue, 0, 0);
				Module1.QueSetOnPacketRecv(hQue, 0, 0);
				Module1.QueSetOnPacketsRecv(hQue, 0, 0);
				Module1.QueSetOnDeleteItems(hQue, 0, 0);
				Module1.QueDestroy(hQue);
				// Nulling the handle makes IsValid false and stops a second call from destroying
				// the queue again.
				hQue = null;
			}
		}
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				return hQue != null;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe IntPtr Handle
		{
			get
			{
				return (IntPtr)hQue;
			}
		}

		/// <summary>
		/// No range check is done here; the value goes straight to the native setter.
		/// </summary>
		public unsafe UInt32 ItemsCount
		{
			get
			{
				return Module1.QueGetItemsCount(hQue);
			}
			set
			{
				Module1.QueSetItemsCount(hQue,value);
			}
		}

		public unsafe UInt32 MaxPacketSize
		{
			get
			{
				return Module1.QueGetMaxPacketSize(hQue);
			}
			set
			{
				Module1.QueSetMaxPacketSize(hQue, value);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe UInt64 AllocatedSize
		{
			get
			{
				return Module1.QueGetAllocatedSize(hQue);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe UInt32 FreeCount
		{
			get
			{
				return Module1.QueGetFreeCount(hQue);
			}
		}

		[System.ComponentModel.Browsable(false)]
		public unsafe UInt32 FullCount
		{
			get
			{
				return Module1.QueGetFullCount(hQue);
			}
		}

		public unsafe bool OrderingById
		{
			get
			{
				return Module1.QueGetOrderingById(hQue) != 0;
			}
			set
			{
				// The flag is passed as 1 or 0, and the getter treats any nonzero value as true.
				Module1.QueSetOrderingById(hQue, 
					value == true ? 1 : 0
					);
			}
		}

		public unsafe bool ReceiveManyAtOnce
		{
			get
			{
				return Module1.QueGetReceiveManyAtOnce(hQue) != 0;
			}
			set
			{
				Module1.QueSetReceiveManyAtOnce(hQue,
					value == true ? 1 : 0
					);
			}
		}

		unsafe public PSSDKRES AllocItems()
		{
			// The native code is cast unchecked, so a code with no PSSDKRES member still comes
			// back as a raw enum value.
			return (PSSDKRES)Module1.QueAllocItems(hQue);
		}

		unsafe public PSSDKRES FreeItems()
		{
			return (PSSDKRES)Module1.QueFreeItems(hQue);
		}

		unsafe public PSSDKRES Start()
		{
			return (PSSDKRES)Module1.QueStart(hQue);
		}

		unsafe public PSSDKRES Stop()
		{
			return (PSSDKRES)Module1.QueStop(hQue);
		}

		unsafe public bool IsStarted()
		{
			return Module1.QueIsStarted(hQue) == 0 ? false : true;
		}

		unsafe public IntPtr Get_FreeItem(
			Int32 Milliseconds
			)
		{
			// Milliseconds is cast to uint, so -1 becomes 4294967295.
			return new IntPtr(
				Module1.QueGetFreeItem(hQue, (uint)Milliseconds)
				);
		}

		unsafe public void Return_FreeItem(IntPtr hPacket)
		{
			// The handle is passed to native code as a raw pointer.
			Module1.QueReturnFreeItem(hQue, hPacket.ToPointer());
		}

		unsafe public IntPtr Get_FullItem(
			Int32 Milliseconds
			)
		{
			return new IntPtr(
				Module1.QueGetFullItem(hQue, (uint)Milliseconds)
				);
		}

		unsafe public void Return_FullItem(IntPtr hPacket)
		{
			Module1.QueReturnFullItem(hQue, hPacket.ToPointer());
		}

		unsafe public bool UnblockWaitFree()
		{
			// True when the native call returns nonzero.
			return Module1.QueUnblockWaitFree(hQue) == 0 ? false : true;
		}

		unsafe public bool UnblockWaitFull()
		{
			return Module1.QueUnblockWaitFull(hQue) == 0 ? false : true;
		}

		private void DoOnThreadBegin(IntPtr Param, ref IntPtr ThParam)
		{
			// Param is ignored, and handlers receive this component as sender.
			raise_OnThreadBegin(this, ref ThParam);
		}

		private void DoOnThreadEnd(IntPtr Param, IntPtr ThParam)
		{
			raise_OnThreadEnd(this, ThParam);
		}

		private void DoOnPacketReceive(
			IntPtr Param,
			IntPtr ThParam,
			IntPtr hPacket,
			IntPtr pPacketData,
			UInt32 IncPacketSize
			)
		{
			raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		private void DoOnPacketsReceive(
			IntPtr Param,
			IntPtr ThParam,
			IntPtr hPackets,
			UInt32 Count
			)
		{
			raise_OnPacketsReceive(this, ThParam, hPackets, Count);
		}

		private void DoOnDeleteItems(
			IntPtr Param
			)
		{
			raise_OnDeleteItems(this);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
		protected override void Dispose(System.Boolean disposing)
		{
			// Only the disposing path calls DisposeInternal, and base.Dispose runs even if
			// DisposeInternal throws. The finalizer path goes straight to the base.
			if (disposing)
			{
				try
				{
					DisposeInternal();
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
	}
}
