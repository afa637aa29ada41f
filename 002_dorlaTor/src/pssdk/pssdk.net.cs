using System;
using System.Runtime.InteropServices;

namespace pssdk
{
	#region HNLBSession

	public class HNLBSession
	{
		/// <summary>
		/// Simple constructor that they can use for creating this class.
		/// </summary>
		public HNLBSession()
		{
		}


		#region DLLImports
		// Function declaration from C++ import library file. 
		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetCreateTime(
			IntPtr hLbSes,
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetCloseTime(
			IntPtr hLbSes,
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetProcessId(
			IntPtr hLbSes
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetDirection(
			IntPtr hLbSes
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbSesGetHosts(
			IntPtr hLbSes
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetLocalDataSize(
			IntPtr hLbSes,
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbSesGetRemoteDataSize(
			IntPtr hLbSes,
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbSesGetUserData(
			IntPtr hLbSes
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbSesSetUserData(
			IntPtr hLbSes,
			IntPtr UserData
		);
		#endregion

		#region Private Members
		private IntPtr hLbSes;
		#endregion


		/// <summary>
		/// IsValid method for checking handles
		/// </summary>
		public bool IsValid
		{
			get { return(hLbSes != (IntPtr)0); }
		}


		/// <summary>
		/// The wrapper does not own this handle. It is usually a session handle supplied by
		/// OnConnect or another callback, and nothing in this class frees it. Every property passes
		/// it straight to native code, and a zero handle only makes IsValid false without blocking
		/// the calls.
		/// </summary>
		public IntPtr Handle
		{
			get  { return hLbSes; }
			set { hLbSes = value; }
		}

		/// <summary>
		/// Process Id return
		/// </summary>
		/// <summary>
		/// ProcessId 属性
		/// </summary>
		public Int32 ProcessId
		{
			get { return LbSesGetProcessId(hLbSes); }
		}

		/// <summary>
		/// Direction return
		/// </summary>
		/// <summary>
		/// Direction 属性
		/// </summary>
		public Int32 Direction
		{
			get { return LbSesGetDirection(hLbSes); }
		}

		/// <summary>
		/// Hosts return
		/// </summary>
		/// <summary>
		/// Hosts 属性
		/// </summary>
		public IntPtr Hosts
		{
			get { return LbSesGetHosts(hLbSes); }
		}

		/// <summary>
		/// UserData property
		/// </summary>
		/// <summary>
		/// UserData 属性
		/// </summary>
		public IntPtr UserData
		{
			get { return LbSesGetUserData(hLbSes); }
			set { LbSesSetUserData(hLbSes, value); }
		}

		#region GetCreateTime

		/// <summary>
		/// GetCreateTime method
		/// </summary>
		/// <summary>
		/// Get_CreateTime 方法
		/// </summary>
		/// <returns></returns>
		public Int32 Get_CreateTime(ref Int32 HiValue)
		{
			// The native value is split across two 32-bit halves. The return value holds the low
			// half and HiValue receives the high half. To combine them, cast the low half through
			// UInt32 so its sign is not extended, as in ((long)HiValue << 32) | (uint)low. For
			// example, HiValue 1 with low -1 gives 0x1FFFFFFFF.
			return LbSesGetCreateTime(hLbSes, ref HiValue);
		}

		#endregion

		#region GetCloseTime

		/// <summary>
		/// GetCloseTime method
		/// </summary>
		/// <summary>
		/// Get_CloseTime 方法
		/// </summary>
		/// <returns></returns>
		public Int32 Get_CloseTime(ref Int32 HiValue)
		{
			return LbSesGetCloseTime(hLbSes, ref HiValue);
		}

		#endregion

		#region GetLocalDataSize

		/// <summary>
		/// GetLocalDataSize method
		/// </summary>
		/// <summary>
		/// Get_LocalDataSize 方法
		/// </summary>
		/// <returns></returns>
		public Int32 Get_LocalDataSize(ref Int32 HiValue)
		{
			// The byte count uses the same split as the times: the return value is the low 32 bits
			// and HiValue gets the high 32 bits. Recombine them as for Get_CreateTime.
			return LbSesGetLocalDataSize(hLbSes, ref HiValue);
		}

		#endregion

		#region GetRemoteDataSize

		/// <summary>
		/// GetRemoteDataSize method
		/// </summary>
		/// <summary>
		/// Get_RemoteDataSize 方法
		/// </summary>
		/// <returns></returns>
		public Int32 Get_RemoteDataSize(ref Int32 HiValue)
		{
			return LbSesGetRemoteDataSize(hLbSes, ref HiValue);
		}

		#endregion

	}

	#endregion

	#region HNLBHosts

	public class HNLBHosts
	{
		/// <summary>
		/// simple constructor
		/// </summary>
		public HNLBHosts()
		{
		}


		#region DLLImports
		// Function declaration from C++ import library file. 
		[DllImport("pssdk.dll")]
		private static extern Int32 LbHstGetAddrType(
			IntPtr hLbHst
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbHstGetLocalIPv4(
			IntPtr hLbHst
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbHstGetRemoteIPv4(
			IntPtr hLbHst
		);

		[DllImport("pssdk.dll")]
		private static extern Int16 LbHstGetLocalPort(
			IntPtr hLbHst
		);

		[DllImport("pssdk.dll")]
		private static extern Int16 LbHstGetRemotePort(
			IntPtr hLbHst
		);
		#endregion

		#region Private Members
		private IntPtr hLbHst;
		#endregion


		/// <summary>
		/// IsValid method for checking handles
		/// </summary>
		public bool IsValid
		{
			get { return(hLbHst != (IntPtr)0); }
		}


		/// <summary>
		/// The wrapper does not own this handle, for example the hLBHosts from OnConnect or
		/// OnUdpPktReceive or the value of HNLBSession.Hosts. Nothing here frees it, and the
		/// getters call native code whatever its value.
		/// </summary>
		public IntPtr Handle
		{
			get  { return hLbHst; }
			set { hLbHst = value; }
		}

		#region GetAddrType

		/// <summary>
		/// GetAddrType method
		/// </summary>
		/// <summary>
		/// GetAddrType property
		/// </summary>
		public Int32 AddrType
		{
			get { return LbHstGetAddrType(hLbHst); }
		}

		#endregion

		#region LocalIPv4

		/// <summary>
		/// LocalIPv4 method
		/// </summary>
		/// <summary>
		/// LocalIPv4 property
		/// </summary>
		public Int32 LocalIPv4
		{
			get { return LbHstGetLocalIPv4(hLbHst); }
		}

		#endregion

		#region RemoteIPv4

		/// <summary>
		/// RemoteIPv4 method
		/// </summary>
		/// <summary>
		/// RemoteIPv4 property
		/// </summary>
		public Int32 RemoteIPv4
		{
			get { return LbHstGetRemoteIPv4(hLbHst); }
		}

		#endregion

		#region LocalPort

		/// <summary>
		/// LocalPort method
		/// </summary>
		/// <summary>
		/// LocalPort property
		/// </summary>
		public Int16 LocalPort
		{
			// The port comes back as a signed 16-bit value, so ports above 32767 read as negative.
			// For example, 50000 reads as -15536. Cast to UInt16 to recover the port number.
			get { return LbHstGetLocalPort(hLbHst); }
		}

		#endregion

		#region RemotePort

		/// <summary>
		/// RemotePort method
		/// </summary>
		/// <summary>
		/// RemotePort property
		/// </summary>
		public Int16 RemotePort
		{
			// The same signedness applies here as for LocalPort. Cast to UInt16 before comparing
			// against port numbers above 32767.
			get { return LbHstGetRemotePort(hLbHst); }
		}

		#endregion

	}

	#endregion

	#region HNLBAdapter

	/// <summary>
	/// C# wrapper to high level C++ dll
	/// </summary>
	/// 实现pssdk.dll库对.net语言的封装，为面向对象的.net开发者提供了在.net环境下使用pssdk.dll中各类函数接口
	/// 使得开发者不需要编写复杂的非托管代码，就可以快速的引用C#、VB.net等语言实现强大的网络安全、深度数据包抓取功能
	public class HNLBAdapter : IEventsHNLBAdapter
	{
		/// <summary>
		/// simple constructor that creates the adapter handle
		/// </summary>
		public HNLBAdapter() 
		{
			// 构造方法中创建hLbAdp句柄
			// create the hLbAdp handle
			hLbAdp = LbAdpCreate();
			// Register callbacks
			if (hLbAdp != (IntPtr)0)
			{
				// Call back OnThreadBegin register
				pfOnThreadBegin = new CallBackOnThreadBegin(DoOnThreadBegin);
				// Registration happens only when LbAdpCreate returned a non-zero handle. On a zero
				// handle no callbacks are set and IsValid reports false. Param is always 0 here
				// and every DoOn handler ignores it, so instance routing relies on each adapter
				// registering its own delegate instances.
				LbAdpSetOnThreadBegin(hLbAdp, pfOnThreadBegin, 0);

				// Call back for OnThreadEnd register
				pfOnThreadEnd = new CallBackOnThreadEnd(DoOnThreadEnd);
				LbAdpSetOnThreadEnd(hLbAdp, pfOnThreadEnd, 0);

				// Call back OnConnect register
				pfOnConnect = new CallBackOnConnect(DoOnConnect);
				LbAdpSetOnConnect(hLbAdp, pfOnConnect, 0);

				// Call back OnDisconnect regiter
				pfOnDisconnect = new CallBackOnDisconnect(DoOnDisconnect);
				LbAdpSetOnDisconnect(hLbAdp, pfOnDisconnect, 0);

				// Call back OnTcpPktReceive register
				pfOnTcpPktReceive = new CallBackOnTcpPktReceive(DoOnTcpPktReceive);
				LbAdpSetOnTcpPacketRecv(hLbAdp, pfOnTcpPktReceive, 0);

				// Call back OnUdpPacket register
				pfOnUdpPktReceive = new CallBackOnUdpPktReceive(DoOnUdpPktReceive);
				LbAdpSetOnUdpPacketRecv(hLbAdp, pfOnUdpPktReceive, 0);
			}
		}

		/// <summary>
		/// Release handle and clean the object
		/// </summary>
		~HNLBAdapter()
		{
			// The finalizer is the only place LbAdpDestroy is called, so the native adapter lives
			// until this object is collected. CloseAdapter does not release the handle.
			if (hLbAdp != (IntPtr)0)
			{
				// Release the handle and clean the object
				LbAdpDestroy(hLbAdp);
			}
		}


		#region DLLImports
		// Function declaration from C++ import library file. 

		[DllImport("pssdk.dll")]
		private static extern IntPtr LbAdpCreate();

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpDestroy(
			IntPtr hLbAdp
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpOpenAdapter(
			IntPtr hLbAdp
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpCloseAdapter(
			IntPtr hLbAdp
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpGetOpenTime(
			IntPtr hLbAdp, 
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpGetProcessNameByID(
			Int32 ProcessID, 
			System.Text.StringBuilder Name, 
			Int32 Size
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpGetProcessFileByID(
			Int32 ProcessID, 
			System.Text.StringBuilder Name, 
			Int32 Size
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnTcpPacketRecv(
			IntPtr hLbAdp, 
			CallBackOnTcpPktReceive pfOnTcpPacketReceive, 
			Int32 Param
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnUdpPacketRecv(
			IntPtr hLbAdp, 
			CallBackOnUdpPktReceive pfOnUdpPacketReceive, 
			Int32 Param
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnThreadBegin(
			IntPtr hLbAdp, 
			CallBackOnThreadBegin pfOnThreadBegin, 
			Int32 Param
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnThreadEnd(
			IntPtr hLbAdp, 
			CallBackOnThreadEnd pfOnThreadEnd, 
			Int32 Param
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnConnect(
			IntPtr hLbAdp, 
			CallBackOnConnect pfOnConnect, 
			Int32 Param
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 LbAdpSetOnDisconnect(
			IntPtr hLbAdp, 
			CallBackOnDisconnect pfOnDisconnect, 
			Int32 Param
		);
		#endregion


		#region Events
		#region CallBack Define
		//Due to C++ to C# interop, have to define the delegate functions to call
		private delegate void CallBackOnThreadBegin(Int32 Param, ref Int32 ThParam);
		private delegate void CallBackOnThreadEnd(Int32 Param, Int32 ThParam);
		private delegate void CallBackOnConnect(Int32 Param, Int32 ThParam, IntPtr hLBSession, IntPtr hLBHosts, Int32 Direction);
		private delegate void CallBackOnDisconnect(Int32 Param, Int32 ThParam, IntPtr hLBSession, Int32 Direction);
		private delegate void CallBackOnTcpPktReceive(Int32 Param, Int32 ThParam, IntPtr hLBSession, Int32 Direction, Int32 Pid, IntPtr hPacket, IntPtr pData, Int32 DataLength);
		private delegate void CallBackOnUdpPktReceive(Int32 Param, Int32 ThParam, IntPtr hLBHosts, Int32 Direction, Int32 Pid, IntPtr hPacket, IntPtr pData, Int32 DataLength);
		#endregion
		#region CallBack Instantiate
		/// <summary>
		/// These fields hold the delegates handed to the native library for the life of the
		/// adapter. A delegate passed through P/Invoke is kept alive only for the call itself, so
		/// the native side would otherwise keep function pointers to delegates the garbage
		/// collector may reclaim. Do not turn them into locals or inline the "new" into the
		/// registration calls.
		/// </summary>
		private CallBackOnThreadBegin pfOnThreadBegin;
		private CallBackOnThreadEnd pfOnThreadEnd;
		private CallBackOnConnect pfOnConnect;
		private CallBackOnDisconnect pfOnDisconnect;
		private CallBackOnTcpPktReceive pfOnTcpPktReceive;
		private CallBackOnUdpPktReceive pfOnUdpPktReceive;
		#endregion
		#region Event definitions
		public event OnThreadBeginEventHandler OnThreadBegin;
		public event OnThreadEndEventHandler OnThreadEnd;
		public event OnConnectEventHandler OnConnect;
		public event OnDisconnectEventHandler OnDisconnect;
		public event OnTcpPktReceiveEventHandler OnTcpPktReceive;
		public event OnUdpPktReceiveEventHandler OnUdpPktReceive;
		#endregion
		#endregion


		#region Members
		//Handle of this helpber class
		private IntPtr hLbAdp;
		#endregion  


		#region IsValid method
		/// <summary>
		/// IsValid method for checking handles
		/// </summary>
		public bool IsValid
		{
			get { return(hLbAdp != (IntPtr)0); }
		}

		#endregion

		#region OpenAdapter method
		/// <summary>
		/// OpenAdapter method
		/// </summary>
		/// <returns></returns>
		public Int32 OpenAdapter()
		{
			return LbAdpOpenAdapter(hLbAdp);
		}

		#endregion

		#region CloseAdapter method
		/// <summary>
		/// CloseAdapter method
		/// </summary>
		/// <returns></returns>
		public Int32 CloseAdapter()
		{
			return LbAdpCloseAdapter(hLbAdp);
		}

		#endregion

		#region GetOpenTime method
		/// <summary>
		/// GetOpenTime method
		/// </summary>
		/// <returns></returns>
		public Int32 Get_OpenTime(ref Int32 HiValue)
		{
			// The result follows the same low/high split as the session times, with the return
			// value as the low half and HiValue as the high half.
			return LbAdpGetOpenTime(hLbAdp, ref HiValue);
		}

		#endregion

		#region Get_ProcessNameByID method
		/// <summary>
		/// Get_ProcessNameByID method
		/// </summary>
		/// <returns></returns>
		public Int32 Get_ProcessNameByID(Int32 ProcessID, ref string Name)
		{
			// The buffer capacity of 260 is passed as the size limit, so the native call cannot
			// write beyond it. Name is overwritten even when RetValue signals failure, and in that
			// case it may be empty.
			System.Text.StringBuilder tmpName = new System.Text.StringBuilder(260);
			Int32 RetValue = LbAdpGetProcessNameByID(ProcessID, tmpName, tmpName.Capacity);
            Name = tmpName.ToString();
			return RetValue;
		}

		#endregion

		#region Get_ProcessFileByID method
		/// <summary>
		/// Get_ProcessFileByID method
		/// </summary>
		/// <returns></returns>
		public Int32 Get_ProcessFileByID(Int32 ProcessID, ref string Name)
		{
			// This uses the same 260-character buffer and the same rule as Get_ProcessNameByID.
			// Name is always replaced, whatever RetValue is.
			System.Text.StringBuilder tmpName = new System.Text.StringBuilder(260);
			Int32 RetValue = LbAdpGetProcessFileByID(ProcessID, tmpName, tmpName.Capacity);
            Name = tmpName.ToString();
			return RetValue;
		}

		#endregion
        
        #region CallBack Functions
	
		//OnThreadBegin
		private void DoOnThreadBegin(Int32 Param, ref Int32 ThParam)
		{
			// ThParam is passed by reference so a subscriber can set a per-thread value. The
			// native side then hands that value back as ThParam in later callbacks on the same
			// capture thread. If no subscriber is attached, the value is left as received.
			OnThreadBegin?.Invoke(this, ref ThParam);
		}

		//OnThreadEnd
		private void DoOnThreadEnd(Int32 Param, Int32 ThParam)
		{
			OnThreadEnd?.Invoke(this, ThParam);
		}

		//OnConnect
		private void DoOnConnect(Int32 Param, Int32 ThParam, IntPtr hLBSession, IntPtr hLBHosts, Int32 Direction)
		{
			OnConnect?.Invoke(this, ThParam, hLBSession, hLBHosts, Direction);
		}

		//OnDisconnect
		private void DoOnDisconnect(Int32 Param, Int32 ThParam, IntPtr hLBSession, Int32 Direction)
		{
			OnDisconnect?.Invoke(this, ThParam, hLBSession, Direction);
		}

		//OnTcpPktReceive
		private void DoOnTcpPktReceive(Int32 Param, Int32 ThParam, IntPtr hLBSession, Int32 Direction, Int32 Pid, IntPtr hPacket, IntPtr pData, Int32 DataLength)
		{
			// hPacket, pData and the handles are native pointers valid during the callback.
			// The subscriber gets them raw, with DataLength as the only bound on pData.
			OnTcpPktReceive?.Invoke(this, ThParam, hLBSession, Direction, Pid, hPacket, pData, DataLength);
		}

		//OnUdpPktReceive
		private void DoOnUdpPktReceive(Int32 Param, Int32 ThParam, IntPtr hLBHosts, Int32 Direction, Int32 Pid, IntPtr hPacket, IntPtr pData, Int32 DataLength)
		{
			OnUdpPktReceive?.Invoke(this, ThParam, hLBHosts, Direction, Pid, hPacket, pData, DataLength);
		}

        #endregion
    
	}
	#endregion

	#region HNPacket

	/// <summary>
	/// C# wrapper for accessing the packet functionality of pssdk.dll
	/// </summary>
	public class HNPacket
	{
		/// <summary>
		/// Simple constructor
		/// </summary>
		public HNPacket()
		{
		}


		#region DLLImports
		// Function declaration from C++ import library file. 
		[DllImport("pssdk.dll")]
		private static extern IntPtr PktCreate(
			Int32 MaxPacketSize
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktDestroy(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetMediumType(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktSetMediumType(
			IntPtr hPkt, 
			Int32 MediumType
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr PktGetUserData(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr PktSetUserData(
			IntPtr hPkt, 
			IntPtr UserData
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetId(
			IntPtr hPkt, 
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktSetId(
			IntPtr hPkt, 
			Int32 LowValue, 
			Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetTimeStamp(
			IntPtr hPkt, 
			ref Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktSetTimeStamp(
			IntPtr hPkt, 
			Int32 LowValue, 
			Int32 HiValue
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetMaxPacketSize(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetPacketSize(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktSetPacketSize(
			IntPtr hPkt, 
			Int32 PacketSize
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktGetIncPacketSize(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktSetIncPacketSize(
			IntPtr hPkt, 
			Int32 IncPacketSize
		);

		[DllImport("pssdk.dll")]
		private static extern IntPtr PktGetPacketData(
			IntPtr hPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktCopyPacketToPacket(
			IntPtr hDstPkt, 
			IntPtr hSrcPkt
		);

		[DllImport("pssdk.dll")]
		private static extern Int16 PktInetCheckSum(
			IntPtr pXData, 
			Int32 Length
		);

		[DllImport("pssdk.dll")]
		private static extern Int16 PktTransportCheckSum(
			IntPtr pPacket, 
			Int32 PacketLen, 
			Int32 Proto, 
			Int32 SrcIP, 
			Int32 DstIP
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktIPGenerate(
			IntPtr pPacket, 
			Int32 PacketLen, 
			Int32 Proto, 
			Int32 SrcIP, 
			Int32 DstIP
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktUDPGenerate(
			IntPtr pUDPPacket, 
			Int32 PacketLen, 
			Int16 SrcPort, 
			Int16 DstPort
		);

		[DllImport("pssdk.dll")]
		private static extern Int32 PktTCPGenerate(
			IntPtr pTCPPacket, 
			Int16 SrcPort, 
			Int16 DstPort, 
			Int32 Seq, 
			Int32 Ack, 
			Int16 Win
		);
		#endregion

		#region Members
		//Handle of this helpber class
		IntPtr hPkt;
		#endregion
        

		#region IsValid
		/// <summary>
		/// IsValid method for checking handles
		/// </summary>
		public bool IsValid
		{
			get { return(hPkt != (IntPtr)0); }
		}

		#endregion

		#region hPkt Handle access
		/// <summary>
		/// Provides access to the underlying hPkt handle. Use with caution since other class methods will not perform any validation.
		/// </summary>
		public IntPtr Handle
		{
			get  { return hPkt; }
			set { hPkt = value; }
		}

		#endregion

		#region AllocatePacket
		/// <summary> 
		/// Method for allocating new packet data residing in 
		/// unmanaged memory and returning a handle to it
		/// </summary>
		/// <param name="MaxPacketSize"></param>
		/// <returns></returns>
		public IntPtr AllocatePacket(Int32 MaxPacketSize)
		{
			// The new handle is returned to the caller and is not stored in hPkt. To use the
			// instance properties on it, assign it to Handle.
			return PktCreate(MaxPacketSize);
		}

		#endregion

		#region FreePacket
		/// <summary>
		/// Method for freeing dynamic packet data residing in
		/// unmanaged memory referenced by the handle 
		/// </summary>
		/// <param name="hPacket"></param>
		/// <returns></returns>
		public Int32 FreePacket(IntPtr hPacket)
		{
			// This frees whatever handle is passed in and leaves hPkt untouched. If hPacket is the
			// same as Handle, the instance still points at freed memory until Handle is reset.
			return PktDestroy(hPacket);
		}

		#endregion

		#region MediumType Property
		/// <summary>
		/// MediumType property
		/// </summary>
		public Int32 MediumType
		{
			get { return PktGetMediumType(hPkt); }
			set { PktSetMediumType(hPkt, value); }
		}

		#endregion

		#region UserData Property
		/// <summary>
		/// UserData property
		/// </summary>
		public IntPtr UserData
		{
			get { return PktGetUserData(hPkt); }
			set { PktSetUserData(hPkt, value); }
		}

		#endregion

		#region MaxPacketSize Property
		/// <summary>
		/// MaxPacketSize property, Read-Only
		/// </summary>
		public Int32 MaxPacketSize
		{
			get { return PktGetMaxPacketSize(hPkt); }
		}

		#endregion

		#region PacketSize Property
		/// <summary>
		/// PacketSize property
		/// </summary>
		public Int32 PacketSize
		{
			get { return PktGetPacketSize(hPkt); }
			set { PktSetPacketSize(hPkt, value); }
		}

		#endregion

		#region IncPacketSize Property
		/// <summary>
		/// IncPacketSize property
		/// </summary>
		public Int32 IncPacketSize
		{
			get { return PktGetIncPacketSize(hPkt); }
			set { PktSetIncPacketSize(hPkt, value); }
		}

		#endregion

		#region PacketData Property
		/// <summary>
		/// PacketData property, Read-Only
		/// </summary>
		public IntPtr PacketData
		{
			get { return PktGetPacketData(hPkt); }
		}

		#endregion
        
		#region Id

		/// <summary>
		/// Id method
		/// </summary>
		/// <returns></returns>
		public Int32 Get_Id(ref Int32 HiValue)
		{
			// The 64-bit id is returned as the low half, with the high half placed in HiValue.
			// Set_Id takes the halves in the order low, high.
			return PktGetId(hPkt, ref HiValue);
		}

		/// <summary>
		/// SetId method
		/// </summary>
		/// <returns></returns>
		public Int32 Set_Id(Int32 LowValue, Int32 HiValue)
		{
			return PktSetId(hPkt, LowValue, HiValue);
		}

		#endregion

		#region TimeStamp

		/// <summary>
		/// TimeStamp method
		/// </summary>
		/// <returns></returns>
		public Int32 Get_TimeStamp(ref Int32 HiValue)
		{
			// The timestamp uses the same low/high split as Get_Id.
			return PktGetTimeStamp(hPkt, ref HiValue);
		}

		/// <summary>
		/// SetTimeStamp method
		/// </summary>
		/// <returns></returns>
		public Int32 Set_TimeStamp(Int32 LowValue, Int32 HiValue)
		{
			return PktSetTimeStamp(hPkt, LowValue, HiValue);
		}

		#endregion

		#region CopyToPacket
		/// <summary>
		/// Copy the data of the packet associated with this class
		/// instance into the specified packet.
		/// </summary>
		/// <param name="hPacket"></param>
		/// <returns></returns>
		public Int32 CopyToPacket(IntPtr hPacket)
		{
			// The native argument order is destination, then source. Here the instance packet is
			// the source and hPacket is the destination. CopyFromPacket reverses the order.
			return PktCopyPacketToPacket(hPacket, hPkt);
		}

		#endregion

		#region CopyFromPacket
		/// <summary>
		/// Copy packet data from the specified packet into the 
		/// packet associated with this class instance.
		/// </summary>
		/// <param name="hPacket"></param>
		/// <returns></returns>
		public Int32 CopyFromPacket(IntPtr hPacket)
		{
			// In this method hPkt is the destination and hPacket is the source. Swapping the
			// arguments would overwrite the wrong packet.
			return PktCopyPacketToPacket(hPkt, hPacket);
		}

		#endregion

		#region InetCheckSum
		/// <summary>
		/// PktInetCheckSum
		/// </summary>
		/// <param name="pXData"></param>
		/// <param name="Length"></param>
		/// <returns></returns>
		public Int16 InetCheckSum(
			IntPtr pXData, 
			Int32 Length
		)
		{
			return PktInetCheckSum(pXData, Length);
		}

		#endregion

		#region TransportCheckSum
		/// <summary>
		/// PktTransportCheckSum
		/// </summary>
		/// <param name="pPacket"></param>
		/// <param name="PacketLen"></param>
		/// <param name="Proto"></param>
		/// <param name="SrcIP"></param>
		/// <param name="DstIP"></param>
		/// <returns></returns>
		public Int16 TransportCheckSum(
			IntPtr pPacket, 
			Int32 PacketLen, 
			Int32 Proto, 
			Int32 SrcIP, 
			Int32 DstIP
		)
		{
			// The 16-bit checksum is returned as Int16, so values at or above 0x8000 appear
			// negative. Reinterpret the result as UInt16 before writing it or comparing it.
			return PktTransportCheckSum(pPacket, PacketLen, Proto, SrcIP, DstIP);
		}

		#endregion

		#region IPGenerate
		/// <summary>
		/// PktIPGenerate
		/// </summary>
		/// <param name="pPacket"></param>
		/// <param name="PacketLen"></param>
		/// <param name="Proto"></param>
		/// <param name="SrcIP"></param>
		/// <param name="DstIP"></param>
		/// <returns></returns>
		public Int32 IPGenerate(
			IntPtr pPacket, 
			Int32 PacketLen, 
			Int32 Proto, 
			Int32 SrcIP, 
			Int32 DstIP
		)
		{
			return PktIPGenerate(pPacket, PacketLen, Proto, SrcIP, DstIP);
		}

		#endregion

		#region UDPGenerate
		/// <summary>
		/// PktUDPGenerate
		/// </summary>
		/// <param name="pUDPPacket"></param>
		/// <param name="PacketLen"></param>
		/// <param name="SrcPort"></param>
		/// <param name="DstPort"></param>
		/// <returns></returns>
		public Int32 UDPGenerate(
			IntPtr pUDPPacket, 
			Int32 PacketLen, 
			Int16 SrcPort, 
			Int16 DstPort
		)
		{
			// Ports are signed 16-bit here as well. For example, port 50000 is passed as
			// unchecked((short)50000), which is -15536.
			return PktUDPGenerate(pUDPPacket, PacketLen, SrcPort, DstPort);
		}

		#endregion

		#region TCPGenerate
		/// <summary>
		/// PktTCPGenerate
		/// </summary>
		/// <param name="pTCPPacket"></param>
		/// <param name="SrcPort"></param>
		/// <param name="DstPort"></param>
		/// <param name="Seq"></param>
		/// <param name="Ack"></param>
		/// <param name="Win"></param>
		/// <returns></returns>
		public Int32 TCPGenerate(
			IntPtr pTCPPacket,
			Int16 SrcPort,
			Int16 DstPort,
			Int32 Seq,
			Int32 Ack,
			Int16 Win
		)
		{
			// Unlike UDPGenerate, this takes no length, and the checksums are separate calls. Port
			// and window arguments are signed 16-bit, so values above 32767 must be passed as
			// their wrapped negative equivalents.
			return PktTCPGenerate(pTCPPacket, SrcPort, DstPort, Seq, Ack, Win);
		}
        #endregion
	}

	#endregion

}
