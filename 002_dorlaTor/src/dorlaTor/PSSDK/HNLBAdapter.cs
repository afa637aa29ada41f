using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace dorlaTor.PSSDK
{
	/// <summary>
	///    Load Balancer Adapter.
	///    To capture all traffic passing through the computer
	///    the LoadBalancer must process all incoming packets and
	///    process it with load balancing algorithm. 
	///    It includes recognition of protocol, calculate hash for TCP/IP session and assign session 
	///    to thread and return packet to operation system. 
	///    All additional processing must be done in other threads.
	///    HNLBAdapter class provides control of load balancing driver session
	/// </summary>
	public class HNLBAdapter : System.ComponentModel.Component
	{
		// prototypes for data processing callback functions
		private delegate void CallBackOnThreadBegin(IntPtr Param, ref IntPtr ThParam);
		/// <summary>
		/// Param is the value registered with the driver next to each callback. The DoOn* proxies
		/// below drop it and pass this object as sender.
		/// </summary>
		private delegate void CallBackOnThreadEnd(IntPtr Param, IntPtr ThParam);
		private delegate void CallBackOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
		private delegate void CallBackOnConnect(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, IntPtr hLBHosts, int Direction);
		private delegate void CallBackOnDisconnect(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, int Direction);
		private delegate void CallBackOnTcpPktReceive(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, int Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength);
		private delegate void CallBackOnUdpPktReceive(IntPtr Param, IntPtr ThParam, IntPtr hLBHosts, int Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength);
        
		// pointer to load balancer adapter structure 
		private unsafe void*            hLbAdp = null;
        private HNUserFilter            userFilter = null;
    	private HNQueue                 receiveQueue = null;

		// delegate of callback procedures
		private CallBackOnThreadBegin   pfOnThreadBegin = null;
		/// <summary>
		/// A delegate handed to native code must stay referenced in a field like the pf* ones for
		/// as long as the driver may call it. If the collector reclaims it, the driver is left
		/// holding a dead function pointer.
		/// </summary>
		private OnThreadBeginEventHandler   evThreadBegin = null;

		private CallBackOnThreadEnd     pfOnThreadEnd = null;
		private OnThreadEndEventHandler     evThreadEnd = null;

		private CallBackOnPacketReceive pfOnPacketReceive = null;
		private OnPacketReceiveEventHandler evPacketReceive = null;

		private CallBackOnConnect       pfOnConnect = null;
		private OnConnectEventHandler       evConnect = null;

		private CallBackOnDisconnect    pfOnDisconnect = null;
		private OnDisconnectEventHandler    evDisconnect = null;

		private CallBackOnTcpPktReceive pfOnTcpPktReceive = null;
		private OnTcpPktReceiveEventHandler evTcpPktReceive = null;

		private CallBackOnUdpPktReceive pfOnUdpPktReceive = null;
		private OnUdpPktReceiveEventHandler evUdpPktReceive = null;
    
		#region Events and event proxy methods
		/// <summary>
		/// Call-back procedure which is envocating at thread initialization.
		/// </summary>
		public event OnThreadBeginEventHandler OnThreadBegin
		{
			add {
				// The handlers live in a private field so that the raise_ methods can test for no
				// subscribers and invoke the delegate directly.
				evThreadBegin += value;
			}
			remove {
				evThreadBegin -= value;
			}
		}

		/// <summary>
		/// Raise OnThreadBegin event.
		/// </summary>
		public void raise_OnThreadBegin(object sender, ref IntPtr ThParam) 
		{
			// With no subscribers the callback is dropped. ThParam is passed by ref so a handler
			// can replace the per-thread value. Every later callback receives a ThParam argument,
			// and with several handlers each one sees the value left by the one before.
			evThreadBegin?.Invoke(sender, ref ThParam);
		}

		/// <summary>
		/// Call-back procedure wich is envocating at thread deinitialization.
		/// </summary>
		public event  OnThreadEndEventHandler OnThreadEnd
		{
			add {
				evThreadEnd += value;
			}
			remove {
				evThreadEnd -= value;
			}
		}

		/// <summary>
		/// Raise OnThreadEnd event.
		/// </summary>
		public void raise_OnThreadEnd(object sender, IntPtr ThParam) 
		{
			// If nobody subscribed, thread teardown raises nothing, and any per-thread state set
			// in OnThreadBegin must be released elsewhere.
			evThreadEnd?.Invoke(sender, ThParam);
		}

		/// <summary>
		/// Call-back procedure which is envocating after packet receiving from driver.
		/// </summary>
		public event OnPacketReceiveEventHandler OnPacketReceive
		{	
			add {
				evPacketReceive += value;
			}
			remove {
				evPacketReceive -= value;
			}
		}

		/// <summary>
		/// Raise OnPacketReceive event.
		/// </summary>
		public void raise_OnPacketReceive(object sender, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize) 
		{
			evPacketReceive?.Invoke(sender, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		/// <summary>
		/// Call-back procedure which is  is envocating at TCP session connection initiation.
		/// </summary>
		public event OnConnectEventHandler OnConnect
		{
			add {
				evConnect += value;
			}
			remove {
				evConnect -= value;
			}
		}

		/// <summary>
		/// Raise OnConnect event.
		/// </summary>
		public void raise_OnConnect(object sender, IntPtr ThParam, IntPtr hLBSession, IntPtr hLBHosts, HNLBDirection Direction) 
		{
			evConnect?.Invoke(sender, ThParam, hLBSession, hLBHosts, Direction);
		}

		/// <summary>
		/// Call-back procedure which is envocating at TCP session connection termination.
		/// </summary>
		public event OnDisconnectEventHandler OnDisconnect
		{
			add {
				evDisconnect += value;
			}
			remove {
				evDisconnect -= value;
			}
		}

		/// <summary>
		/// Raise OnDisconnect event.
		/// </summary>
		public void raise_OnDisconnect(object sender, IntPtr ThParam, IntPtr hLBSession, HNLBDirection Direction) 
		{
			evDisconnect?.Invoke(sender, ThParam, hLBSession, Direction);
		}

		/// <summary>
		/// Call-back procedure which is envocating after TCP packet receiving from driver.
		/// </summary>
		public event OnTcpPktReceiveEventHandler OnTcpPktReceive
		{
			add {
				evTcpPktReceive += value;
			}
			remove {
				evTcpPktReceive -= value;
			}
		}

		/// <summary>
		/// Raise OnTcpPktReceive event.
		/// </summary>
		public void raise_OnTcpPktReceive (object sender, IntPtr ThParam, IntPtr hLBHosts, HNLBDirection Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength) 
		{
			// The handle arriving in hLBHosts comes from DoOnTcpPktReceive, which passes the
			// driver's session handle here.
			evTcpPktReceive?.Invoke(sender, ThParam, hLBHosts, Direction, Pid, hPacket, pData, DataLength);
		}

		/// <summary>
		/// Call-back procedure which is envocating after UDP packet receiving from driver.
		/// </summary>
		public event OnUdpPktReceiveEventHandler OnUdpPktReceive
		{
			add {
				evUdpPktReceive += value;
			}
			remove {
				evUdpPktReceive -= value;
			}
		}
		
		/// <summary>
		/// Raise OnUdpPktReceive event.
		/// </summary>
		public void raise_OnUdpPktReceive(object sender, IntPtr ThParam, IntPtr hLBHosts, HNLBDirection Direction, int Pid, IntPtr hPacket, IntPtr pData, uint DataLength) 
		{
			evUdpPktReceive?.Invoke(sender, ThParam, hLBHosts, Direction, Pid, hPacket, pData, DataLength);
		}
		#endregion

		#region Component Designer generated code
		
		/// <summary>
		/// Release HNLBAdapter session.
		/// </summary>
		private unsafe void CleanUp()
		{ 
			// Designer components go first. The native adapter is released only while hLbAdp is
			// non-null, so a second call does nothing native.
			if (components != null)
			{
				components.Dispose();
			}
        
			void*	hLb = hLbAdp;

			if (hLb != null)
			{
				// clear delegates
				Module1.LbAdpSetOnThreadBegin(hLb, 0, 0);
				// Every callback is unregistered before LbAdpDestroy. This stops the driver from
				// calling into this object while the adapter is being torn down or after it is
				// gone.
				Module1.LbAdpSetOnThreadEnd(hLbAdp, 0, 0);
				Module1.LbAdpSetOnPacketRecv(hLbAdp, 0, 0);
				Module1.LbAdpSetOnConnect(hLbAdp, 0, 0);
				Module1.LbAdpSetOnDisconnect(hLbAdp, 0, 0);
				Module1.LbAdpSetOnTcpPacketRecv(hLbAdp, 0, 0);
				Module1.LbAdpSetOnUdpPacketRecv(hLbAdp, 0, 0);
            
				// delete hLbAdp
				Module1.LbAdpDestroy(hLbAdp);
				// Clearing the pointer makes IsValid false and makes a repeated CleanUp skip the
				// native calls.
				hLbAdp = null;
			}
		}
        
		// Required designer variable.
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Check whether HNLBAdapter object is valid.
		/// </summary>
		[Browsable(false)]
		public unsafe bool IsValid
		{
			get
			{
				// This only tests the pointer for non-null. It says nothing about whether the
				// adapter was opened.
				return (hLbAdp != null)? true : false;
			}
		}

		/// <summary>
		/// Gets or sets the user ReceiveQueue object. 
		/// </summary>
		/// <remarks>
		/// 	<para>If the ReceiveQueue object installed the HNLBAdapter always calls
		/// the HNQueue.RxnQueueAddPacket function for each captured packet.</para>
		/// 	<para>To disable this feature set the ReceiveQueue to Nothing</para>
		/// 	<para>All packets captured while there is no ReceiveQueue object are lost.</para>
		/// </remarks>
		public unsafe HNQueue ReceiveQueue
		{
			get
			{
				// The native adapter is the authority here. The setter's null branch leaves the
				// cached field as it was, and this check is what makes the getter return null
				// afterwards.
				if (Module1.LbAdpGetReceiveQueue(hLbAdp) == null)
					receiveQueue = null;

				return receiveQueue;
			}
			set
			{
				if (value != null)
				{
					// The managed HNQueue stays referenced while the native adapter holds its
					// handle. Only the raw pointer crosses into native code.
					receiveQueue = value;

					IntPtr	ptr = value.Handle;

					Module1.LbAdpSetReceiveQueue(hLbAdp, ptr.ToPointer());
				}
			    else
					Module1.LbAdpSetReceiveQueue(hLbAdp, null);
			}
		}

		/// <summary>
		/// Gets or sets the EthEmulation flag.
		/// </summary>
		/// <remarks>
		/// 	<para>Default mode is : EthEmulation = True</para>
		/// 	<para>In this mode the HNLBAdapter always return 
		///     Ethernet packets for any media adapters.</para>
		/// </remarks>
		public unsafe bool EthEmulation
		{
			get
			{
				// Native flags are ints. Any nonzero value reads as true, and the setter always
				// writes exactly 1 or 0.
				return (Module1.LbAdpGetEthEmulation(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetEthEmulation(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the CalcCheckSum flag.
		/// </summary>
		/// <remarks>
		/// 	<para>If CalcCheckSum flag is TRUE the HNLBAdapter class calculates checksum
		/// in the IP header and checksum for TCP or UDP and set it in the packet header.</para>
		/// </remarks>
		public unsafe bool CalcCheckSum
		{
			get
			{
				return (Module1.LbAdpGetCalcCheckSum(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetCalcCheckSum(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the user filter object.
		/// </summary>
		/// <seealso cref='dorlaTor.PSSDK.HNLBAdapter.UserFilterActive'>
		/// dorlaTor.PSSDK.HNLBAdapter.UserFilterActive
		/// </seealso>
		[Browsable(false)]
		public unsafe HNUserFilter UserFilter
		{
			get
			{
				// The cached HNUserFilter is dropped once the native adapter reports no filter.
				// That includes after the setter was given null.
				if (Module1.LbAdpGetUserFilter(hLbAdp) == null) 
				    userFilter = null;

				return userFilter;
			}
			set
			{
				if (value != null)
				{
					// The cached reference keeps the filter object reachable while the native
					// adapter uses its handle.
					userFilter = value;
					IntPtr	ptr = value.Handle;
					
					Module1.LbAdpSetUserFilter(hLbAdp, ptr.ToPointer());
				}
				else
					Module1.LbAdpSetUserFilter(hLbAdp, null);
			}
		}

		/// <summary>
		/// Gets or sets the whether user filter is active.
		/// </summary>
		/// <seealso cref='dorlaTor.PSSDK.HNLBAdapter.UserFilterActive'>
		/// dorlaTor.PSSDK.HNLBAdapter.UserFilterActive
		/// </seealso>
		/// <remarks>
		/// 	<para>The way of using fast filtering is to pass the filter at DSLW installation time.</para>
		/// </remarks>
		public unsafe bool UserFilterActive
		{
			get
			{
				return (Module1.LbAdpGetUserFilterActive(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetUserFilterActive(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the UseFastUserFilter mode.
		/// </summary>
		/// <seealso cref='dorlaTor.PSSDK.HNLBAdapter.UserFilterActive'>
		/// dorlaTor.PSSDK.HNLBAdapter.UserFilterActive
		/// </seealso>
		/// <remarks>
		/// <para>The way of using fast filtering is to pass the filter at DSLW installation time.</para>
		/// </remarks>
		public unsafe bool UseFastUserFilter
		{
			get
			{
				return (Module1.LbAdpGetUseFastUserFilter(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetUseFastUserFilter(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the UseHighPrecisionTime mode.
		/// </summary>
		public unsafe bool UseHighPrecisionTime
		{
			get
			{
				return	(Module1.LbAdpGetUseHighPrecisionTime(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetUseHighPrecisionTime(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets the MaxThreadCount value.
		/// </summary>
		public unsafe uint MaxThreadCount
		{
			get
			{
				return	Module1.LbAdpGetMaxThreadCount(hLbAdp);
			}
		}

		/// <summary>
		/// Gets or sets the ThreadCount value.
		/// </summary>
		/// <remarks>
		/// 	<para>The default thread count is one for the first driver installation and is
		/// corresponds to the adapter count after installation.</para>
		/// 	<para>If value is 0 the thread count in the driver registry is removed.</para>
		/// 	<para>If ThreadCount is 0 and adapter count becomes 1(for example when the Load
		/// Balancer is removed from a network connection form the network connection) the
		/// thread count is set to 2 to initiate driver restart.</para>
		/// </remarks>
		public unsafe uint ThreadCount
		{
			get
			{
				return	Module1.LbAdpGetThreadCount(hLbAdp);
			}
			set
			{
				Module1.LbAdpSetThreadCount(hLbAdp, value);
			}
		}

		/// <summary>
		/// Gets the total number of captured packets.
		/// </summary>
		[Browsable(false)]
		public unsafe uint RecvCount32
		{
			get
			{
				// The 32-bit counters cannot exceed 4,294,967,295. At 1,000,000 packets per second
				// that limit is reached in about 4,295 seconds, roughly 72 minutes.
				return	Module1.LbAdpGetRecvCount(hLbAdp, 0);
			}
		}

		/// <summary>
		/// Gets the total number of packets accepted by driver for processing.
		/// </summary>
		[Browsable(false)]
		public unsafe uint AcceptCount32
		{
			get
			{
				return	Module1.LbAdpGetAcceptCount(hLbAdp, 0);
			}
		}

		/// <summary>
		/// Gets the total number of packets rejected by driver for processing due to lack of system resources.
		/// </summary>
		/// <remarks>
		/// If PacketRejectCount is nonzero, then the system is probably running low on packets. 
		/// This can occur briefly during capture of high speed traffic and may indicate that packets 
		/// have been dropped from the buffer of packets waiting to be read by the application.
		/// </remarks>
		[Browsable(false)]
		public unsafe uint RejectCount32
		{
			get
			{
				return	Module1.LbAdpGetRejectCount(hLbAdp, 0);
			}
		}

		/// <summary>
		/// Gets the total number of packets processed by driver.
		/// </summary>
		[Browsable(false)]
		public unsafe uint ProcessCount32
		{
			get
			{
				return	Module1.LbAdpGetProcessCount(hLbAdp, 0);
			}
		}

		/// <summary>
		/// Gets the total number of packets lost.
		/// </summary>
		/// <remarks>
		/// The number of packets lost and passed to the NDIS library by the network device driver.
		/// </remarks>
		[Browsable(false)]
		public unsafe uint LostCount32
		{
			get
			{
				return	Module1.LbAdpGetLostCount(hLbAdp, 0);
			}
		}

		/// <summary>
		/// Gets or sets the CaptureTcp flag.
		/// </summary>
		public unsafe bool CaptureTcp
		{
			get
			{
				return	(Module1.LbAdpGetCaptureTcp(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetCaptureTcp(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the CaptureUdp flag.
		/// </summary>
		public unsafe bool CaptureUdp
		{
			get
			{
				return	(Module1.LbAdpGetCaptureUdp(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetCaptureUdp(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the UseTcpPortFilters flag.
		/// </summary>
		public unsafe bool UseTcpPortFilters
		{
			get
			{
				return	(Module1.LbAdpGetUseTcpPortFilters(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetUseTcpPortFilters(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the UseUdpPortFilters flag.
		/// </summary>
		public unsafe bool UseUdpPortFilters
		{
			get
			{
				return	(Module1.LbAdpGetUseUdpPortFilters(hLbAdp) != 0)? true : false;
			}
			set
			{
				Module1.LbAdpSetUseUdpPortFilters(hLbAdp, (value)? 1 : 0);
			}
		}

		/// <summary>
		/// Gets or sets the PacketPool value.
		/// </summary>
		public unsafe uint PacketPool
		{
			get
			{
				return	Module1.LbAdpGetPacketPool(hLbAdp);
			}
			set
			{
				Module1.LbAdpSetPacketPool(hLbAdp, value);
			}
		}
		#endregion

		/// <summary>
		/// Attach Load Balancer driver to the network connection object.
		/// </summary>
		public unsafe PSSDKRES OpenAdapter()
		{
			// Failure comes back as a PSSDKRES value rather than an exception, so callers must
			// check the result.
			return (PSSDKRES)(Module1.LbAdpOpenAdapter(hLbAdp));
		}

		/// <summary>
		/// Detach Load Balancer driver from the network connection object.
		/// </summary>
		public unsafe PSSDKRES CloseAdapter()
		{
			return (PSSDKRES)(Module1.LbAdpCloseAdapter(hLbAdp));
		}
		
		/// <summary>
		/// Update user statistics information.
		/// </summary>
		public unsafe PSSDKRES UpdateUserStatistics()
		{
			return	(PSSDKRES)(Module1.LbAdpUpdateUserStatistics(hLbAdp));
		}

		#region Port Filters

		/// <summary>
		/// Add the TCP port stub of filter.
		/// </summary>
		public unsafe void AddFilterTcpPort(ushort Port, HNLBPortFilter PortType)
		{
			// The enum is sent to the driver as its raw uint value, and nothing here checks it.
			Module1.LbAdpAddFilterTcpPort(hLbAdp, Port, (uint)PortType);
		}

		/// <summary>
		/// Remove the TCP port stub of filter.
		/// </summary>
		public unsafe void RemoveFilterTcpPort(ushort Port)
		{
			Module1.LbAdpRemoveFilterTcpPort(hLbAdp, Port);
		}

		/// <summary>
		/// Remove all TCP ports stubs of filter.
		/// </summary>
		public unsafe void RemoveAllTcpPortFilters()
		{
			Module1.LbAdpRemoveAllTcpPortFilters(hLbAdp);
		}

		/// <summary>
		/// Add the UDP port stub of filter.
		/// </summary>
		public unsafe void AddFilterUdpPort(ushort Port, HNLBPortFilter PortType)
		{
			Module1.LbAdpAddFilterUdpPort(hLbAdp, Port, (uint)PortType);
		}

		/// <summary>
		/// Remove the UDP port stub of filter.
		/// </summary>
		public unsafe void RemoveFilterUdpPort(ushort Port)
		{
			Module1.LbAdpRemoveFilterUdpPort(hLbAdp, Port);
		}

		/// <summary>
		/// Remove all UDP ports stubs of filter.
		/// </summary>
		public unsafe void RemoveAllUdpPortFilters()
		{
			Module1.LbAdpRemoveAllUdpPortFilters(hLbAdp);
		}
		#endregion

		// proxies for events
		private void DoOnThreadBegin(IntPtr Param, ref IntPtr ThParam)
		{
			// envoke event
			raise_OnThreadBegin(this, ref ThParam);
		}

		private void DoOnThreadEnd(IntPtr Param, IntPtr ThParam)
		{
			// envoke event
			raise_OnThreadEnd(this, ThParam);
		}

		private void DoOnPacketReceive(IntPtr Param, IntPtr ThParam, IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize)
		{
			// envoke event
			raise_OnPacketReceive(this, ThParam, hPacket, pPacketData, IncPacketSize);
		}

		/// <summary>
		/// The cast from int to HNLBDirection does not validate, so a value outside the enum
		/// reaches handlers as it is.
		/// </summary>
		private void DoOnConnect(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, IntPtr hLBHosts, int Direction)
		{
			// envoke event
			raise_OnConnect(this, ThParam, hLBSession, hLBHosts, (HNLBDirection)Direction);
		}

		private void DoOnDisconnect(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, int Direction)
		{
			// envoke event
			raise_OnDisconnect(this, ThParam, hLBSession, (HNLBDirection)Direction);
		}

		/// <summary>
		/// The driver's hLBSession argument goes into the raise method's hLBHosts parameter.
		/// </summary>
		private void DoOnTcpPktReceive(IntPtr Param, IntPtr ThParam, IntPtr hLBSession, int Direction, int Pid, 
			IntPtr hPacket, IntPtr pData, uint DataLength)
		{
			// envoke event
			raise_OnTcpPktReceive(this, ThParam, hLBSession, (HNLBDirection)Direction, Pid, hPacket, pData, DataLength);
		}

		private void DoOnUdpPktReceive(IntPtr Param, IntPtr ThParam, IntPtr hLBHosts, int Direction, int Pid,
			IntPtr hPacket, IntPtr pData, uint DataLength)
		{
			// envoke event
			raise_OnUdpPktReceive(this, ThParam, hLBHosts, (HNLBDirection)Direction, Pid, hPacket, pData, DataLength);
		}

		// destructor
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			// The native adapter and its callbacks are released on Dispose and, for an adapter never
			// disposed, on the finalizer path (disposing false).
			if (disposing) 
			{
				try 
				{
					//
					// Clear itself
					//
					CleanUp();
				}
				finally 
				{
					// The finally block makes sure base.Dispose runs even if CleanUp throws.
					base.Dispose(disposing);
				}
			}
			else
			{
				CleanUp();
				base.Dispose(disposing);
			}
		}
	}
}
