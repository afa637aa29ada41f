/*
 * Wraps a native TCP manager from pssdk.dll in a component. The constructor creates the manager
 * handle and registers seven private callbacks, and Dispose or the finalizer destroys it. When
 * native code calls those callbacks, each one raises the matching public event with this component
 * as sender. Settings, counters and session actions forward the one shared handle to native calls,
 * and the properties and methods do not check IsValid before doing so.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace dorlaTor.PSSDK
{
	public partial class HNTCPManager : System.ComponentModel.Component
	{
	#region Lib DLL

		/// <summary>
		/// These imports use the default marshalling, so each bool parameter and return crosses as
		/// a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrCreate();

		[DllImport("pssdk.dll")]
		private static extern int TcpMgrDestroy(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrGetCheckTcpSum(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrSetCheckTcpSum(System.IntPtr hTcpMgr, bool CheckTcpSum);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrGetInvaderMode(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrSetInvaderMode(System.IntPtr hTcpMgr, bool InvaderMode);

		[DllImport("pssdk.dll")]
		private static extern uint TcpMgrGetMaxSessionsCount(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern uint TcpMgrSetMaxSessionsCount(System.IntPtr hTcpMgr, uint MaxSessionsCount);

		[DllImport("pssdk.dll")]
		private static extern int TcpMgrGetSessionsCount(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrGetVirtualMode(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrSetVirtualMode(System.IntPtr hTcpMgr, bool VirtualMode);

		[DllImport("pssdk.dll")]
		private static extern uint TcpMgrGetPendingPacketsCount(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern void TcpMgrProcessPacket(System.IntPtr hTcpMgr, System.IntPtr hPkt);

		[DllImport("pssdk.dll")]
		private static extern void TcpMgrResetSessions(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern void TcpMgrResetOnTimeOut(System.IntPtr hTcpMgr, int TimeOut);

		[DllImport("pssdk.dll")]
		private static extern void TcpMgrCloseSession(System.IntPtr hTcpMgr, System.IntPtr hTcpSes);

		[DllImport("pssdk.dll")]
		private static extern void TcpMgrDeleteSession(System.IntPtr hTcpMgr, System.IntPtr hTcpSes);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnCreate(System.IntPtr hTcpMgr, CallBackOnSessionCreate pfOnCreate, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnConnect(System.IntPtr hTcpMgr, CallBackOnSessionConnect pfOnConnect, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnClient(System.IntPtr hTcpMgr, CallBackOnClientData pfOnClient, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnServer(System.IntPtr hTcpMgr, CallBackOnServerData pfOnServer, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnClose(System.IntPtr hTcpMgr, CallBackOnSessionClose pfOnClose, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnDelete(System.IntPtr hTcpMgr, CallBackOnSessionDelete pfOnDelete, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern System.IntPtr TcpMgrSetOnReturn(System.IntPtr hTcpMgr, CallBackOnPacketReturn pfOnReturn, System.IntPtr Param);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrGetCheckIpSum(System.IntPtr hTcpMgr);

		[DllImport("pssdk.dll")]
		private static extern bool TcpMgrSetCheckIpSum(System.IntPtr hTcpMgr, bool CheckIpSum);

	#endregion

		/// <summary>
		/// Each delegate is kept in a field for the manager's lifetime because native code holds
		/// only a function pointer to it, and a delegate referenced only by a local could be
		/// garbage-collected while native code still calls it.
		/// </summary>
		private CallBackOnSessionCreate pfOnSessionCreate = null;
		private CallBackOnSessionConnect pfOnSessionConnect = null;
		private CallBackOnClientData pfOnClientData = null;
		private CallBackOnServerData pfOnServerData = null;
		private CallBackOnSessionClose pfOnSessionClose = null;
		private CallBackOnSessionDelete pfOnSessionDelete = null;
		private CallBackOnPacketReturn pfOnPacketReturn = null;

		/// <summary>
		/// These fields back the public events. The Do* callbacks read them and skip the call when
		/// a field is null, so no handler need be attached.
		/// </summary>
		private OnSessionCreateEventHandler OnSessionCreateEvent = null;
		private OnSessionConnectEventHandler OnSessionConnectEvent = null;
		private OnClientDataEventHandler OnClientDataEvent = null;
		private OnServerDataEventHandler OnServerDataEvent = null;
		private OnSessionCloseEventHandler OnSessionCloseEvent = null;
		private OnSessionDeleteEventHandler OnSessionDeleteEvent = null;
		private OnPacketReturnEventHandler OnPacketReturnEvent = null;

		public event OnSessionCreateEventHandler OnSessionCreate
		{
			add { OnSessionCreateEvent += value; }
			remove { OnSessionCreateEvent -= value; }
		}

		public event OnSessionConnectEventHandler OnSessionConnect
		{
			add { OnSessionConnectEvent += value; }
			remove { OnSessionConnectEvent -= value; }
		}

		public event OnClientDataEventHandler OnClientData
		{
			add { OnClientDataEvent += value; }
			remove { OnClientDataEvent -= value; }
		}

		public event OnServerDataEventHandler OnServerData
		{
			add { OnServerDataEvent += value; }
			remove { OnServerDataEvent -= value; }
		}

		public event OnSessionCloseEventHandler OnSessionClose
		{
			add { OnSessionCloseEvent += value; }
			remove { OnSessionCloseEvent -= value; }
		}

		public event OnSessionDeleteEventHandler OnSessionDelete
		{
			add { OnSessionDeleteEvent += value; }
			remove { OnSessionDeleteEvent -= value; }
		}

		public event OnPacketReturnEventHandler OnPacketReturn
		{
			add { OnPacketReturnEvent += value; }
			remove { OnPacketReturnEvent -= value; }
		}

		/// <summary>
		/// These signatures must match what pssdk.dll calls back with, since the marshaller builds
		/// the native function pointers from them, and ref bool passes the flag back by reference.
		/// </summary>
		private delegate void CallBackOnSessionCreate(System.IntPtr Param, System.IntPtr hTcpSession, ref bool Need);
		private delegate void CallBackOnSessionConnect(System.IntPtr Param, System.IntPtr hTcpSession);
		private delegate void CallBackOnClientData(System.IntPtr Param, System.IntPtr hTcpSession, System.IntPtr hPacket, System.IntPtr pData, uint DataSize);
		private delegate void CallBackOnServerData(System.IntPtr Param, System.IntPtr hTcpSession, System.IntPtr hPacket, System.IntPtr pData, uint DataSize);
		private delegate void CallBackOnSessionClose(System.IntPtr Param, System.IntPtr hTcpSession, ref bool Need);
		private delegate void CallBackOnSessionDelete(System.IntPtr Param, System.IntPtr hTcpSession);
		private delegate void CallBackOnPacketReturn(System.IntPtr Param, System.IntPtr hPacket, int Reason);

		/// <summary>
		/// This handle is zero until TcpMgrCreate succeeds and zero again after Dispose(true), and
		/// the finalizer relies on that zero to avoid a second destroy.
		/// </summary>
		private System.IntPtr hTcpMgr = System.IntPtr.Zero;

		public HNTCPManager() : base()
		{
			this.InitializeComponent();

			// If creation returns zero, no callbacks are registered and IsValid reports false, but
			// the object is still constructed.
			this.hTcpMgr = TcpMgrCreate();

			if (this.hTcpMgr != System.IntPtr.Zero)
			{
				this.pfOnSessionCreate = new CallBackOnSessionCreate(this.DoOnSessionCreate);
				// Param is IntPtr.Zero for every registration and the Do* callbacks ignore it,
				// because each delegate is already bound to this instance; the pointer each
				// TcpMgrSetOn* call returns is discarded.
				TcpMgrSetOnCreate(this.hTcpMgr, this.pfOnSessionCreate, System.IntPtr.Zero);

				this.pfOnSessionConnect = new CallBackOnSessionConnect(this.DoOnSessionConnect);
				TcpMgrSetOnConnect(this.hTcpMgr, this.pfOnSessionConnect, System.IntPtr.Zero);

				this.pfOnClientData = new CallBackOnClientData(this.DoOnClientData);
				TcpMgrSetOnClient(this.hTcpMgr, this.pfOnClientData, System.IntPtr.Zero);

				this.pfOnServerData = new CallBackOnServerData(this.DoOnServerData);
				TcpMgrSetOnServer(this.hTcpMgr, this.pfOnServerData, System.IntPtr.Zero);

				this.pfOnSessionClose = new CallBackOnSessionClose(this.DoOnSessionClose);
				TcpMgrSetOnClose(this.hTcpMgr, this.pfOnSessionClose, System.IntPtr.Zero);

				this.pfOnSessionDelete = new CallBackOnSessionDelete(this.DoOnSessionDelete);
				TcpMgrSetOnDelete(this.hTcpMgr, this.pfOnSessionDelete, System.IntPtr.Zero);

				this.pfOnPacketReturn = new CallBackOnPacketReturn(this.DoOnPacketReturn);
				TcpMgrSetOnReturn(this.hTcpMgr, this.pfOnPacketReturn, System.IntPtr.Zero);
			}
		}

		/// <summary>
		/// Dispose releases the native manager; the finalizer does it for one never disposed.
		/// </summary>
		~HNTCPManager()
		{
			// Dispose(true) destroys the manager and zeroes the handle, so this destroys it only
			// when that path did not run.
			if (this.hTcpMgr != System.IntPtr.Zero)
			{
				TcpMgrDestroy(this.hTcpMgr);
			}
		}

		[Browsable(false)]
		public bool IsValid
		{
			// True only when TcpMgrCreate returned a nonzero handle and Dispose(true) has not
			// since zeroed it.
			get { return this.hTcpMgr != System.IntPtr.Zero; }
		}

		public bool CheckIpSum
		{
			get { return TcpMgrGetCheckIpSum(this.hTcpMgr); }
			// The setters in this block discard the bool the native call returns, so that value
			// never reaches callers.
			set { TcpMgrSetCheckIpSum(this.hTcpMgr, value); }
		}

		public bool CheckTcpSum
		{
			get { return TcpMgrGetCheckTcpSum(this.hTcpMgr); }
			set { TcpMgrSetCheckTcpSum(this.hTcpMgr, value); }
		}

		public bool InvaderMode
		{
			get { return TcpMgrGetInvaderMode(this.hTcpMgr); }
			set { TcpMgrSetInvaderMode(this.hTcpMgr, value); }
		}

		public uint MaxSessionsCount
		{
			get { return TcpMgrGetMaxSessionsCount(this.hTcpMgr); }
			// The uint returned by the native setter is discarded.
			set { TcpMgrSetMaxSessionsCount(this.hTcpMgr, value); }
		}

		[Browsable(false)]
		public int SessionsCount
		{
			// SessionsCount and PendingPacketsCount are read-only, fetched from native code on
			// every get, and hidden from the designer by Browsable(false).
			get { return TcpMgrGetSessionsCount(this.hTcpMgr); }
		}

		public bool VirtualMode
		{
			get { return TcpMgrGetVirtualMode(this.hTcpMgr); }
			set { TcpMgrSetVirtualMode(this.hTcpMgr, value); }
		}

		[Browsable(false)]
		public uint PendingPacketsCount
		{
			get { return TcpMgrGetPendingPacketsCount(this.hTcpMgr); }
		}

		public void ProcessPacket(System.IntPtr hPacket)
		{
			// The packet handle is forwarded as is, and this wrapper neither checks it nor keeps
			// it.
			TcpMgrProcessPacket(this.hTcpMgr, hPacket);
		}

		public void ResetSessions()
		{
			TcpMgrResetSessions(this.hTcpMgr);
		}

		public void ResetOnTimeOut(int TimeOut)
		{
			// TimeOut is passed through unchanged, with no range check here.
			TcpMgrResetOnTimeOut(this.hTcpMgr, TimeOut);
		}

		public void CloseSession(System.IntPtr hTcpSes)
		{
			// CloseSession and DeleteSession forward a raw session handle together with the
			// manager handle.
			TcpMgrCloseSession(this.hTcpMgr, hTcpSes);
		}

		public void DeleteSession(System.IntPtr hTcpSes)
		{
			TcpMgrDeleteSession(this.hTcpMgr, hTcpSes);
		}

		private void DoOnSessionCreate(System.IntPtr Param, System.IntPtr hTcpSession, ref bool Need)
		{
			// Need is passed by ref through each handler in turn, so the value left by the last
			// handler in the invocation list is the one the native caller sees.
			this.OnSessionCreateEvent?.Invoke(this, hTcpSession, ref Need);
		}

		private void DoOnSessionConnect(System.IntPtr Param, System.IntPtr hTcpSession)
		{
			// With no handler attached, ?. skips the call and the callback simply returns to
			// native code.
			this.OnSessionConnectEvent?.Invoke(this, hTcpSession);
		}

		private void DoOnClientData(System.IntPtr Param, System.IntPtr hTcpSession, System.IntPtr hPacket, System.IntPtr pData, uint DataSize)
		{
			// Nothing here copies the DataSize bytes at pData, so handlers receive only the raw
			// pointer and length.
			this.OnClientDataEvent?.Invoke(this, hTcpSession, hPacket, pData, DataSize);
		}

		private void DoOnServerData(System.IntPtr Param, System.IntPtr hTcpSession, System.IntPtr hPacket, System.IntPtr pData, uint DataSize)
		{
			this.OnServerDataEvent?.Invoke(this, hTcpSession, hPacket, pData, DataSize);
		}

		private void DoOnSessionClose(System.IntPtr Param, System.IntPtr hTcpSession, ref bool Need)
		{
			// The same ref rule applies here: the last handler's Need value goes back to native
			// code.
			this.OnSessionCloseEvent?.Invoke(this, hTcpSession, ref Need);
		}

		private void DoOnSessionDelete(System.IntPtr Param, System.IntPtr hTcpSession)
		{
			this.OnSessionDeleteEvent?.Invoke(this, hTcpSession);
		}

		private void DoOnPacketReturn(System.IntPtr Param, System.IntPtr hPacket, int Reason)
		{
			// Reason is cast to HNTcpReturnReason without a range check, so an int with no
			// matching member reaches handlers unchanged.
			this.OnPacketReturnEvent?.Invoke(this, hPacket, (HNTcpReturnReason)Reason);
		}
	}
}
