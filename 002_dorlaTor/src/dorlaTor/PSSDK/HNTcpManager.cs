/*
 * Wraps a native TCP session manager. Callers feed it packets with ProcessPacket and receive
 * session activity through seven events. CreateResources registers one private delegate per native
 * callback. Each DoOn* handler forwards to the matching raise_ method with this as sender. The
 * Create and Close callbacks pass a bool by reference, so handlers can write a value that goes
 * back to native code as one byte. Settings and counters are plain pass-throughs on the stored
 * handle. Dispose unregisters all callbacks before destroying the manager.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public class HNTcpManager : System.ComponentModel.Component
	{
		/// <summary>
		/// Native manager handle. It is null when TcpMgrCreate fails and after FreeResources.
		/// </summary>
		unsafe private void *hTcpMgr = null;
		private OnSessionCreateEventHandler evSessionCreate = null;
		/// <summary>
		/// The ref bool is marshaled as one byte in both directions, so a handler's assignment to
		/// Need reaches the native caller.
		/// </summary>
		private delegate void CallBackOnSessionCreate(IntPtr Param, IntPtr hTcpSession, [MarshalAs(UnmanagedType.U1)] ref bool Need);
		/// <summary>
		/// Each pf* field keeps its delegate reachable while native code holds the function pointer
		/// made from it; dropping one would let the GC collect a live callback.
		/// </summary>
		private CallBackOnSessionCreate		pfOnSessionCreate	  = null;
		private OnSessionConnectEventHandler evSessionConnect = null;
		private delegate void CallBackOnSessionConnect(IntPtr Param, IntPtr hTcpSession);
		private CallBackOnSessionConnect	pfOnSessionConnect    = null;
		private OnClientDataEventHandler evClientData = null;
		private delegate void CallBackOnClientData(IntPtr Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize);
		private CallBackOnClientData		pfOnClientData        = null;
		private OnServerDataEventHandler evServerData = null;
		private delegate void CallBackOnServerData(IntPtr Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize);
		private CallBackOnServerData		pfOnServerData        = null;
		private OnSessionCloseEventHandler evSessionClose = null;
		private delegate void CallBackOnSessionClose(IntPtr Param, IntPtr hTcpSession, [MarshalAs(UnmanagedType.U1)] ref bool Need);
		private CallBackOnSessionClose		pfOnSessionClose      = null;
		private OnSessionDeleteEventHandler evSessionDelete = null;
		private delegate void CallBackOnSessionDelete(IntPtr Param, IntPtr hTcpSession);
		private CallBackOnSessionDelete		pfOnSessionDelete     = null;
		private OnPacketReturnEventHandler evPacketReturn = null;
		private delegate void CallBackOnPacketReturn(IntPtr Param, IntPtr hPacket, int Reason);
		private CallBackOnPacketReturn		pfOnPacketReturn      = null;

		public event OnSessionCreateEventHandler OnSessionCreate
		{
			add
			{
				evSessionCreate += value;
			}
			remove
			{
				evSessionCreate -= value;
			}
		}

		/// <summary>
		/// With several handlers, each one sees the value of Need left by the previous handler, and
		/// the last assignment is the one returned.
		/// </summary>
		public void raise_OnSessionCreate(object sender, IntPtr hTcpSession, ref bool Need)
		{
			evSessionCreate?.Invoke(sender, hTcpSession, ref Need);
		}

		public event OnSessionConnectEventHandler OnSessionConnect
		{
			add
			{
				evSessionConnect += value;
			}
			remove
			{
				evSessionConnect -= value;
			}
		}

		public void raise_OnSessionConnect(object sender, IntPtr hTcpSession)
		{
			evSessionConnect?.Invoke(sender, hTcpSession);
		}

		public event OnClientDataEventHandler OnClientData
		{
			add
			{
				evClientData += value;
			}
			remove
			{
				evClientData -= value;
			}
		}

		public void raise_OnClientData(object sender, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize)
		{
			evClientData?.Invoke(sender, hTcpSession, hPacket, pData, DataSize);
		}

		public event OnServerDataEventHandler OnServerData
		{
			add
			{
				evServerData += value;
			}
			remove
			{
				evServerData -= value;
			}
		}

		public void raise_OnServerData(object sender, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize)
		{
			evServerData?.Invoke(sender, hTcpSession, hPacket, pData, DataSize);
		}

		public event OnSessionCloseEventHandler OnSessionClose
		{
			add
			{
				evSessionClose += value;
			}
			remove
			{
				evSessionClose -= value;
			}
		}

		/// <summary>
		/// Need follows the same rule as in raise_OnSessionCreate: the last handler's assignment is
		/// returned.
		/// </summary>
		public void raise_OnSessionClose(object sender, IntPtr hTcpSession, ref bool Need)
		{
			evSessionClose?.Invoke(sender, hTcpSession, ref Need);
		}

		public event OnSessionDeleteEventHandler OnSessionDelete
		{
			add
			{
				evSessionDelete += value;
			}
			remove
			{
				evSessionDelete -= value;
			}
		}

		public void raise_OnSessionDelete(object sender, IntPtr hTcpSession)
		{
			evSessionDelete?.Invoke(sender, hTcpSession);
		}

		public event OnPacketReturnEventHandler OnPacketReturn
		{
			add
			{
				evPacketReturn += value;
			}
			remove
			{
				evPacketReturn -= value;
			}
		}

		public void raise_OnPacketReturn(object sender, IntPtr hPacket, HNTcpReturnReason Reason)
		{
			evPacketReturn?.Invoke(sender, hPacket, Reason);
		}

		public HNTcpManager(System.ComponentModel.IContainer container)
		{
			// If any step throws, the finally block disposes the Component base directly so the
			// instance is not left in the container.
			bool success = false;
			try
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				container.Add(this);
				InitializeComponent();
				CreateResources();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		public HNTcpManager()
		{
			bool success = false;
			try 
			{
				///
				/// Required for Windows.Forms Class Composition Designer support
				///
				InitializeComponent();
				CreateResources();

				success = true;
			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

		/// <summary>
		/// Creates the native manager and registers the seven callbacks that FreeResources clears.
		/// </summary>
		unsafe private void CreateResources()
		{
			// A null handle skips all registrations, and IsValid reports false.
			hTcpMgr = pssdknetlib.TcpMgrCreate();
			if (hTcpMgr != null)
			{
				pfOnSessionCreate = new CallBackOnSessionCreate(DoOnSessionCreate);
				// The 0x0 argument is the Param later handed to each DoOn* method, where it is
				// ignored.
				pssdknetlib.TcpMgrSetOnCreate(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnSessionCreate).ToPointer(), 0x0);
				pfOnSessionConnect = new CallBackOnSessionConnect(DoOnSessionConnect);
				pssdknetlib.TcpMgrSetOnConnect(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnSessionConnect).ToPointer(), 0x0);
				pfOnClientData = new CallBackOnClientData(DoOnClientData);
				pssdknetlib.TcpMgrSetOnClient(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnClientData).ToPointer(), 0x0);
				pfOnServerData = new CallBackOnServerData(DoOnServerData);
				pssdknetlib.TcpMgrSetOnServer(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnServerData).ToPointer(), 0x0);
				pfOnSessionClose = new CallBackOnSessionClose(DoOnSessionClose);
				pssdknetlib.TcpMgrSetOnClose(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnSessionClose).ToPointer(), 0x0);
				pfOnSessionDelete = new CallBackOnSessionDelete(DoOnSessionDelete);
				pssdknetlib.TcpMgrSetOnDelete(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnSessionDelete).ToPointer(), 0x0);
				pfOnPacketReturn = new CallBackOnPacketReturn(DoOnPacketReturn);
				pssdknetlib.TcpMgrSetOnReturn(hTcpMgr, Marshal.GetFunctionPointerForDelegate(pfOnPacketReturn).ToPointer(), 0x0);
			}
		}

		/// <summary>
		/// All seven callbacks are cleared before TcpMgrDestroy so native code cannot call a
		/// delegate during or after destruction. Nulling the handle makes a repeat call skip the
		/// native steps.
		/// </summary>
		unsafe private void FreeResources()
		{
			if (components !=  null)
				components.Dispose();

			if (hTcpMgr != null)
			{
				pssdknetlib.TcpMgrSetOnCreate(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnConnect(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnClient(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnServer(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnClose(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnDelete(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrSetOnReturn(hTcpMgr, null, 0x0);
				pssdknetlib.TcpMgrDestroy(hTcpMgr);
				hTcpMgr = null;
			}
		}

		/// <summary>
		///	Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		///	Required method for Designer support - do not modify
		///	the contents of this method with the code editor.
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
				return hTcpMgr != null;
			}
		}

		unsafe public bool CheckIpSum
		{
			get
			{
				// Nonzero reads as true; the setter writes only 1 or 0. CheckTcpSum, InvaderMode
				// and VirtualMode map the same way.
				return pssdknetlib.TcpMgrGetCheckIpSum(hTcpMgr) != 0;
			}
			set
			{
				pssdknetlib.TcpMgrSetCheckIpSum(hTcpMgr, value ? 1 : 0);
			}
		}

		unsafe public bool CheckTcpSum
		{
			get
			{
				return pssdknetlib.TcpMgrGetCheckTcpSum(hTcpMgr) != 0;
			}
			set
			{
				pssdknetlib.TcpMgrSetCheckTcpSum(hTcpMgr, value ? 1 : 0);
			}
		}

		unsafe public bool InvaderMode
		{
			get
			{
				return pssdknetlib.TcpMgrGetInvaderMode(hTcpMgr) != 0;
			}
			set
			{
				pssdknetlib.TcpMgrSetInvaderMode(hTcpMgr, value ? 1 : 0);
			}
		}

		unsafe public uint MaxSessionsCount
		{
			get
			{
				return pssdknetlib.TcpMgrGetMaxSessionsCount(hTcpMgr);
			}
			set
			{
				pssdknetlib.TcpMgrSetMaxSessionsCount(hTcpMgr, value);
			}
		}

		[Browsable(false)]
		unsafe public int SessionsCount
		{
			get
			{
				// The native unsigned count is cast to int, so a count above int.MaxValue would
				// read as negative.
				return (int)pssdknetlib.TcpMgrGetSessionsCount(hTcpMgr);
			}
		}

		unsafe public bool VirtualMode
		{
			get
			{
				return pssdknetlib.TcpMgrGetVirtualMode(hTcpMgr) != 0;
			}
			set
			{
				pssdknetlib.TcpMgrSetVirtualMode(hTcpMgr, value ? 1 : 0);
			}
		}

		[Browsable(false)]
		unsafe public uint PendingPacketsCount
		{
			get
			{
				return pssdknetlib.TcpMgrGetPendingPacketsCount(hTcpMgr);
			}
		}

		unsafe public void ProcessPacket(IntPtr hPacket)
		{
			// Session events are produced from packets passed here; the handle must come from the
			// same native library.
			pssdknetlib.TcpMgrProcessPacket(hTcpMgr, hPacket.ToPointer());
		}

		unsafe public void ResetSessions()
		{
			pssdknetlib.TcpMgrResetSessions(hTcpMgr);
		}

		unsafe public void ResetOnTimeOut(uint TimeOut)
		{
			pssdknetlib.TcpMgrResetOnTimeOut(hTcpMgr, TimeOut);
		}

		unsafe public void CloseSession(IntPtr hTcpSes)
		{
			pssdknetlib.TcpMgrCloseSession(hTcpMgr, hTcpSes.ToPointer());
		}

		unsafe public void DeleteSession(IntPtr hTcpSes)
		{
			pssdknetlib.TcpMgrDeleteSession(hTcpMgr, hTcpSes.ToPointer());
		}


		/// <summary>
		/// Passing Need by reference keeps the handler's decision on the same variable the native
		/// caller reads after return.
		/// </summary>
		private void DoOnSessionCreate(IntPtr Param, IntPtr hTcpSession, [MarshalAs(UnmanagedType.U1)] ref bool Need)
		{
			raise_OnSessionCreate(this, hTcpSession, ref Need);
		}

		private void DoOnSessionConnect(IntPtr Param, IntPtr hTcpSession)
		{
			raise_OnSessionConnect(this, hTcpSession);
		}

		private void DoOnClientData(IntPtr Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize)
		{
			raise_OnClientData(this, hTcpSession, hPacket, pData, DataSize);
		}

		private void DoOnServerData(IntPtr Param, IntPtr hTcpSession, IntPtr hPacket, IntPtr pData, uint DataSize)
		{
			raise_OnServerData(this, hTcpSession, hPacket, pData, DataSize);
		}

		private void DoOnSessionClose(IntPtr Param, IntPtr hTcpSession, [MarshalAs(UnmanagedType.U1)] ref bool Need)
		{
			raise_OnSessionClose(this, hTcpSession, ref Need);
		}

		private void DoOnSessionDelete(IntPtr Param, IntPtr hTcpSession)
		{
			raise_OnSessionDelete(this, hTcpSession);
		}

		/// <summary>
		/// Reason is cast unchecked, so unnamed values still reach OnPacketReturn handlers.
		/// </summary>
		private void DoOnPacketReturn(IntPtr Param, IntPtr hPacket, int Reason)
		{
			raise_OnPacketReturn(this, hPacket, (HNTcpReturnReason)Reason);
		}

		/// <summary>
		/// On explicit disposal the try/finally lets base disposal run even if freeing throws; the
		/// finalizer path also frees the native manager.
		/// </summary>
		unsafe protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
				FreeResources();
				base.Dispose(false);
			}
		}
	}
}
