/*
 * Wraps a native loopback capture adapter from pssdk.dll as a Component that can be used in the
 * designer. The constructor creates a native adapter handle and registers seven managed delegates
 * as native callbacks. Each callback is forwarded to a public .NET event, with this component as
 * sender, on the thread the native code calls back on. Every property and method passes the shared
 * hLbAdp handle straight to a native getter, setter or action. Dispose or the finalizer destroys
 * that handle. Packet counters and the open time come back from native code as two 32-bit halves,
 * which are joined into 64-bit values.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	/// <summary>
	/// The class holds exactly one native adapter handle for its whole lifetime. No member reopens
	/// or recreates the handle once it has been destroyed.
	/// </summary>
	public class HNLBAdapter : System.ComponentModel.Component
	{
		/// <summary>
		/// The designer's container is created in InitializeComponent and disposed only on the
		/// disposing path of Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public HNLBAdapter()
		{
			// This call is required by the Windows.Forms Component Designer.
			InitializeComponent();

			// If creation yields a zero handle, no callback is registered and IsValid reports
			// false, but the object is still constructed. Later calls would pass a zero handle to
			// native code, so callers should check IsValid first.
			hLbAdp = LbAdpCreate();
			if(hLbAdp != IntPtr.Zero)
			{
				// Each delegate is stored in a field and not just passed inline. The field keeps
				// it reachable, so the garbage collector cannot reclaim it while native code still
				// holds the function pointer made from it.
				pfOnThreadBegin = new CallBackOnThreadBegin( DoOnThreadBegin );	
				// The IntPtr.Zero given as Param is what native code hands back as the first
				// callback argument. Every Do* handler ignores that argument.
				LbAdpSetOnThreadBegin( hLbAdp, pfOnThreadBegin, IntPtr.Zero );

				pfOnThreadEnd = new CallBackOnThreadEnd( DoOnThreadEnd );	
				LbAdpSetOnThreadEnd( hLbAdp, pfOnThreadEnd, IntPtr.Zero );

				pfOnPacketReceive = new CallBackOnPacketReceive( DoOnPacketReceive );	
				LbAdpSetOnPacketRecv( hLbAdp, pfOnPacketReceive, IntPtr.Zero );

				pfOnConnect = new CallBackOnConnect( DoOnConnect );	
				LbAdpSetOnConnect( hLbAdp, pfOnConnect, IntPtr.Zero );

				pfOnDisconnect = new CallBackOnDisconnect( DoOnDisconnect );	
				LbAdpSetOnDisconnect( hLbAdp, pfOnDisconnect, IntPtr.Zero );

				pfOnTcpPktReceive = new CallBackOnTcpPktReceive( DoOnTcpPktReceive );	
				LbAdpSetOnTcpPacketRecv( hLbAdp, pfOnTcpPktReceive, IntPtr.Zero );

				pfOnUdpPktReceive = new CallBackOnUdpPktReceive( DoOnUdpPktReceive );	
				LbAdpSetOnUdpPacketRecv( hLbAdp, pfOnUdpPktReceive, IntPtr.Zero );				
			}
		}

		/// <summary>
		/// Dispose destroys the native adapter; the finalizer does it for one never disposed.
		/// </summary>
		~HNLBAdapter()
		{
			// Dispose(true) sets hLbAdp to zero after destroying it. This check therefore skips a
			// second destroy if the finalizer still runs after disposal.
			if(hLbAdp != IntPtr.Zero)
				LbAdpDestroy(hLbAdp);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// On the finalizer path (disposing false) nothing native is released here. The
			// destructor above handles the handle in that case.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if(hLbAdp != IntPtr.Zero)
				{
					LbAdpDestroy(hLbAdp);
					// Zeroing the handle makes IsValid report false and stops the finalizer from
					// destroying it again.
					hLbAdp = IntPtr.Zero;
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
		
		#region CallBack
		/// <summary>
		/// These signatures must match the native callback layout exactly. ThParam is passed by
		/// reference only for thread begin, so a handler can write a value back to the native
		/// caller. The other callbacks receive ThParam by value.
		/// </summary>
		private delegate void CallBackOnThreadBegin(IntPtr Param, ref IntPtr ThParam);
		private delegate void CallBackOnThreadEnd(IntPtr Param, IntPtr ThParam);
		private delegate void CallBackOnPacketReceive(
			IntPtr Param, IntPtr ThParam, 
			IntPtr hPacket, IntPtr pPacketData, uint IncPacketSize);
		private delegate void CallBackOnConnect(
			IntPtr Param, IntPtr ThParam, 
			IntPtr hLBSession, IntPtr hLBHosts, int Direction);
		private delegate void CallBackOnDisconnect(
			IntPtr Param, IntPtr ThParam, 
			IntPtr hLBSession, int Direction);
		private delegate void CallBackOnTcpPktReceive(
			IntPtr Param,	IntPtr ThParam, 
			IntPtr hLBSession, int Direction, int Pid, IntPtr hPacket, 
			IntPtr pData, uint DataLength);
		private delegate void CallBackOnUdpPktReceive(
			IntPtr Param,	IntPtr ThParam, 
			IntPtr hLBHosts, int Direction, int Pid, IntPtr hPacket, 
			IntPtr pData, uint DataLength);
#endregion
		
		/// <summary>
		/// These fields exist only to keep the registered delegates alive as long as this object
		/// lives.
		/// </summary>
		CallBackOnThreadBegin pfOnThreadBegin;
		CallBackOnThreadEnd pfOnThreadEnd;
		CallBackOnPacketReceive pfOnPacketReceive;
		CallBackOnConnect pfOnConnect;
		CallBackOnDisconnect pfOnDisconnect;
		CallBackOnTcpPktReceive pfOnTcpPktReceive;
		CallBackOnUdpPktReceive pfOnUdpPktReceive;
		
		#region DllImport
		/// <summary>
		/// None of these imports set a calling convention, so the platform default applies. Imports
		/// that set no CharSet carry no string parameters.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpCreate();

		[DllImport("pssdk.dll")]
		private static extern int LbAdpDestroy(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpOpenAdapter(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpCloseAdapter(
			IntPtr hLbAdp 
			);

		/// <summary>
		/// The open time is split into two parts. The return value carries the low 32 bits and
		/// HiValue receives the signed high 32 bits, which OpenTime joins together.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetOpenTime(
			IntPtr hLbAdp,
			ref int HiValue
			);

		/// <summary>
		/// This binds to the wide-character entry point. Native code fills the caller's
		/// StringBuilder, and Size gives its capacity in characters.
		/// </summary>
		[DllImport("pssdk.dll", EntryPoint = "LbAdpGetProcessNameByIdW", CharSet= System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern int LbAdpGetProcessNameByID(
			int ProcessID,
			StringBuilder Name,
			int Size
			);

		[DllImport("pssdk.dll", EntryPoint = "LbAdpGetProcessFileByIdW", CharSet= System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern int LbAdpGetProcessFileByID(
			int ProcessID,
			StringBuilder Name,
			int Size
			);

		/// <summary>
		/// Each setter here registers one callback for the adapter. Whatever IntPtr value is
		/// returned is discarded in this class.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnTcpPacketRecv(
			IntPtr hLbAdp,
			CallBackOnTcpPktReceive pfOnTcpPacketReceive,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnUdpPacketRecv(
			IntPtr hLbAdp,
			CallBackOnUdpPktReceive pfOnUdpPacketReceive,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnThreadBegin(
			IntPtr hLbAdp,
			CallBackOnThreadBegin pfOnThreadBegin,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnThreadEnd(
			IntPtr hLbAdp,
			CallBackOnThreadEnd pfOnThreadEnd,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnConnect(
			IntPtr hLbAdp,
			CallBackOnConnect pfOnConnect,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnDisconnect(
			IntPtr hLbAdp,
			CallBackOnDisconnect pfOnDisconnect,
			IntPtr Param		// 0
			);

		/// <summary>
		/// A bool return or argument without MarshalAs is marshaled as a 4-byte Win32 BOOL by
		/// default.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetCaptureTcp(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetCaptureTcp(
			IntPtr hLbAdp,
			bool bCaptureTcp
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetCaptureUdp(
			IntPtr hLbAdp
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetCaptureUdp(
			IntPtr hLbAdp,
			bool bCaptureUdp
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetUseTcpPortFilters(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetUseTcpPortFilters(
			IntPtr hLbAdp,
			bool bUseTcpPortFilters
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetUseUdpPortFilters(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetUseUdpPortFilters(
			IntPtr hLbAdp,
			bool bUseUdpPortFilters
			);

		/// <summary>
		/// PortType is passed as a plain int. AddFilterTcpPort and AddFilterUdpPort cast
		/// HNLBPortFilter to int to fill it.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern void LbAdpAddFilterTcpPort(
			IntPtr hLbAdp,
			ushort Port,
			int PortType
			);

		[DllImport("pssdk.dll")]
		private static extern void LbAdpRemoveFilterTcpPort(
			IntPtr hLbAdp,
			ushort Port 
			);

		[DllImport("pssdk.dll")]
		private static extern void LbAdpRemoveAllTcpPortFilters(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern void LbAdpAddFilterUdpPort(
			IntPtr hLbAdp,
			ushort Port,
			int PortType
			);

		[DllImport("pssdk.dll")]
		private static extern void LbAdpRemoveFilterUdpPort(
			IntPtr hLbAdp,
			ushort Port 
			);

		[DllImport("pssdk.dll")]
		private static extern void LbAdpRemoveAllUdpPortFilters(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpGetReceiveQueue(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetReceiveQueue(
			IntPtr hLbAdp,
			IntPtr hQue 
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpGetUserFilter(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetUserFilter(
			IntPtr hLbAdp,
			IntPtr hUserFilter 
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetUserFilterActive(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetUserFilterActive(
			IntPtr hLbAdp,
			bool bActiveBpf
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetUseFastUserFilter(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetUseFastUserFilter(
			IntPtr hLbAdp,
			bool bUseFastBpf
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpGetMaxThreadCount(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpGetThreadCount(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpSetThreadCount(
			IntPtr hLbAdp,
			int ThreadCount
			);

		/// <summary>
		/// Every counter import returns the low 32 bits and writes the high 32 bits through
		/// HiValue. The *Count32 and *Count64 properties below both rely on this.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetRecvCount(
			IntPtr hLbAdp,
			ref uint HiValue
			);

		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetAcceptCount(
			IntPtr hLbAdp,
			ref uint HiValue
			);

		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetRejectCount(
			IntPtr hLbAdp,
			ref uint HiValue
			);

		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetProcessCount(
			IntPtr hLbAdp,
			ref uint HiValue
			);

		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetLostCount(
			IntPtr hLbAdp,
			ref uint HiValue
			);

		[DllImport("pssdk.dll")]
		private static extern int LbAdpUpdateUserStatistics(
			IntPtr hLbAdp 
			);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpSetOnPacketRecv(
			IntPtr hLbAdp,
			CallBackOnPacketReceive pfOnPacketReceive,
			IntPtr Param		// 0
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetEthEmulation(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetEthEmulation(
			IntPtr hLbAdp,
			bool bEthEmulation
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetCalcCheckSum(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetCalcCheckSum(
			IntPtr hLbAdp,
			bool bCalcCheckSum
			);

		[DllImport("pssdk.dll")]
		private static extern bool LbAdpGetUseHighPrecisionTime(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern bool LbAdpSetUseHighPrecisionTime(
			IntPtr hLbAdp,
			bool bUseHighPrecision
			);

		[DllImport("pssdk.dll")]
		private static extern uint LbAdpGetPacketPool(
			IntPtr hLbAdp 
			);
		
		[DllImport("pssdk.dll")]
		private static extern uint LbAdpSetPacketPool(
			IntPtr hLbAdp, 
			uint dwPacketPool
			);
		#endregion

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public event OnThreadBeginEventHandler OnThreadBegin;
		public event OnThreadEndEventHandler OnThreadEnd;
		public event OnPacketReceiveEventHandler OnPacketReceive;
		public event OnConnectEventHandler OnConnect;
		public event OnDisconnectEventHandler OnDisconnect;
		public event OnTcpPktReceiveEventHandler OnTcpPktReceive;
		public event OnUdpPktReceiveEventHandler OnUdpPktReceive;

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		IntPtr hLbAdp = IntPtr.Zero;

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public bool IsValid
		{
			get
			{
				// This reflects only whether a handle is held. It does not show whether the
				// adapter has been opened.
				return (hLbAdp != IntPtr.Zero);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		HNQueue receiveQueue;

		/// <summary>
		/// The getter asks native code whether any queue is attached, rather than comparing against
		/// the cached wrapper. If native code reports none, the cache is cleared. For example,
		/// after assigning q and then null, the next get returns null and drops q.
		/// </summary>
		public HNQueue ReceiveQueue
		{
			get
			{
				if(LbAdpGetReceiveQueue(hLbAdp) != IntPtr.Zero)
					return receiveQueue;
				else
				{
					receiveQueue = null;
					return receiveQueue;
				}
			}
			set
			{
				// Keeping the wrapper in receiveQueue keeps it referenced while the native adapter
				// uses its Handle. Assigning null detaches the queue natively but leaves the
				// cached field until the next get.
				if(value != null)
				{
					receiveQueue = value;
					LbAdpSetReceiveQueue(hLbAdp, receiveQueue.Handle);
				}
				else
					LbAdpSetReceiveQueue(hLbAdp, IntPtr.Zero);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool EthEmulation
		{
			get
			{
				return LbAdpGetEthEmulation(hLbAdp);
			}
			set
			{
				LbAdpSetEthEmulation(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool CalcCheckSum
		{
			get
			{
				return LbAdpGetCalcCheckSum(hLbAdp);
			}
			set
			{
				LbAdpSetCalcCheckSum(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		HNUserFilter userFilter;

		[Browsable(false)]
		public HNUserFilter UserFilter
		{
			get
			{
				// This follows the same pattern as ReceiveQueue. When native code reports no
				// filter attached, the cached wrapper is cleared and null is returned. Otherwise
				// the cached wrapper is returned.
				if(LbAdpGetUserFilter(hLbAdp) != IntPtr.Zero)
					return userFilter;
				else
					userFilter = null;
					return userFilter;
			}
			set
			{
				// A null value detaches the filter in native code only. The cached userFilter is
				// cleared by the getter, not here.
				if(value != null)
				{
					userFilter = value;
					LbAdpSetUserFilter(hLbAdp, userFilter.Handle);
				}
				else
					LbAdpSetUserFilter(hLbAdp, IntPtr.Zero);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool UserFilterActive
		{
			get
			{
				return LbAdpGetUserFilterActive(hLbAdp);
			}
			set
			{
				LbAdpSetUserFilterActive(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool UseFastUserFilter
		{
			get
			{
				return LbAdpGetUseFastUserFilter(hLbAdp);
			}
			set
			{
				LbAdpSetUseFastUserFilter(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool UseHighPrecisionTime
		{
			get
			{
				return LbAdpGetUseHighPrecisionTime(hLbAdp);
			}
			set
			{
				LbAdpSetUseHighPrecisionTime(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public int MaxThreadCount
		{
			get
			{
				return LbAdpGetMaxThreadCount(hLbAdp);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public int ThreadCount
		{
			get
			{
				return LbAdpGetThreadCount(hLbAdp);
			}
			set
			{
				// The requested count goes to native code unchecked. Any range limit, such as one
				// related to MaxThreadCount, is enforced there if anywhere, and the native result
				// is discarded.
				LbAdpSetThreadCount(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public uint RecvCount32
		{
			// The high part is discarded, so this value wraps around. For example, a true count of
			// 4294967301 (high part 1, low part 5) reads here as 5.
			get
			{
				uint HiValue = 0;
				return LbAdpGetRecvCount(hLbAdp, ref HiValue);
			}
		}

		[Browsable(false)]
		public ulong RecvCount64
		{
			get
			{
				ulong result;
		        uint HiValue = 0;
				uint LoValue = 0;

				LoValue = LbAdpGetRecvCount(hLbAdp, ref HiValue);
				// The cast to ulong must come before the shift. A uint shifted by 32 uses a shift
				// count of 32 & 31 = 0 and would leave HiValue unshifted. For example, HiValue 1
				// and LoValue 5 give 4294967296 + 5 = 4294967301.
				result = (ulong)HiValue << 32;
				result += LoValue;

				return result;
				}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public uint AcceptCount32
		{
			get
			{
				uint HiValue = 0;
				// Like RecvCount32, this returns only the low 32 bits of the native counter.
				return LbAdpGetAcceptCount(hLbAdp, ref HiValue);
			}
		}

		[Browsable(false)]
		public ulong AcceptCount64
		{
			get
			{
				ulong result;
		        uint HiValue = 0;
				uint LoValue = 0;

				// This joins the halves exactly as RecvCount64 does.
				LoValue = LbAdpGetAcceptCount(hLbAdp, ref HiValue);
				result = (ulong)HiValue << 32;
				result += LoValue;

				return result;
				}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public uint RejectCount32
		{
			get
			{
				uint HiValue = 0;
				// Only the low 32 bits are returned. The high part written to HiValue is dropped.
				return LbAdpGetRejectCount(hLbAdp, ref HiValue);
			}
		}

		[Browsable(false)]
		public ulong RejectCount64
		{
			get
			{
				ulong result;
		        uint HiValue = 0;
				uint LoValue = 0;

				LoValue = LbAdpGetRejectCount(hLbAdp, ref HiValue);
				result = (ulong)HiValue << 32;
				result += LoValue;

				return result;
				}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public uint ProcessCount32
		{
			get
			{
				uint HiValue = 0;
				// Only the low 32 bits are returned. The high part written to HiValue is dropped.
				return LbAdpGetProcessCount(hLbAdp, ref HiValue);
			}
		}

		[Browsable(false)]
		public ulong ProcessCount64
		{
			get
			{
				ulong result;
		        uint HiValue = 0;
				uint LoValue = 0;

				LoValue = LbAdpGetProcessCount(hLbAdp, ref HiValue);
				result = (ulong)HiValue << 32;
				result += LoValue;

				return result;
				}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public uint LostCount32
		{
			get
			{
				uint HiValue = 0;
				// Only the low 32 bits are returned. The high part written to HiValue is dropped.
				return LbAdpGetLostCount(hLbAdp, ref HiValue);
			}
		}

		[Browsable(false)]
		public ulong LostCount64
		{
			get
			{
				ulong result;
		        uint HiValue = 0;
				uint LoValue = 0;

				LoValue = LbAdpGetLostCount(hLbAdp, ref HiValue);
				result = (ulong)HiValue << 32;
				result += LoValue;

				return result;
				}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		[Browsable(false)]
		public long OpenTime
		{
			get
			{
				long result;
				int HiValue = 0;
				uint LoValue = 0;

				LoValue = LbAdpGetOpenTime(hLbAdp, ref HiValue);
				// The high part is a signed int, so a negative HiValue yields a negative result
				// after the shift. For example, HiValue 2 and LoValue 10 give 8589934592 + 10 =
				// 8589934602.
				result = (long)HiValue << 32;
				result += LoValue;

				return result;
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool CaptureTcp
		{
			get
			{
				return LbAdpGetCaptureTcp(hLbAdp);
			}
			set
			{
				LbAdpSetCaptureTcp(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool CaptureUdp
		{
			get
			{
				return LbAdpGetCaptureUdp(hLbAdp);
			}
			set
			{
				LbAdpSetCaptureUdp(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool UseTcpPortFilters
		{
			get
			{
				return LbAdpGetUseTcpPortFilters(hLbAdp);
			}
			set
			{
				LbAdpSetUseTcpPortFilters(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public bool UseUdpPortFilters
		{
			get
			{
				return LbAdpGetUseUdpPortFilters(hLbAdp);
			}
			set
			{
				LbAdpSetUseUdpPortFilters(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public uint PacketPool
		{
			get
			{
				return LbAdpGetPacketPool(hLbAdp);
			}
			set
			{
				LbAdpSetPacketPool(hLbAdp, value);
			}
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		
		public PSSDKRES OpenAdapter()
		{
			// The native int result is cast to PSSDKRES without a range check. A code with no enum
			// name still passes through as its number.
			return (PSSDKRES)LbAdpOpenAdapter(hLbAdp);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public PSSDKRES CloseAdapter()
		{
			return (PSSDKRES)LbAdpCloseAdapter(hLbAdp);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public PSSDKRES UpdateUserStatistics()
		{
			return (PSSDKRES)LbAdpUpdateUserStatistics(hLbAdp);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public PSSDKRES Get_ProcessNameByID(int ProcessID, ref string Name)
		{
			PSSDKRES result = 0;
			// The buffer holds 260 characters, and its Capacity is passed as the size limit. Name
			// is assigned whatever the buffer holds even when the result signals failure, so check
			// the result before trusting Name.
			StringBuilder sb = new StringBuilder(260);
			result = (PSSDKRES)LbAdpGetProcessNameByID( ProcessID, sb, sb.Capacity );
			Name = sb.ToString();
			return result;
		}

		public PSSDKRES Get_ProcessFileByID(int ProcessID, ref string Name)
		{
			PSSDKRES result = 0;
			// This uses the same buffer size and unconditional Name assignment as
			// Get_ProcessNameByID, but goes through the file-path entry point.
			StringBuilder sb = new StringBuilder(260);
			result = (PSSDKRES)LbAdpGetProcessFileByID( ProcessID, sb, sb.Capacity );
			Name = sb.ToString();
			return result;
		}


		public void AddFilterTcpPort(ushort Port, HNLBPortFilter PortType)
		{
			// The HNLBPortFilter value is passed to native code as its underlying int. Whether a
			// duplicate port is accepted is decided natively.
			LbAdpAddFilterTcpPort(hLbAdp, Port, (int)PortType);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public void RemoveFilterTcpPort(ushort Port)
		{
			// Only the port is given, so whatever type the port was added with, this call
			// identifies the filter by port alone.
			LbAdpRemoveFilterTcpPort(hLbAdp, Port);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public void RemoveAllTcpPortFilters()
		{
			LbAdpRemoveAllTcpPortFilters(hLbAdp);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public void AddFilterUdpPort(ushort Port, HNLBPortFilter PortType)
		{
			// This mirrors the TCP port filter call, but against the UDP filter list.
			LbAdpAddFilterUdpPort(hLbAdp, Port, (int)PortType);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public void RemoveFilterUdpPort(ushort Port)
		{
			LbAdpRemoveFilterUdpPort(hLbAdp, Port);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	

		public void RemoveAllUdpPortFilters()
		{
			LbAdpRemoveAllUdpPortFilters(hLbAdp);
		}

		//	-----	-----	-----	-----	-----	-----	-----	-----	
		//	-----	-----	-----	-----	-----	-----	-----	-----	

		private void DoOnThreadBegin(
			IntPtr Param,
			ref IntPtr ThParam
			)
		{
			// Because ThParam is passed by ref, every subscriber shares one variable, and a later
			// handler sees an earlier handler's write. With no subscriber, ThParam goes back to
			// native code unchanged.
			OnThreadBegin?.Invoke(this, ref ThParam);
		}

		private void DoOnThreadEnd(
			IntPtr Param,
			IntPtr ThParam
			)
		{
			// Param is not forwarded. Subscribers see only ThParam, the value thread begin left in
			// place.
			OnThreadEnd?.Invoke(this, ThParam);
		}

		private void DoOnPacketReceive(
			IntPtr Param,
			IntPtr ThParam,
			IntPtr hPacket,
			IntPtr pPacketData,
			uint IncPacketSize
			)
		{
			// The raw native pointer and size are forwarded unchanged. Subscribers read packet
			// bytes from pPacketData themselves, up to IncPacketSize.
			OnPacketReceive?.Invoke(
					this, 
					ThParam, 
					hPacket,
					pPacketData,
					IncPacketSize);
		}

		private void DoOnConnect(
			IntPtr Param,
			IntPtr ThParam, 
			IntPtr hLBSession, 
			IntPtr hLBHosts, 
			int Direction
			)
		{
			// Direction is cast to HNLBDirection without validation. A native value with no enum
			// member still arrives as that number.
			OnConnect?.Invoke(
					this, 
					ThParam, 
					hLBSession,
					hLBHosts,
					(HNLBDirection)Direction
					);
		}

		private void DoOnDisconnect(
			IntPtr Param,
			IntPtr ThParam, 
			IntPtr hLBSession, 
			int Direction
			)
		{
			// The disconnect event carries the session handle but no hosts handle, unlike connect.
			OnDisconnect?.Invoke(
					this, 
					ThParam, 
					hLBSession,
					(HNLBDirection)Direction
					);
		}

		private void DoOnTcpPktReceive(
			IntPtr Param,
			IntPtr ThParam, 
			IntPtr hLBSession, 
			int Direction, 
			int Pid,
			IntPtr hPacket, 
			IntPtr pData, 
			uint DataLength)
		{
			// For TCP, the session handle, the process ID, the packet handle and the data pointer
			// with its length are all forwarded as received.
			OnTcpPktReceive?.Invoke(
					this, 
					ThParam, 
					hLBSession,
					(HNLBDirection)Direction,
					Pid,
					hPacket,
					pData,
					DataLength);
		}

		/// <summary>
		/// This is the UDP counterpart of the TCP handler. It carries a hosts handle instead of a
		/// session handle, because the native callback supplies no session for UDP.
		/// </summary>
		private void DoOnUdpPktReceive(
			IntPtr Param,
			IntPtr ThParam, 
			IntPtr hLBHosts, 
			int Direction, 
			int Pid,
			IntPtr hPacket, 
			IntPtr pData, 
			uint DataLength)
		{
			// The event arguments keep the native order, with Direction converted to the enum in
			// the same way as the other handlers.
			OnUdpPktReceive?.Invoke(
					this, 
					ThParam, 
					hLBHosts,
					(HNLBDirection)Direction,
					Pid,
					hPacket,
					pData,
					DataLength);
		}		
	}
}
