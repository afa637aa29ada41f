/*
 * Wraps a native adapter handle, hLbAdp, in a designer-friendly Component. Each property,
 * port-filter method and open/close call forwards that handle to a Module1 function and converts
 * the result: int flags become bool, and int codes become PSSDKRES. Incoming callbacks arrive at
 * the private DoOn* methods, whose signatures match the private CallBack* delegate types. Each
 * DoOn* method drops the leading Param, passes this as sender, casts an int direction to
 * HNLBDirection, and calls the matching raise_ method, which fires the public event. Both Dispose
 * paths end in FreeResources, which detaches the callbacks and calls LbAdpDestroy, at most once
 * per handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	public class HNLBAdapter : Component
	{
		/// <summary>
		/// The custom accessors combine or remove handlers in the private evThreadBegin field,
		/// which raise_OnThreadBegin reads. The other six events below follow the same pattern,
		/// each with its own ev* field.
		/// </summary>
		public event OnThreadBeginEventHandler OnThreadBegin
		{
			add
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)System.Delegate.Combine(this.evThreadBegin, value);
			}
			remove
			{
				this.evThreadBegin = (OnThreadBeginEventHandler)System.Delegate.Remove(this.evThreadBegin, value);
			}
		}

		public event OnThreadEndEventHandler OnThreadEnd
		{
			add
			{
				this.evThreadEnd = (OnThreadEndEventHandler)System.Delegate.Combine(this.evThreadEnd, value);
			}
			remove
			{
				this.evThreadEnd = (OnThreadEndEventHandler)System.Delegate.Remove(this.evThreadEnd, value);
			}
		}

		public event OnPacketReceiveEventHandler OnPacketReceive
		{
			add
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)System.Delegate.Combine(this.evPacketReceive, value);
			}
			remove
			{
				this.evPacketReceive = (OnPacketReceiveEventHandler)System.Delegate.Remove(this.evPacketReceive, value);
			}
		}

		public event OnConnectEventHandler OnConnect
		{
			add
			{
				this.evConnect = (OnConnectEventHandler)System.Delegate.Combine(this.evConnect, value);
			}
			remove
			{
				this.evConnect = (OnConnectEventHandler)System.Delegate.Remove(this.evConnect, value);
			}
		}

		public event OnDisconnectEventHandler OnDisconnect
		{
			add
			{
				this.evDisconnect = (OnDisconnectEventHandler)System.Delegate.Combine(this.evDisconnect, value);
			}
			remove
			{
				this.evDisconnect = (OnDisconnectEventHandler)System.Delegate.Remove(this.evDisconnect, value);
			}
		}

		public event OnTcpPktReceiveEventHandler OnTcpPktReceive
		{
			add
			{
				this.evTcpPktReceive = (OnTcpPktReceiveEventHandler)System.Delegate.Combine(this.evTcpPktReceive, value);
			}
			remove
			{
				this.evTcpPktReceive = (OnTcpPktReceiveEventHandler)System.Delegate.Remove(this.evTcpPktReceive, value);
			}
		}

		public event OnUdpPktReceiveEventHandler OnUdpPktReceive
		{
			add
			{
				this.evUdpPktReceive = (OnUdpPktReceiveEventHandler)System.Delegate.Combine(this.evUdpPktReceive, value);
			}
			remove
			{
				this.evUdpPktReceive = (OnUdpPktReceiveEventHandler)System.Delegate.Remove(this.evUdpPktReceive, value);
			}
		}

		/// <summary>
		/// A null value means there is no adapter, and IsValid reports exactly that. FreeResources
		/// resets it to null after destroying it.
		/// </summary>
		unsafe void* hLbAdp;
		/// <summary>
		/// These hold the managed wrappers whose Handle was handed to native code. The getters drop
		/// them as soon as the native side reports that no queue or filter is set.
		/// </summary>
		HNUserFilter userFilter;
		HNQueue receiveQueue;
		/// <summary>
		/// Each CallBack* field is paired with the event field of the same name. Its delegate type
		/// has the same shape as the corresponding DoOn* method.
		/// </summary>
		CallBackOnThreadBegin pfOnThreadBegin;
		OnThreadBeginEventHandler evThreadBegin;
		CallBackOnThreadEnd pfOnThreadEnd;
		OnThreadEndEventHandler evThreadEnd;
		CallBackOnPacketReceive pfOnPacketReceive;
		OnPacketReceiveEventHandler evPacketReceive;
		CallBackOnConnect pfOnConnect;
		OnConnectEventHandler evConnect;
		CallBackOnDisconnect pfOnDisconnect;
		OnDisconnectEventHandler evDisconnect;
		CallBackOnTcpPktReceive pfOnTcpPktReceive;
		OnTcpPktReceiveEventHandler evTcpPktReceive;
		CallBackOnUdpPktReceive pfOnUdpPktReceive;
		OnUdpPktReceiveEventHandler evUdpPktReceive;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The null-conditional invoke makes raising with no subscribers a no-op. Because ThParam
		/// is passed by ref, each handler sees what the previous handler assigned, and the last
		/// assignment flows back to the caller.
		/// </summary>
		public void raise_OnThreadBegin(object sender, ref System.IntPtr ThParam)
		{
			this.evThreadBegin?.Invoke(sender, ref ThParam);
		}

		public void raise_OnThreadEnd(object sender, System.IntPtr ThParam)
		{
			this.evThreadEnd?.Invoke(sender, ThParam);
		}

		/// <summary>
		/// Like the other raise_ methods, this passes every argument through unchanged.
		/// </summary>
		public void raise_OnPacketReceive(object sender, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, uint IncPacketSize)
		{
			this.evPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		public void raise_OnConnect(object sender, System.IntPtr ThParam, System.IntPtr hLBSession, System.IntPtr hLBHosts, HNLBDirection Direction)
		{
			this.evConnect?.Invoke(sender, ThParam, hLBSession, hLBHosts, Direction);
		}

		public void raise_OnDisconnect(object sender, System.IntPtr ThParam, System.IntPtr hLBSession, HNLBDirection Direction)
		{
			this.evDisconnect?.Invoke(sender, ThParam, hLBSession, Direction);
		}

		public void raise_OnTcpPktReceive(object sender, System.IntPtr ThParam, System.IntPtr hLBHosts, HNLBDirection Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength)
		{
			this.evTcpPktReceive?.Invoke(sender, ThParam, hLBHosts, Direction, Pid, hPacket, pData, DataLength);
		}

		public void raise_OnUdpPktReceive(object sender, System.IntPtr ThParam, System.IntPtr hLBHosts, HNLBDirection Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength)
		{
			this.evUdpPktReceive?.Invoke(sender, ThParam, hLBHosts, Direction, Pid, hPacket, pData, DataLength);
		}

		/// <summary>
		/// Disposes the designer container first and then tears down the native adapter. The native
		/// part is skipped when the handle is already null.
		/// </summary>
		unsafe private void FreeResources()
		{
			if (!(components == null))
			{
				components.Dispose();
			}
			if (!(this.hLbAdp == null))
			{
				// All seven callbacks are reset with zero arguments before LbAdpDestroy runs, so
				// the handle is still live while the setters use it.
				dorlaTor.PSSDK.Module1.LbAdpSetOnThreadBegin(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnThreadEnd(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnPacketRecv(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnConnect(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnDisconnect(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnTcpPacketRecv(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpSetOnUdpPacketRecv(this.hLbAdp, 0, 0);
				dorlaTor.PSSDK.Module1.LbAdpDestroy(this.hLbAdp);
				// Because the handle is cleared, a repeated call only re-disposes the container
				// and skips every native call.
				this.hLbAdp = null;
			}
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		[Browsable(false)]
		unsafe public bool IsValid
		{
			get
			{
				// Only a null check is made here. The other members do not consult IsValid and
				// pass the handle on as it is.
				return this.hLbAdp != null;
			}
		}

		unsafe public HNQueue ReceiveQueue
		{
			get
			{
				// The native side is queried on every read. If it reports a queue, the cached
				// managed wrapper is returned, not the native pointer. If it reports none, the
				// cache is cleared and null is returned.
				if (dorlaTor.PSSDK.Module1.LbAdpGetReceiveQueue(this.hLbAdp) != null)
				{
					return this.receiveQueue;
				}
				else
				{
					this.receiveQueue = null;
					return this.receiveQueue;
				}
			}
			set
			{
				// A non-null value is cached before its Handle is passed on. A null value sends
				// null to native code but leaves the cache untouched until the next read clears
				// it.
				if (!(value == null))
				{
					this.receiveQueue = value;
					System.IntPtr ptr = this.receiveQueue.Handle;
					dorlaTor.PSSDK.Module1.LbAdpSetReceiveQueue(this.hLbAdp, ptr.ToPointer());
				}
				else
				{
					dorlaTor.PSSDK.Module1.LbAdpSetReceiveQueue(this.hLbAdp, null);
				}
			}
		}

		unsafe public bool EthEmulation
		{
			get
			{
				// Native flags are ints, so any nonzero value reads as true and the setter writes
				// 1 or 0. Every bool property below uses the same mapping.
				return dorlaTor.PSSDK.Module1.LbAdpGetEthEmulation(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetEthEmulation(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool CalcCheckSum
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetCalcCheckSum(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetCalcCheckSum(this.hLbAdp, value? 1 : 0);
			}
		}

		[Browsable(false)]
		unsafe public HNUserFilter UserFilter
		{
			get
			{
				// Follows the same rule as ReceiveQueue. The cached HNUserFilter is returned only
				// while the native side still reports a filter.
				if (dorlaTor.PSSDK.Module1.LbAdpGetUserFilter(this.hLbAdp) != null)
				{
					return this.userFilter;
				}
				else
				{
					this.userFilter = null;
					return this.userFilter;
				}
			}
			set
			{
				// Setting null tells native code to drop the filter, and the cached reference is
				// cleared on the next read.
				if (!(value == null))
				{
					this.userFilter = value;
					System.IntPtr ptr = this.userFilter.Handle;
					dorlaTor.PSSDK.Module1.LbAdpSetUserFilter(this.hLbAdp, ptr.ToPointer());
				}
				else
				{
					dorlaTor.PSSDK.Module1.LbAdpSetUserFilter(this.hLbAdp, null);
				}
			}
		}

		unsafe public bool UserFilterActive
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetUserFilterActive(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetUserFilterActive(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool UseFastUserFilter
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetUseFastUserFilter(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetUseFastUserFilter(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool UseHighPrecisionTime
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetUseHighPrecisionTime(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetUseHighPrecisionTime(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public uint MaxThreadCount
		{
			get
			{
				// This is read-only. ThreadCount below can be both read and written.
				return dorlaTor.PSSDK.Module1.LbAdpGetMaxThreadCount(this.hLbAdp);
			}
		}

		unsafe public uint ThreadCount
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetThreadCount(this.hLbAdp);
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetThreadCount(this.hLbAdp, value);
			}
		}

		[Browsable(false)]
		unsafe public uint RecvCount32
		{
			get
			{
				// The 32-bit counters return the native uint unchanged. Browsable(false) hides
				// them from the designer's property grid.
				return dorlaTor.PSSDK.Module1.LbAdpGetRecvCount(this.hLbAdp, 0);
			}
		}

		[Browsable(false)]
		unsafe public uint AcceptCount32
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetAcceptCount(this.hLbAdp, 0);
			}
		}

		[Browsable(false)]
		unsafe public uint RejectCount32
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetRejectCount(this.hLbAdp, 0);
			}
		}

		[Browsable(false)]
		unsafe public uint ProcessCount32
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetProcessCount(this.hLbAdp, 0);
			}
		}

		[Browsable(false)]
		unsafe public uint LostCount32
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetLostCount(this.hLbAdp, 0);
			}
		}

		unsafe public bool CaptureTcp
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetCaptureTcp(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetCaptureTcp(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool CaptureUdp
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetCaptureUdp(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetCaptureUdp(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool UseTcpPortFilters
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetUseTcpPortFilters(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetUseTcpPortFilters(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public bool UseUdpPortFilters
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetUseUdpPortFilters(this.hLbAdp) != 0;
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetUseUdpPortFilters(this.hLbAdp, value? 1 : 0);
			}
		}

		unsafe public uint PacketPool
		{
			get
			{
				return dorlaTor.PSSDK.Module1.LbAdpGetPacketPool(this.hLbAdp);
			}
			set
			{
				dorlaTor.PSSDK.Module1.LbAdpSetPacketPool(this.hLbAdp, value);
			}
		}

		unsafe public PSSDKRES OpenAdapter()
		{
			// The native int is cast to PSSDKRES without a range check, so a code with no named
			// member comes through as a raw enum value.
			return (PSSDKRES)dorlaTor.PSSDK.Module1.LbAdpOpenAdapter(this.hLbAdp);
		}

		unsafe public PSSDKRES CloseAdapter()
		{
			return (PSSDKRES)dorlaTor.PSSDK.Module1.LbAdpCloseAdapter(this.hLbAdp);
		}

		unsafe public PSSDKRES UpdateUserStatistics()
		{
			return (PSSDKRES)dorlaTor.PSSDK.Module1.LbAdpUpdateUserStatistics(this.hLbAdp);
		}

		unsafe public void AddFilterTcpPort(ushort Port, HNLBPortFilter PortType)
		{
			// The HNLBPortFilter value is widened to uint for the native call. The removal methods
			// below identify the filter by port alone.
			dorlaTor.PSSDK.Module1.LbAdpAddFilterTcpPort(this.hLbAdp, Port, (uint)PortType);
		}

		unsafe public void RemoveFilterTcpPort(ushort Port)
		{
			dorlaTor.PSSDK.Module1.LbAdpRemoveFilterTcpPort(this.hLbAdp, Port);
		}

		unsafe public void RemoveAllTcpPortFilters()
		{
			dorlaTor.PSSDK.Module1.LbAdpRemoveAllTcpPortFilters(this.hLbAdp);
		}

		unsafe public void AddFilterUdpPort(ushort Port, HNLBPortFilter PortType)
		{
			dorlaTor.PSSDK.Module1.LbAdpAddFilterUdpPort(this.hLbAdp, Port, (uint)PortType);
		}

		unsafe public void RemoveFilterUdpPort(ushort Port)
		{
			dorlaTor.PSSDK.Module1.LbAdpRemoveFilterUdpPort(this.hLbAdp, Port);
		}

		unsafe public void RemoveAllUdpPortFilters()
		{
			dorlaTor.PSSDK.Module1.LbAdpRemoveAllUdpPortFilters(this.hLbAdp);
		}

		/// <summary>
		/// Adapts the CallBackOnThreadBegin shape: Param is ignored, this becomes the sender, and
		/// ThParam stays by ref so a handler's assignment reaches whoever invoked this method.
		/// </summary>
		private void DoOnThreadBegin(System.IntPtr Param, ref System.IntPtr ThParam)
		{
			this.raise_OnThreadBegin(this, ref ThParam);
		}

		private void DoOnThreadEnd(System.IntPtr Param, System.IntPtr ThParam)
		{
			this.raise_OnThreadEnd(this, ThParam);
		}

		private void DoOnPacketReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, uint IncPacketSize)
		{
			this.raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		private void DoOnConnect(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, System.IntPtr hLBHosts, int Direction)
		{
			// The int direction is cast unchecked: a value of 1 becomes (HNLBDirection)1 whether
			// or not a member has that value. The other DoOn* methods do the same.
			this.raise_OnConnect(this, ThParam, hLBSession, hLBHosts, (HNLBDirection)Direction);
		}

		private void DoOnDisconnect(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, int Direction)
		{
			this.raise_OnDisconnect(this, ThParam, hLBSession, (HNLBDirection)Direction);
		}

		private void DoOnTcpPktReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, int Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength)
		{
			this.raise_OnTcpPktReceive(this, ThParam, hLBSession, (HNLBDirection)Direction, Pid, hPacket, pData, DataLength);
		}

		private void DoOnUdpPktReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBHosts, int Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength)
		{
			this.raise_OnUdpPktReceive(this, ThParam, hLBHosts, (HNLBDirection)Direction, Pid, hPacket, pData, DataLength);
		}

		/// <summary>
		/// FreeResources runs on Dispose and on the finalizer path. The finally block ensures
		/// base.Dispose still runs if native cleanup throws.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					FreeResources();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				// On the finalizer path FreeResources also disposes the container before
				// base.Dispose(false) runs. If FreeResources throws here, base.Dispose(false) is
				// not reached.
				FreeResources();
				base.Dispose(false);
			}
		}

		/// <summary>
		/// These are the callback shapes. Direction comes in as a raw int, and the leading Param is
		/// discarded by every DoOn* method.
		/// </summary>
		private unsafe delegate void CallBackOnThreadBegin(System.IntPtr Param, ref System.IntPtr ThParam);
		private unsafe delegate void CallBackOnThreadEnd(System.IntPtr Param, System.IntPtr ThParam);
		private unsafe delegate void CallBackOnPacketReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hPacket, System.IntPtr pPacketData, uint IncPacketSize);
		private unsafe delegate void CallBackOnConnect(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, System.IntPtr hLBHosts, int Direction);
		private unsafe delegate void CallBackOnDisconnect(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, int Direction);
		private unsafe delegate void CallBackOnTcpPktReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBSession, int Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength);
		private unsafe delegate void CallBackOnUdpPktReceive(System.IntPtr Param, System.IntPtr ThParam, System.IntPtr hLBHosts, int Direction, int Pid, System.IntPtr hPacket, System.IntPtr pData, uint DataLength);
	}
}
